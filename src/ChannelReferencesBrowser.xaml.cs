/*
 * Lets the user pick channels from the cached system definition and turns each checked node into a
 * channel reference declaration. The browser control only shows nodes that pass the nested filter:
 * visible channels or aliases that resolve to a one-dimensional channel. Plain channels must also
 * have bit 0 of BitFields set. When OK is clicked, each checked node goes through
 * CreateChannelReference and is inserted into the view model passed to the constructor as a copy.
 * The dialog always closes afterwards.
 */
using NationalInstruments.VeriStand.CommonUI;
using NationalInstruments.VeriStand.RealTimeSequenceDefinitionApi;
using NationalInstruments.VeriStand.SystemDefinitionAPI;
using NationalInstruments.VeriStand.SystemStorage;
using SeqDefAPI = NationalInstruments.VeriStand.RealTimeSequenceDefinitionApi;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using NationalInstruments.VeriStand.StimulusEditor.Utilities;

namespace NationalInstruments.VeriStand.StimulusEditor
{
    /// <summary>
    /// Interaction logic for ChannelReferencesBrowser.xaml
    /// </summary>
    public partial class ChannelReferencesBrowser : Window
    {
        private ChannelReferencesViewModel channelViewModel;

        /// <summary>
        /// Static initializers run in textual order, so VisibleNodeFilter is created after this
        /// one. That is harmless because CheckWithFilter only reads VisibleNodeFilter when it is
        /// called, after both exist.
        /// </summary>
        static readonly ChannelReferenceSelectionFilter Filter = new ChannelReferenceSelectionFilter();

        class ChannelReferenceSelectionFilter : ITraverseNodeFilter
        {
            /// <summary>
            /// A node passes only if it is visible and resolves to a channel. Aliases are resolved
            /// to their target with no BitFields check. Channels are rejected unless bit 0 of
            /// BitFields is set. Any other node kind, or an alias to a non-channel, returns false.
            /// </summary>
            public bool CheckWithFilter(BaseNodeType node)
            {
                if ( VisibleNodeFilter.CheckWithFilter(node) )
                {
                    ChannelType ch = null;

                    if ( node is AliasType)
                    {
                        ch = (node as AliasType).ResolveAliasReference as ChannelType;
                    }
                    else if ( node is ChannelType )
                    {
                        ch = node as ChannelType;

                        //Filter non-reference channels
                        if ( (ch.BitFields & 1u) == 0)
                        {
                            return false;
                        }
                    }

                    if ( ch != null )
                    {
                        // Keeps scalars and vectors and rejects matrices. For example, 1x1 and
                        // 1x10 pass, while 4x4 fails.
                        return ch.ColDim == 1 || ch.RowDim == 1;
                    }
                }

                return false;
            }

           
        }

        static readonly TravNdVisibleNodes VisibleNodeFilter = new TravNdVisibleNodes();

        internal ChannelReferencesBrowser(ChannelReferencesViewModel viewModel)
        {
            InitializeComponent();
            this.channelViewModel = viewModel;

            //Display channels
            this.UI_SDFBrowser.SetSystemDefinitionDisplayFilter(SystemStorageUI.ISystemDefinitionBrowserFilterType.ChannelType, Filter);

            // StartNode is left unset when no system definition is cached.
            if (Caches.Instance.SDF != null)
            {
                this.UI_SDFBrowser.StartNode = Caches.Instance.SDF.Root.BaseNodeType;
            }
        }

        /// <summary>
        /// Builds a declaration named after the node, made a valid identifier, that points at the
        /// node's path. Nodes that are neither alias nor channel throw ArgumentException. An alias
        /// whose target is not a channel keeps empty units and a scalar size.
        /// </summary>
        internal static ChannelReferenceDeclaration CreateChannelReference(BaseNodeType node)
        {
            string name = SeqDefAPI.Utilities.ConvertToValidIdentifier(node.Name);

            string units = string.Empty;
            ChannelSizeType sizeType = SeqDefAPI.ChannelSizeType.Scalar;

            ChannelType templateChannel = null;

            if (node is AliasType)
            {
                templateChannel = (node as AliasType).ResolveAliasReference as ChannelType;
            }
            else if (node is ChannelType)
            {
                templateChannel = node as ChannelType;
            }
            else
            {
                throw new ArgumentException("Node does not resolve to a channel", "node");
            }
            
            if ( templateChannel != null )
            {
                BaseNodeType scaleNode;

                //Units depend on if custom scale exists.
                if (templateChannel.GetDependentNodeValue("Scale Path", out scaleNode) && scaleNode != null)
                {
                    scaleNode.GetStringProperty("Scale Unit", out units);
                }
                else
                {
                    units = templateChannel.Units;
                }

                //Size type depends on template channel dimensions
                if (templateChannel.RowDim > 1 && templateChannel.ColDim > 1)
                {
                    throw new ArgumentException("node cannot refer to a 2D channel", "node");
                }

                if (templateChannel.RowDim > 1 || templateChannel.ColDim > 1)
                {
                    sizeType = SeqDefAPI.ChannelSizeType.Waveform;
                }
                else
                {
                    sizeType = SeqDefAPI.ChannelSizeType.Scalar;
                }
            }

            ChannelReferenceDeclaration chanRef = new ChannelReferenceDeclaration(name,
                new Data.SystemDefinitionChannelResource(node.NodePath), sizeType);
            chanRef.Description = node.Description;
            chanRef.Units = units;

            return chanRef;

             
        }

        private void OKButtonClickHandler(object sender, RoutedEventArgs e)
        {
            // The finally block closes the window and clears the wait cursor even if
            // CreateChannelReference throws, for example on a 2D channel. Nodes inserted before
            // the failure stay in the view model, and the exception still propagates.
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                var nodesSelected = this.UI_SDFBrowser.GetCheckBoxSelections(true);

                foreach(BaseNodeType node in nodesSelected)
                {
                    channelViewModel.InsertNode(CreateChannelReference(node), DropEffects.Copy);
                }
            }
            finally
            {
                this.Close();
                Mouse.OverrideCursor = null;
            }
        }

        private void CancelButtonClickHandler(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}

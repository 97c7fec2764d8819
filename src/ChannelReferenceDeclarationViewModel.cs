using System;
using System.Windows;
using System.Windows.Controls;
using NationalInstruments.VeriStand.CommonUI;
using NationalInstruments.VeriStand.RealTimeSequenceDefinitionApi;
using SystemAPI = NationalInstruments.VeriStand.SystemDefinitionAPI;

namespace NationalInstruments.VeriStand.StimulusEditor
{
    /// <summary>
    /// View model for a single channel reference. It keeps ChannelType in step with the dimensions
    /// of the referenced channel.
    /// </summary>
    internal class ChannelReferenceDeclarationViewModel : BaseNodeViewModel
    {
        //------------------------------------------------------------------------
        /// <summary>
        /// ChannelReferenceDeclarationViewModel constructor.
        /// </summary>
        /// <param name="owningDocument">the document that this ViewModel's node belongs to</param>
        /// <param name="node">the Node being wrapped by the ViewModel</param>
        protected ChannelReferenceDeclarationViewModel(DocumentViewModel owningDocument, ChannelReferenceDeclaration node)
            : base(owningDocument, node)
        {
        }


        //------------------------------------------------------------------------
        /// <summary>
        /// Creates the ChannelReferenceDeclarationViewModel for the node.
        /// </summary>
        /// <param name="node">the node</param>
        public static ChannelReferenceDeclarationViewModel CreateViewModel(DocumentViewModel owningDocument, ChannelReferenceDeclaration node)
        {
            return new ChannelReferenceDeclarationViewModel(owningDocument, node);
        }


        //------------------------------------------------------------------------
        /// <summary>
        /// Builds the ContextMenu.
        /// </summary>
        public override ContextMenu ContextMenu(bool multiSelectionActive)
        {
            // Built once and cached; later calls return the same menu.
            if (RightClickContextMenu == null)
            {
                RightClickContextMenu = CreateDefaultContextMenuWithDefaultCommandBindings();
                AddBottomPartDefaultContextMenu(RightClickContextMenu, true);
            }
            return RightClickContextMenu;
        }

        //------------------------------------------------------------------------
        /// <summary>
        /// Called when a contained item is modified.
        /// </summary>
        internal override void ContainedItemChanged(object sender, EventArgs e)
        {
            // Base runs first so the document is marked dirty before ChannelType may change.
            base.ContainedItemChanged(sender, e); // Call base first to allow dirty setting before possible change to RealTimeSequence properties
            System.ComponentModel.PropertyChangedEventArgs propertyChangedEventArgs = e as System.ComponentModel.PropertyChangedEventArgs;

            if (propertyChangedEventArgs != null && propertyChangedEventArgs.PropertyName == @"Channel")
            {
                ChannelReferenceDeclaration channelReferenceDeclaration = OwnedNode as ChannelReferenceDeclaration;
                SystemAPI.BaseNode lookUpResult;
                // The size type is updated only when the path is non-empty, a system definition is
                // loaded, and the path resolves to a channel. Otherwise the previous ChannelType
                // is kept.
                if (channelReferenceDeclaration != null && !String.IsNullOrEmpty(channelReferenceDeclaration.Channel.Channel) && Caches.Instance.SDF != null && Caches.Instance.SDF.Root.FindNodeByPath(channelReferenceDeclaration.Channel.Channel, out lookUpResult) && lookUpResult is SystemAPI.IChannel)
                {
                    SystemAPI.IChannel channelInInstance = lookUpResult as SystemAPI.IChannel;
                    // Waveform when either dimension exceeds 1, as for a reference created from the
                    // channel. For example, 1x1 gives Scalar and 1x4 gives Waveform.
                    channelReferenceDeclaration.ChannelType = channelInInstance.ColumnDimensions > 1 || channelInInstance.RowDimensions > 1 ? ChannelSizeType.Waveform : ChannelSizeType.Scalar;
                }
            }
        }
    }
}

/*
 * Edits a list of system definition channels in two ways: as newline-separated path text, or by
 * ticking nodes in a popup tree of the loaded system definition. Each edit replaces Value with a
 * new array rather than changing the list in place. Every Value change raises ValueAsString so the
 * text view refreshes. Localized text comes from a static resource manager that each constructor
 * rebuilds.
 */
#pragma warning disable 1591

namespace NationalInstruments.VeriStand.StimulusEditor {
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Text;
    using System.Windows;
    using System.Windows.Markup;
    using NationalInstruments.VeriStand.CommonUI;
    using NationalInstruments.VeriStand.Data;
    using NationalInstruments.VeriStand.Internal;
    using NationalInstruments.VeriStand.ResXResourceManager;
    using NationalInstruments.VeriStand.SystemDefinitionAPI;
    using NationalInstruments.VeriStand.SystemStorage;
    using NationalInstruments.VeriStand.SystemStorageUI;
    
    
    /// <summary>
    /// MultiChannelResourceBrowser.xaml 的交互逻辑
    /// </summary>
    public partial class MultiChannelResourceBrowser : System.Windows.Controls.UserControl, System.ComponentModel.INotifyPropertyChanged {
        
        /// <summary>
        /// Shared by all instances but reassigned by every constructor, so GetString reads the one
        /// built most recently and needs at least one instance to exist.
        /// </summary>
        private static NationalInstruments.VeriStand.ResXResourceManager.ResXResourceManager resXResourceManager;
        
        /// <summary>
        /// Two-way by default; ValueValueChanged only raises the ValueAsString notification.
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(IList<SystemDefinitionChannelResource>), typeof(MultiChannelResourceBrowser), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, new PropertyChangedCallback(ValueValueChanged)));
        
        /// <summary>
        /// Show only the visible channel nodes or the nodes with no channel references.
        /// </summary>
        private static readonly TravNdCompoundFilter filter = new TravNdCompoundFilter(
            new ITraverseNodeFilter[]
                    {
                        new TravNdVisibleNodes(), 
                        new TravNdCompoundFilter(
                            new ITraverseNodeFilter[]
                            {
                                new TravNdMatchChannelFilter(TravNdMatchChannelFilter.ChannelFilterType.NOT_REFERENCED), 
                                new TravNdMatchNodeTypeFilter(NodeType.Channel)
                            }, 
                            TravNdCompoundFilter.CompoundEvaluation.OR)
                    }, 
                    TravNdCompoundFilter.CompoundEvaluation.AND);

        public MultiChannelResourceBrowser() {
            InitializeComponent();
            // The inner browser binds to the control itself, so ValueAsString and ResXMissingLink
            // resolve against this instance.
            UI_ChannelBrowser.DataContext = this;
            //give SDF browser the filter not to show the non-Channel nodes and non-empty Channel
            UI_SDFBrowser.SetSystemDefinitionDisplayFilter(ISystemDefinitionBrowserFilterType.StimulusProfileBrowser, filter);
            resXResourceManager = NationalInstruments.VeriStand.CommonUI.UIUtilities.CreateResXResourceManager(new System.Collections.Generic.List<NationalInstruments.VeriStand.ResXResourceManager.ResXFileInfo>() {
                        new NationalInstruments.VeriStand.ResXResourceManager.ResXFileInfo("Static_StimulusUI", true)}, false);
            // Marking every mouse press as handled keeps it from reaching handlers higher in the
            // visual tree, unless they ask for handled events.
            MouseDown += (s,e) => { e.Handled = true; };
        }

        public string ResXMissingLink
        { 
            // Message text shown in place of the tree when no system definition is loaded.
            get { return GetString(ResXKeys.SDFProjFileNotSpecified); }
        }

        /// <summary>The Channel</summary>
        public IList<SystemDefinitionChannelResource> Value
        {
            get { return (IList<SystemDefinitionChannelResource>)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        /// <summary>The Channel as string property</summary>
        public String ValueAsString
        {
            // Joins channel paths with "\n" and adds no trailing separator. For example, channels
            // "A" and "B" give "A\nB". A null Value gives an empty string.
            get 
            {
                StringBuilder concatString = new StringBuilder();
                bool first = true;
                foreach(SystemDefinitionChannelResource channel in this.Value ?? new SystemDefinitionChannelResource[0])
                {
                    if (first)
                    {
                        first = false;
                    }
                    else
                    {
                        concatString.Append("\n");
                    }
                    concatString.Append(channel.Channel);
                }
                return concatString.ToString(); 
            }
            set
            {
                List<SystemDefinitionChannelResource> channels = new List<SystemDefinitionChannelResource>();
                // Empty pieces are dropped, so "A\n\nB\n" gives exactly two channels, A and B.
                foreach(String pathString in value.Split(new char[]{'\n'}))
                {
                    if(!String.IsNullOrEmpty(pathString))
                    {
                        channels.Add(new SystemDefinitionChannelResource(pathString));
                    }
                }
                // A new array replaces Value, which also runs ValueValueChanged.
                this.Value = channels.ToArray();
                this.NotifyPropertyChanged("ValueAsString");
            }
        }

        /// <summary>
        /// A null or empty key throws ArgumentException; otherwise the key is looked up in the
        /// shared resource manager.
        /// </summary>
        protected static string GetString(string key) {
            if (string.IsNullOrEmpty(key)) {
                throw new System.ArgumentException();
            }
            return MultiChannelResourceBrowser.resXResourceManager[key];
        }

        private void ShowSDFBrowser()
        {
            // Sets the start node by the type, and changes the browser setting only
            // when the node type has changed. 
            if (Caches.Instance.SDF != null)
            {
                // The start node is reassigned only when it differs, so reopening the popup over
                // the same system definition leaves the tree alone.
                if (UI_SDFBrowser.StartNode != Caches.Instance.SDF.Root.BaseNodeType )
                    UI_SDFBrowser.StartNode = Caches.Instance.SDF.Root.BaseNodeType;

                // Pre-checks the tree nodes that match the current paths. An empty path, or one
                // not found in the loaded system definition, is silently left unchecked; a null
                // Value checks nothing.
                List<BaseNodeType> checkedNodes = new List<BaseNodeType>();
                foreach (SystemDefinitionChannelResource channel in this.Value ?? new SystemDefinitionChannelResource[0])
                {
                    BaseNode foundNode; 
                    if(!String.IsNullOrEmpty(channel.Channel) && Caches.Instance.SDF.Root.FindNodeByPath(channel.Channel, out foundNode))
                        checkedNodes.Add(foundNode.BaseNodeType);
                }
                // The check boxes are rebuilt from Value each time the popup opens, so they match
                // any edits typed into the text.
                UI_SDFBrowser.SetCheckBoxSelections(checkedNodes.ToArray());

                UI_NoSDFText.Visibility = Visibility.Collapsed;
                UI_SDFBrowser.Visibility = Visibility.Visible;
            }
            else
            {
                // With no system definition loaded, the tree is cleared and hidden and the
                // missing-file message is shown instead.
                UI_SDFBrowser.StartNode = null;
                UI_NoSDFText.Visibility = Visibility.Visible;
                UI_SDFBrowser.Visibility = Visibility.Collapsed;
            }
            // The popup opens in both branches, so the user always gets either the tree or the
            // message.
            UI_SDFBrowsePopup.IsOpen = true;
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        /// <summary>
        /// Occurs when the SDF combo box selection change. 
        /// </summary>
        /// <param name="selectedItems">The selected items.</param>
        private void SDFSelectionChanged(BaseNodeType[] selectedItems)
        {
            // Value becomes the selected node paths in the order given; an empty selection gives
            // an empty array, not null. Selecting nodes with paths P1 and P2 gives two resources,
            // P1 then P2.
            List<SystemDefinitionChannelResource> channels = new List<SystemDefinitionChannelResource>();
            foreach (BaseNodeType node in selectedItems)
            {
                channels.Add(new SystemDefinitionChannelResource(node.NodePath));
            }
            this.Value = channels.ToArray();
        }

        private void BrowseButtonClicked(object sender, RoutedEventArgs e)
        {
            ShowSDFBrowser();
        }

        /// <summary>
        /// Value set from outside, by a binding or by SDFSelectionChanged, still refreshes text
        /// bound to ValueAsString.
        /// </summary>
        private static void ValueValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MultiChannelResourceBrowser browser = (MultiChannelResourceBrowser)d;
            browser.NotifyPropertyChanged("ValueAsString");
        }
    }
}
#pragma warning restore 1591

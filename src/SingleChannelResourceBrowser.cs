/*
 * Picks a single system definition channel from a popup tree of the loaded system definition. A
 * tree selection writes the chosen node's path into the current resource in place, creating that
 * resource first if Value is null. The control follows the resource's PropertyChanged event and
 * reassigns Value whenever it fires. Double-clicking a node with no children closes the popup.
 */
#pragma warning disable 1591

namespace NationalInstruments.VeriStand.StimulusEditor {
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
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
    /// SingleChannelResourceBrowser.xaml 的交互逻辑
    /// </summary>
    public partial class SingleChannelResourceBrowser : System.Windows.Controls.UserControl, System.ComponentModel.INotifyPropertyChanged {
        
        private static NationalInstruments.VeriStand.ResXResourceManager.ResXResourceManager resXResourceManager;
        
        public static readonly DependencyProperty ValueProperty;

        /// <summary>
        /// Runs once before the type is first used, so the dependency property and the resource
        /// manager exist for every instance.
        /// </summary>
        static SingleChannelResourceBrowser() {
            ValueProperty = DependencyProperty.Register("Value", typeof(NationalInstruments.VeriStand.Data.SystemDefinitionChannelResource), typeof(SingleChannelResourceBrowser), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, new PropertyChangedCallback(OnValueChanged)));
            resXResourceManager = NationalInstruments.VeriStand.CommonUI.UIUtilities.CreateResXResourceManager(new System.Collections.Generic.List<NationalInstruments.VeriStand.ResXResourceManager.ResXFileInfo>() {
                        new NationalInstruments.VeriStand.ResXResourceManager.ResXFileInfo("Static_StimulusUI", true)}, false);
        }

        public SingleChannelResourceBrowser() {
            InitializeComponent();
            UI_ChannelBrowser.DataContext = this;
            // Only presses inside the popup are marked handled, so they don't bubble beyond it.
            UI_SDFBrowsePopup.MouseDown += (s,e) => { e.Handled = true; };
        }

        public string ResXMissingLink
        { 
            get { return GetString(ResXKeys.SDFProjFileNotSpecified); }
        }

        /// <summary>The Channel</summary>
        public SystemDefinitionChannelResource Value
        {
            get { return (SystemDefinitionChannelResource)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        /// <summary>
        /// The subscription follows Value, so only the current resource's changes reach
        /// OnValuePropertyChanged; a value that is null or not a channel resource is not
        /// subscribed.
        /// </summary>
        private static void OnValueChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            SingleChannelResourceBrowser control = o as SingleChannelResourceBrowser;

            if (control != null)
            {
                SystemDefinitionChannelResource oldValue = e.OldValue as SystemDefinitionChannelResource;
                SystemDefinitionChannelResource newValue = e.NewValue as SystemDefinitionChannelResource;

                if (oldValue != null)
                {
                    oldValue.PropertyChanged -= control.OnValuePropertyChanged;
                }
                if (newValue != null)
                {
                    newValue.PropertyChanged += control.OnValuePropertyChanged;
                }
            }
        }

        private void OnValuePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // We treat the SystemDefinitionChannelResource as an immutable object,
            // so we simply internally reset the property's value to itself so that
            // the new property value will be propagated to the ViewModel.
            Value = Value;
        }

        /// <summary>
        /// A null or empty key throws ArgumentException; otherwise the key is looked up in the
        /// resource manager built by the static constructor.
        /// </summary>
        protected static string GetString(string key) {
            if (string.IsNullOrEmpty(key)) {
                throw new System.ArgumentException();
            }
            return SingleChannelResourceBrowser.resXResourceManager[key];
        }

        private void ShowSDFBrowser()
        {
            // Sets the start node by the type, and changes the browser setting only
            // when the node type has changed. 
            if (Caches.Instance.SDF != null)
            {
                if (UI_SDFBrowser.StartNode !=  Caches.Instance.SDF.Root.BaseNodeType)
                    UI_SDFBrowser.StartNode = Caches.Instance.SDF.Root.BaseNodeType;

                UI_NoSDFText.Visibility = Visibility.Collapsed;
                UI_SDFBrowser.Visibility = Visibility.Visible;
            }
            else
            {
                // With no system definition loaded, the start node is cleared and only the
                // missing-file message is shown.
                UI_SDFBrowser.StartNode = null;
                UI_NoSDFText.Visibility = Visibility.Visible;
                UI_SDFBrowser.Visibility = Visibility.Collapsed;
            }

            // The popup opens whether it shows the tree or the message.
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
            // A new resource is assigned first, so OnValueChanged subscribes to it before its
            // Channel is set below.
            if (this.Value == null)
                this.Value = new SystemDefinitionChannelResource();
            // Only the first selected node is used; an empty selection leaves the current Channel
            // as it is. The path is written into the existing object, so a binding sees it only
            // through that object's own change notification.
            if(selectedItems.Length != 0)
                this.Value.Channel = selectedItems[0].NodePath;
        }

        private void BrowseButtonClicked(object sender, RoutedEventArgs e)
        {
            ShowSDFBrowser();
        }

        private void UI_SDFBrowser_OnDblClicked(BaseNodeType dblClickedItem)
        {
            // Only direct children count, so a node with no children is treated as a final choice
            // and closes the popup, while double-clicking a node that has children keeps the popup
            // open.
            var children = dblClickedItem.GetNodeChildren(false, TraversalMode.DirectDescendants);
            if (children.Length == 0)
            {
                UI_SDFBrowsePopup.IsOpen = false;
            }
        }
    }
}
#pragma warning restore 1591

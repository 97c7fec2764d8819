/*
 * Wraps the channel-references container node. It shows the channel-reference glyph and a context
 * menu whose one custom entry opens a ChannelReferencesBrowser for this view model. Instances are
 * created through CreateViewModel, which VariablesBaseViewModel.CreateViewModel calls when it is
 * given a ChannelReferences node.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using NationalInstruments.VeriStand.CommonUI;
using NationalInstruments.VeriStand.RealTimeSequenceDefinitionApi;
using NationalInstruments.VeriStand.Internal;

namespace NationalInstruments.VeriStand.StimulusEditor
{
    internal class ChannelReferencesViewModel : VariablesBaseViewModel
    {
        //------------------------------------------------------------------------
        /// <summary>
        /// ChannelReferencesViewModel constructor.
        /// </summary>
        /// <param name="owningDocument">the document that this ViewModel's node belongs to</param>
        /// <param name="node">the Node being wrapped by the ViewModel</param>
        protected ChannelReferencesViewModel(DocumentViewModel owningDocument, ChannelReferences node)
            : base(owningDocument, node)
        {
        }
        
        //------------------------------------------------------------------------
        /// <summary>
        /// Gets the BaseNode icon.
        /// </summary>
        public override Uri Glyph
        {
            get
            {
                return UIUtilities.Uri_Glyph_ChannelReference;
            }
        }      

        //------------------------------------------------------------------------
        /// <summary>
        /// Creates the ChannelReferencesViewModel for the node.
        /// </summary>
        /// <param name="node">the node</param>
        public static ChannelReferencesViewModel CreateViewModel(DocumentViewModel owningDocument, ChannelReferences node)
        {
            return new ChannelReferencesViewModel(owningDocument, node);
        }

        //------------------------------------------------------------------------
        /// <summary>
        /// Builds the ContextMenu.
        /// </summary>
        public override ContextMenu ContextMenu(bool multiSelectionActive)
        {
            // The menu is rebuilt on each request and starts from an empty ContextMenu instead of
            // CreateDefaultContextMenuWithDefaultCommandBindings. So only the bindings added here
            // and by the top and bottom helpers apply.
            RightClickContextMenu = new ContextMenu();
            AddTopPartDefaultContextMenu(RightClickContextMenu, true);
            
            MenuItem InsertChannelItem = new MenuItem();
            InsertChannelItem.Header = BaseNodeViewModel.GetString(ResXKeys.ContextMenu_InsertChannels);
            InsertChannelItem.Command = StimulusRoutedCommands.InsertChannel;
            // The binding sits on the menu item itself, with an Executed handler and no CanExecute
            // handler. This lets InsertChannel be handled where it is raised.
            InsertChannelItem.CommandBindings.Add(new System.Windows.Input.CommandBinding(StimulusRoutedCommands.InsertChannel, ChannelInsertItemExecuted));
            RightClickContextMenu.Items.Add(InsertChannelItem);
            
            AddBottomPartDefaultContextMenu(RightClickContextMenu, true);
            return RightClickContextMenu;
        }

        private void ChannelInsertItemExecuted(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            // The browser is given this view model as its container. ShowDialog blocks until the
            // dialog closes, and its result is not checked.
            ChannelReferencesBrowser channelReferencesBrowser = new ChannelReferencesBrowser(this);
            channelReferencesBrowser.ShowDialog();
        }
    }
}

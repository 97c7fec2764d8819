using NationalInstruments.VeriStand.CommonUI;
using NationalInstruments.VeriStand.Internal;
using NationalInstruments.VeriStand.RealTimeSequenceDefinitionApi;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace NationalInstruments.VeriStand.StimulusEditor
{
    /// <summary>
    /// TreeViewItem representing a list of references used in the stimulus profile
    /// </summary>
    internal class ReferencesViewModel : BaseNodeViewModel
    {
        #region Constructors

        /// <summary>
        /// Constructor for the ReferencesViewModel class.
        /// </summary>
        /// <param name="owningDocument">The document that contains the refernces</param>
        /// <param name="node">The references node</param>
        protected ReferencesViewModel(DocumentViewModel owningDocument, References node)
            : base(owningDocument, node)
        {
        }

        #endregion



        #region Methods

        /// <summary>
        /// Creates a ReferencesViewModel.
        /// </summary>
        /// <param name="owningDocument">The document that owns this node</param>
        /// <param name="node">An instance of the References object from the stimuls profile definition API that is being represented in the viewmodel.</param>
        /// <returns>An initialized instance of ReferencesViewModel</returns>
        public static ReferencesViewModel CreateViewModel(DocumentViewModel owningDocument, References node)
        {
            // Construction goes through this factory because the constructor is protected.
            return new ReferencesViewModel(owningDocument, node);
        }

        /// <summary>
        /// Gets a ContextMenu populated with context menu items for References
        /// </summary>
        /// <param name="multiSelectionActive">True if multiSelect is currently in effect</param>
        /// <returns>A context menu instance</returns>
        public override ContextMenu ContextMenu(bool multiSelectionActive)
        {
            // First Time through
            if (RightClickContextMenu == null)
            {
                // The menu is built once per node and then reused, so later calls return the same
                // instance whatever multiSelectionActive is.
                RightClickContextMenu = new ContextMenu();

                AddTopPartDefaultContextMenu(RightClickContextMenu, true);

                // The default items go first and last, so Add Reference sits between them.
                MenuItem addReference = new MenuItem();
                addReference.Header = GetString(ResXKeys.ContextMenu_AddReference);
                addReference.Icon = UIUtilities.GetImageFromUri(UIUtilities.Uri_ContextMenu_AddReference);
                addReference.Command = StimulusRoutedCommands.AddReference;
                // The binding sits on the item itself and uses the owning document's handlers.
                // Document must be a StimulusDocumentViewModel, or creating the handler delegates
                // throws.
                addReference.CommandBindings.Add(
                    new CommandBinding(
                        StimulusRoutedCommands.AddReference,
                        (Document as StimulusDocumentViewModel).AddReferenceCommandExecuted,
                        (Document as StimulusDocumentViewModel).AddReferenceCommandCanExecute));
                RightClickContextMenu.Items.Add(addReference);

                AddBottomPartDefaultContextMenu(RightClickContextMenu, true);
            }

            return RightClickContextMenu;
        }

        #endregion
    }
}

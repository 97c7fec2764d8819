using System.Windows;
using System.Windows.Controls;
using NationalInstruments.VeriStand.CommonUI;
using NationalInstruments.VeriStand.RealTimeSequenceDefinitionApi;

namespace NationalInstruments.VeriStand.StimulusEditor
{
    /// <summary>
    /// View model for a reference node. Its menu has only the default top and bottom parts.
    /// </summary>
    internal class ReferenceViewModel : BaseNodeViewModel
    {
        //------------------------------------------------------------------------
        /// <summary>
        /// ReferenceViewModel constructor.
        /// </summary>
        /// <param name="owningDocument">the document that this ViewModel's node belongs to</param>
        /// <param name="node">the Node being wrapped by the ViewModel</param>
        protected ReferenceViewModel(DocumentViewModel owningDocument, Reference node)
            : base(owningDocument, node)
        {
        }


        //------------------------------------------------------------------------
        /// <summary>
        /// Creates the ReferenceViewModel for the node.
        /// </summary>
        /// <param name="node">the node</param>
        public static ReferenceViewModel CreateViewModel(DocumentViewModel owningDocument, Reference node)
        {
            return new ReferenceViewModel(owningDocument, node);
        }


        //------------------------------------------------------------------------
        /// <summary>
        /// Builds the ContextMenu.
        /// </summary>
        public override ContextMenu ContextMenu(bool multiSelectionActive)
        {
            if (RightClickContextMenu == null)
            {
                // A plain ContextMenu without the default command bindings, built once and cached.
                RightClickContextMenu = new ContextMenu();
                AddTopPartDefaultContextMenu(RightClickContextMenu, true);
                AddBottomPartDefaultContextMenu(RightClickContextMenu, true);
            }
            return RightClickContextMenu;
        }
    }
}

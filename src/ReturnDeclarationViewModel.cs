using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using NationalInstruments.VeriStand.Data;
using NationalInstruments.VeriStand.RealTimeSequenceDefinitionApi;
using NationalInstruments.VeriStand.Internal;

namespace NationalInstruments.VeriStand.StimulusEditor
{
    /// <summary>
    /// View model for a sequence's return value. Replacing it copies only the default value.
    /// </summary>
    internal class ReturnDeclarationViewModel : BaseNodeViewModel
    {
        //------------------------------------------------------------------------
        /// <summary>
        /// ReturnDeclarationViewModel constructor.
        /// </summary>
        /// <param name="owningDocument">the document that this ViewModel's node belongs to</param>
        /// <param name="node">the Node being wrapped by the ViewModel</param>
        protected ReturnDeclarationViewModel(DocumentViewModel owningDocument, ReturnDeclaration node) : base(owningDocument, node)
        {
            ItemContextMenuElementsViewFilter = PredicateCanBuiltInPaletteNodeBeAReplacement;
        }

        /// <summary>
        /// Gets the display name prefixed with the return variable label.
        /// </summary>
        public override string DisplayName
        {
            get 
            { 
                // Prefixes a localized label to the base name.
                return String.Format(CultureInfo.InvariantCulture, @"{0} {1}", BaseNodeViewModel.GetString(ResXKeys.ReturnVariable), base.DisplayName);
            }
        }

        public override int NumberInlinedContexMenuItems
        {
            get
            {
                return 15;
            }
        }


        //------------------------------------------------------------------------
        /// <summary>
        /// Creates the ReturnDeclarationViewModel for the node.
        /// </summary>
        /// <param name="node">the node</param>
        public static ReturnDeclarationViewModel CreateViewModel(DocumentViewModel owningDocument, ReturnDeclaration node)
        {
            return new ReturnDeclarationViewModel(owningDocument, node);
        }


        //------------------------------------------------------------------------
        /// <summary>
        /// Builds the ContextMenu.
        /// </summary>
        public override ContextMenu ContextMenu(bool multiSelectionActive)
        {
            // The menu is built once and cached.
            if (RightClickContextMenu == null)
            {
                RightClickContextMenu = CreateDefaultContextMenuWithDefaultCommandBindings();
                AddBaseNodePaletteContextMenu(RightClickContextMenu, false, ResXResourceManager[ResXKeys.ContextMenu_ReplaceWith], true, StimulusRoutedCommands.ReplaceItem, new System.Windows.Input.CommandBinding(StimulusRoutedCommands.ReplaceItem, BuiltInPaletteReplaceItemExecuted));
                AddBottomPartDefaultContextMenu(RightClickContextMenu, true);
            }
            return RightClickContextMenu;
        }

        private void BuiltInPaletteReplaceItemExecuted(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            // Acts on the document's selected node rather than this instance, and copies only
            // DefaultValue (its own copy) while keeping the name.
            if (e.Parameter is AbstractDeclaration && Document.SingleSelectedNode.OwnedBaseNode is ReturnDeclaration)
            {
                (Document.SingleSelectedNode.OwnedBaseNode as ReturnDeclaration).DefaultValue = ((AbstractDeclaration)(e.Parameter as AbstractDeclaration).Clone()).DefaultValue;
                RaiseDerivedPropertyChanges("OwnedNode");
                ForceRefreshObjectPropertyList();
            }
        }
        
        private bool PredicateCanBuiltInPaletteNodeBeAReplacement(object item)
        {
            AbstractDeclaration declaration = item as AbstractDeclaration;
            // Clusters are excluded, but DataType.None is allowed here, unlike
            // VariablesBaseViewModel.
            return declaration != null && declaration.DataType != Data.DataType.Cluster;
        }

    }
}

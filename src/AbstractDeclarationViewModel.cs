/*
 * Wraps a declaration node in the editor tree and builds its right-click menu, which offers to
 * replace the node with a palette declaration of a compatible kind. The constructor assigns
 * ItemContextMenuElementsViewFilter a predicate that admits only compatible declarations.
 * ContextMenu takes its replace handlers from the owning StimulusDocumentViewModel. With a single
 * selection, the replace entries come from the palette submenu. With several nodes selected, the
 * droppable items are moved out of that submenu and listed flat at the top level.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Microsoft.Win32;

using NationalInstruments;
using NationalInstruments.CBSCommon.UsiDotNetApi;
using NationalInstruments.VeriStand.CommonUI;
using NationalInstruments.VeriStand.Internal;
using NationalInstruments.VeriStand.Data;
using NationalInstruments.VeriStand.RealTimeSequenceDefinitionApi;
using NationalInstruments.VeriStand.SystemDefinitionAPI;
using SystemAPI = NationalInstruments.VeriStand.SystemDefinitionAPI;
using NationalInstruments.VeriStand.UsiDotNetApi;
using Utility = NationalInstruments.VeriStand.RealTimeSequenceDefinitionApi.Utilities;


namespace NationalInstruments.VeriStand.StimulusEditor
{
    internal class AbstractDeclarationViewModel : BaseNodeViewModel
    {
        //------------------------------------------------------------------------
        /// <summary>
        /// AbstractDeclarationViewModel constructor.
        /// </summary>
        /// <param name="owningDocument">the document that this ViewModel's node belongs to</param>
        /// <param name="node">the Node being wrapped by the ViewModel</param>
        protected AbstractDeclarationViewModel(DocumentViewModel owningDocument, AbstractDeclaration node)
            : base(owningDocument, node)
        {
            // The filter matches cluster-ness: a cluster node can only be replaced by a cluster,
            // and a non-cluster node only by a non-cluster.
            ItemContextMenuElementsViewFilter = PredicateCanBaseNodePaletteNodeBeAReplacement;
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
        /// Creates the AbstractDeclarationViewModel for the node.
        /// </summary>
        /// <param name="node">the node</param>
        public static AbstractDeclarationViewModel CreateViewModel(DocumentViewModel owningDocument, AbstractDeclaration node)
        {
            return new AbstractDeclarationViewModel(owningDocument, node);
        }


        //------------------------------------------------------------------------
        /// <summary>
        /// Builds the ContextMenu.
        /// </summary>
        public override ContextMenu ContextMenu(bool multiSelectionActive)
        {
            // The menu is built again on every call rather than cached, so its layout always
            // matches whether several nodes are selected at the moment.
            RightClickContextMenu = CreateDefaultContextMenuWithDefaultCommandBindings();
            AddTopPartDefaultContextMenu(RightClickContextMenu, true);

            string replaceString = ResXResourceManager[ResXKeys.ContextMenu_ReplaceWith];
            // Execution and can-execute checks are handled by the owning document, cast to
            // StimulusDocumentViewModel, not by this view model.
            CommandBinding replaceBinding = new System.Windows.Input.CommandBinding(StimulusRoutedCommands.ReplaceItem,
                 (Document as StimulusDocumentViewModel).ItemPaletteReplaceCommandExecuted,
                     (Document as StimulusDocumentViewModel).ItemPaletteReplaceCommandCanExecute);

            if (!multiSelectionActive)
            {
                AddBaseNodePaletteContextMenu(RightClickContextMenu, false, replaceString, true, StimulusRoutedCommands.ReplaceItem, replaceBinding);
            }
            else
            {
                // The full replace submenu is built here only so that its droppable primitive
                // items can be taken out of it.
                MenuItem allPrimitivesMenuItem = BaseNodeContextMenuItem(replaceString, StimulusRoutedCommands.ReplaceItem, replaceBinding);
                var dropablePrimitiveStepMenuItems = GetAllDropablePrimitiveStepsItemsItems(allPrimitivesMenuItem);
                
                // Each item is detached from its parent submenu before it is added to the
                // top-level menu, because a WPF element can have only one logical parent.
                foreach (MenuItem primitiveStepMenuItem in dropablePrimitiveStepMenuItems)
                {
                    (primitiveStepMenuItem.Parent as MenuItem).Items.Remove(primitiveStepMenuItem);
                    // The header is cut at its first space. For example, "Double Scalar" becomes
                    // "Double" and then "Replace with Double". A header with no space, or one
                    // starting with a space (index 0), is kept whole.
                    string name = primitiveStepMenuItem.Header as string;
                    int index = name.IndexOf(' ');
                    if (index > 0)
                    {
                        name = name.Substring(0, index);
                    }
                    primitiveStepMenuItem.Header = String.Format(CultureInfo.InvariantCulture, "{0} {1}", replaceString, name);

                    RightClickContextMenu.Items.Add(primitiveStepMenuItem);
                }
            }

            AddBottomPartDefaultContextMenu(RightClickContextMenu, true);

            return RightClickContextMenu;
        }

        /// <summary>
        /// Returns false for anything that is not a declaration, or when this node is not a
        /// declaration. Otherwise it requires a type other than None and matching cluster-ness. For
        /// example, a Double candidate for a Cluster node returns false.
        /// </summary>
        private bool PredicateCanBaseNodePaletteNodeBeAReplacement(object item)
        {
            AbstractDeclaration declaration = item as AbstractDeclaration;
            if (declaration != null && OwnedBaseNode is AbstractDeclaration)
            {
                if ((OwnedBaseNode as AbstractDeclaration).DataType == DataType.Cluster)
                {
                    return declaration.DataType != DataType.None && declaration.DataType == DataType.Cluster;
                }
                else
                {
                    return declaration.DataType != DataType.None && declaration.DataType != DataType.Cluster;
                }    
            }
            return false;
        }
    }
}

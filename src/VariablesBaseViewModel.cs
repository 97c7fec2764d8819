/*
 * Common base for the view models of variable containers. Its static factory picks the
 * LocalVariables, Parameters or ChannelReferences view model by the node's runtime type.
 */
using System;
using System.Windows.Controls;

using NationalInstruments.VeriStand.RealTimeSequenceDefinitionApi;

namespace NationalInstruments.VeriStand.StimulusEditor
{
    internal class VariablesBaseViewModel : BaseNodeViewModel
    {
        protected VariablesBaseViewModel(DocumentViewModel owningDocument, BaseNode node)
            : base(owningDocument, node)
        {
            // The default filter admits any declaration whose data type is not None, including
            // clusters.
            ItemContextMenuElementsViewFilter = PredicateCanBuiltInPaletteNodeBeAReplacement;
        }

        //------------------------------------------------------------------------
        /// <summary>
        /// Creates the VariablesBaseViewModel for the node.
        /// </summary>
        /// <param name="node">the node</param>
        public static VariablesBaseViewModel CreateViewModel(DocumentViewModel owningDocument, Object node)
        {
            // The type checks run in order, and the first match decides which subclass is created.
            if (node is LocalVariables)
            {
                return LocalVariablesViewModel.CreateViewModel(owningDocument, (LocalVariables)node);
            }
            else if (node is Parameters)
            {
                return ParametersViewModel.CreateViewModel(owningDocument, (Parameters)node);
            }
            else if (node is ChannelReferences)
            {
                return ChannelReferencesViewModel.CreateViewModel(owningDocument, (ChannelReferences)node);
            }
            // Any other object, or null, gives null, so callers must check the result before using
            // it.
            return null;
        }

        private bool PredicateCanBuiltInPaletteNodeBeAReplacement(object item)
        {
            AbstractDeclaration declaration = item as AbstractDeclaration;
            return declaration != null && declaration.DataType != Data.DataType.None;
        }


    }
}

using NationalInstruments.VeriStand.RealTimeSequenceDefinitionApi;

namespace NationalInstruments.VeriStand.StimulusEditor
{
    /// <summary>
    /// Container for parameters. Its replacement filtering comes from VariablesBaseViewModel.
    /// </summary>
    internal class ParametersViewModel : VariablesBaseViewModel
    {
        //------------------------------------------------------------------------
        /// <summary>
        /// ParametersViewModel constructor.
        /// </summary>
        /// <param name="owningDocument">the document that this ViewModel's node belongs to</param>
        /// <param name="node">the Node being wrapped by the ViewModel</param>
        protected ParametersViewModel(DocumentViewModel owningDocument, Parameters node)
            : base(owningDocument, node)
        {
        }


        //------------------------------------------------------------------------
        /// <summary>
        /// Creates the ParametersViewModel for the node.
        /// </summary>
        /// <param name="node">the node</param>
        public static ParametersViewModel CreateViewModel(DocumentViewModel owningDocument, Parameters node)
        {
            return new ParametersViewModel(owningDocument, node);
        }
    }
}

using System.Linq;
using NationalInstruments.VeriStand.RealTimeSequenceDefinitionApi;

namespace NationalInstruments.VeriStand.StimulusEditor
{
    /// <summary>
    /// Used for compilation errors in the stimulus profiles editor
    /// </summary>
    public class CompilationEventPlusNode
    {

        public CompilationEventPlusNode(CompilationEvent compilationEvent, BaseNodeViewModel node)
        {
            CompilationEvent = compilationEvent;
            Node = node;
        }

        
        /// <summary>
        /// The compilation event that relates to the node from the compilation report from a stimulus profile document
        /// </summary>
        public CompilationEvent CompilationEvent { get; set; }

        /// <summary>
        /// The node viewmodel the compilation event is refering to
        /// </summary>
        public BaseNodeViewModel Node { get; set; }
    }
}

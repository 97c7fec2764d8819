using System;
using System.Collections.Generic;

namespace NationalInstruments.VeriStand.StimulusEditor
{
    /// <summary>
    /// This allows the errors and warning tool window to communicate to the calling tool the object it needs to find in the stimulus profile editor 
    /// using a normal path but there isn't a way to manipulate the IEnumerable CompilationEvents to make this data available to the calling container
    /// </summary>
    public class ErrorWarningsEventArgs : EventArgs
    {
        /// <summary>
        /// Carries the double-clicked event and its node to whichever container handles the display
        /// request.
        /// </summary>
        public ErrorWarningsEventArgs(CompilationEventPlusNode data)
        {
            this.CompilationData = data;
        }

        public CompilationEventPlusNode CompilationData { get; set; }
    }
}

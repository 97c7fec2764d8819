using System;

namespace NationalInstruments.VeriStand.StimulusEditor
{
    /// <summary>
    /// Provides information about BaseNode events.
    /// </summary>
    public class BaseNodeViewModelChangedEventArgs :
        EventArgs
    {
        /// <summary>
        /// Set once in the constructor and never changed; it may be null if the caller passes null.
        /// </summary>
        private BaseNodeViewModel baseNodeViewModel;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="item">the item</param>
        public BaseNodeViewModelChangedEventArgs(BaseNodeViewModel item)
        {
            this.baseNodeViewModel = item;
        }

        /// <summary>
        /// Gets the item being managed by the event.
        /// </summary>
        public BaseNodeViewModel Item
        {
            get 
            { 
                return baseNodeViewModel; 
            }
        }
    }
}

/*
 * Header and details pair for one getting-started help entry; the private setters raise
 * PropertyChanged, but only the constructor calls them, before any handler can be attached.
 */
using System.ComponentModel;

namespace NationalInstruments.VeriStand.StimulusEditor
{
    public class GSWHelpModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Create the Stimulus Profile Editor Getting Started node
        /// </summary>
        public GSWHelpModel(string header, string details)
        {
            this.Details = details;
            this.Header = header;
        }

        public string Header
        {
            get { return header; }
            private set { header = value; NotifyPropertyChanged("Header"); }
        }
        private string header;

        public string Details
        {
            get { return details; }
            private set { details = value; NotifyPropertyChanged("Details"); }
        }
        private string details;

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
    }
}

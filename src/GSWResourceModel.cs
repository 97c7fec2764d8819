/*
 * Holds one getting-started resource entry: header, details, image URI and link path; the private
 * setters raise PropertyChanged but are only used by the constructor.
 */
using System.ComponentModel;
using System;

namespace NationalInstruments.VeriStand.StimulusEditor
{
    public class GSWResourceModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Create the Stimulus Profile Editor Getting Started node
        /// </summary>
        public GSWResourceModel(string header, string details, Uri image, string link)
        {
            this.Details = details;
            this.Header = header;
            this.Image = image;
            this.Link = link;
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

        public string Link
        {
            get { return link;  }
            private set { link = value; NotifyPropertyChanged("Link");  }
        }
        private string link;

        public Uri Image
        {
            get { return image; }
            private set { image = value; NotifyPropertyChanged("Image"); }
        }
        private Uri image;

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
    }
}

/*
 * Builds the getting-started help list from the "GSW_GettingStarted" resources. The constructor
 * must create the resource manager before populating, since populating reads from it. The headline
 * comes from one fixed key. Every key with an underscore after its first character becomes an
 * entry whose header is the text after the first underscore and whose details are the resource
 * value.
 */
using System.ComponentModel;
using System.Collections.Generic;
using System;
using NationalInstruments.VeriStand.CommonUI;
using NationalInstruments.VeriStand.Internal;
using NationalInstruments.VeriStand.ResXResourceManager;

namespace NationalInstruments.VeriStand.StimulusEditor
{
    public class GSWHelpViewModel : INotifyPropertyChanged
    {
        public GSWHelpViewModel()
        {
            CreateResXResourceManager();
            PopulateGSWModelList();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string GSHelpDataHeader
        {
            get
            {
                return this.resXResourceManager[ResXKeys.GSWHeadLine];
            }
        }

        public List<GSWHelpModel> GSWHelpData
        {
            get
            {
                return this.gswHelpData;
            }
        }

        private void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        private void CreateResXResourceManager()
        {
            List<ResXFileInfo> resXFileInfos = new List<ResXFileInfo>();
            resXFileInfos.Add(new ResXFileInfo(
                "GSW_GettingStarted",
                true));

            this.resXResourceManager = UIUtilities.CreateResXResourceManager(resXFileInfos, true);
        }

        private void PopulateGSWModelList()
        {
            if (this.gswHelpData == null)
            {
                this.gswHelpData = new List<GSWHelpModel>();
            }
            // Clearing keeps the same list instance; a plain List raises no change events, so
            // bindings see new contents only through the notification below.
            this.gswHelpData.Clear();

            // Entry order follows the order in which Keys returns the keys.
            foreach (string key in this.resXResourceManager.Keys(true))
            {
                // only add the header and details.  Headline is displayed separately
                if (key.IndexOf("_") > 0)
                {
                    string head = key.Substring(key.IndexOf("_") + 1);
                    this.gswHelpData.Add(new GSWHelpModel(head, resXResourceManager[key]));
                }
            }

            // During construction no handler is attached yet.
            this.NotifyPropertyChanged("GSWHelpData");
        }

        private List<GSWHelpModel> gswHelpData;
        private ResXResourceManager.ResXResourceManager resXResourceManager;
    }
}

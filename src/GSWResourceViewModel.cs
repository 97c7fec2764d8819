/*
 * Builds the resource list from the "GSW_Resources" resources by reading keys in consecutive
 * groups of four: header, details, image file name and link target. Each image name is joined to
 * the glyphs directory as an absolute URI, and each link to the examples directory as a plain
 * string.
 */
using System.ComponentModel;
using System.Collections.Generic;
using System;
using NationalInstruments.VeriStand.ResXResourceManager;
using NationalInstruments.VeriStand.CommonUI;

namespace NationalInstruments.VeriStand.StimulusEditor
{
    public class GSWResourceViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Group layout: the key at i holds the header and i+1, i+2, i+3 hold details, image and
        /// link. With 8 keys, i is 0 then 4, giving two entries.
        /// </summary>
        private const int ResourceDataColumns = 4;
        private const int DetailsOffset = 1;
        private const int ImageOffset = 2;
        private const int LinkOffset = 3;

        public GSWResourceViewModel()
        {
            CreateResXResourceManager();
            PopulateGSWResourceModelList();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public List<GSWResourceModel> GSWResourceData
        {
            get
            {
                return this.gswResourceData;
            }
        }

        private void CreateResXResourceManager()
        {
            List<ResXFileInfo> resXFileInfos = new List<ResXFileInfo>();
            resXFileInfos.Add(new ResXFileInfo(
                "GSW_Resources",
                true));

            this.resXResourceManager = UIUtilities.CreateResXResourceManager(resXFileInfos, true);
        }

        private void PopulateGSWResourceModelList()
        {
            if (this.gswResourceData == null)
            {
                this.gswResourceData = new List<GSWResourceModel>();
            }
            this.gswResourceData.Clear();

            // Grouping depends on the order Keys returns, so the resource order defines which
            // value lands in which field.
            List<string> keys = this.resXResourceManager.Keys(true);

            // The key count must be a multiple of four; with 6 keys, the pass at i=4 reads keys[6]
            // and throws ArgumentOutOfRangeException.
            for (int i = 0; i < keys.Count; i = i + ResourceDataColumns)
            {
                this.gswResourceData.Add(new GSWResourceModel(
                    this.resXResourceManager[keys[i]],
                    this.resXResourceManager[keys[i + DetailsOffset]],
                    new Uri(UIUtilities.StimulusProfileEditorUI_GlyphsDirectory + @"\" + this.resXResourceManager[keys[i + ImageOffset]], UriKind.Absolute),
                    UIUtilities.StimulusProfileEditorExamples_Directory + @"\" + this.resXResourceManager[keys[i + LinkOffset]]
                ));
            }

            this.NotifyPropertyChanged("GSWResourceData");
        }

        private void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        private List<GSWResourceModel> gswResourceData;
        private ResXResourceManager.ResXResourceManager resXResourceManager;
    }
}

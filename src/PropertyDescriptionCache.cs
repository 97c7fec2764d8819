/*
 * Reads property display metadata from a resource set through one shared instance created in the
 * static constructor. GetPropertyDescription turns an identifier into a PropertyDescription by
 * reading six keyed entries. Each call builds a new object, and nothing is kept between calls.
 */
using System.Collections.Generic;
using System.Resources;
using NationalInstruments.VeriStand.ResXResourceManager;
using NationalInstruments.VeriStand.CommonUI;

namespace NationalInstruments.VeriStand.StimulusEditor
{
    class PropertyDescriptionCache
    {
        internal const string KPropertyGuidsResourceBaseName = "OPV_StimulusProfileEditor.en";

        internal const string KGuidEntrypartName = "Name";
        internal const string KGuidEntrypartGroupname = "Group";
        internal const string KGuidEntrypartTooltip = "Tooltip";
        internal const string KGuidEntrypartPriority = "Priority";
        internal const string KGuidEntrypartDescription = "Description";
        internal const string KGuidEntrypartUid = "Uid";

        private NationalInstruments.VeriStand.ResXResourceManager.ResXResourceManager resXResourceManager;

        static PropertyDescriptionCache()
        {
            Singleton = new PropertyDescriptionCache();
        }

        /// <summary>
        /// Private, so it runs once, from the static constructor, and builds the resource manager
        /// for the OPV_StimulusProfileEditor resource set.
        /// </summary>
        private PropertyDescriptionCache()
        {
            var info = new List<ResXFileInfo>();
            info.Add(new ResXFileInfo("OPV_StimulusProfileEditor", true));
            this.resXResourceManager = UIUtilities.CreateResXResourceManager(info, false);
        }

        public static PropertyDescriptionCache Singleton
        {
            get;
            private set;
        }

        /// <summary>
        /// Each key is the identifier, an underscore and an entry part. For identifier "X" the
        /// lookups are "X_Name", "X_Group", "X_Tooltip", "X_Priority", "X_Description" and "X_Uid".
        /// If any lookup throws, or int.Parse throws on a null or non-integer priority text, the
        /// result is null rather than a partial description.
        /// </summary>
        public PropertyDescription GetPropertyDescription(string guid)
        {
            PropertyDescription returnVal;

            try
            {
                returnVal = new PropertyDescription(
                    resXResourceManager[guid + "_" + KGuidEntrypartName],
                    resXResourceManager[guid + "_" + KGuidEntrypartGroupname],
                    resXResourceManager[guid + "_" + KGuidEntrypartTooltip],
                    int.Parse(resXResourceManager[guid + "_" + KGuidEntrypartPriority]),
                    resXResourceManager[guid + "_" + KGuidEntrypartDescription],
                    resXResourceManager[guid + "_" + KGuidEntrypartUid]);
            }
            catch
            {
                returnVal = null;
            }

            return returnVal;
        }
    }
}

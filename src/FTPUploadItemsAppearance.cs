/*
 * Keeps the FTP upload editor's dependent fields in step with two boolean switches. SourceIsFolder
 * enables or disables the Filter item, and EnableProxy does the same for the proxy user name,
 * password, port and URL items.
 */
using NationalInstruments.VeriStand.StimulusProfileDefinitionApi;
using System.Collections.Generic;

namespace NationalInstruments.VeriStand.StimulusEditor
{
    class FTPUploadItemsAppearance : ItemsAppearanceBase
    {
        /// <summary>
        /// A name missing from items is skipped, because the lookup returns null and
        /// UpdateIsEnabled ignores null. The value of either handled property must be a boxed bool.
        /// </summary>
        public static void PropertyItemValueChanged(IEnumerable<ObjectPropertyItem> items, ObjectPropertyItem itemChanged)
        {
            switch (itemChanged.PropertyName)
            {
                case "SourceIsFolder":
                    {
                        UpdateIsEnabled(GetOPVItemByTrueName(items, "Filter"),
                                        (bool)itemChanged.Value);
                        break;
                    }
                case "EnableProxy":
                    {
                        UpdateIsEnabled(GetOPVItemByTrueName(items, "ProxyUserName"),
                                        (bool)itemChanged.Value);
                        UpdateIsEnabled(GetOPVItemByTrueName(items, "ProxyPassword"),
                                        (bool)itemChanged.Value);
                        UpdateIsEnabled(GetOPVItemByTrueName(items, "ProxyPort"),
                                        (bool)itemChanged.Value);
                        UpdateIsEnabled(GetOPVItemByTrueName(items, "ProxyURL"),
                                        (bool)itemChanged.Value);

                        break;
                    }
            }
        }
    }
}

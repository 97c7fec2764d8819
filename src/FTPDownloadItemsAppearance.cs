/*
 * Keeps the FTP download editor's dependent fields in step with two boolean switches. When
 * ServerURLIsFolder changes, the Filter item is enabled or disabled to match. When EnableProxy
 * changes, the proxy user name, password, port and URL items follow it. Items are found by
 * property name in the list passed in.
 */
using NationalInstruments.VeriStand.StimulusProfileDefinitionApi;
using System.Collections.Generic;

namespace NationalInstruments.VeriStand.StimulusEditor
{
    class FTPDownloadItemsAppearance : ItemsAppearanceBase
    {
        /// <summary>
        /// For either handled name, itemChanged.Value must hold a boxed bool or the cast throws.
        /// Changes to any other property fall through untouched.
        /// </summary>
        public static void PropertyItemValueChanged(IEnumerable<ObjectPropertyItem> items, ObjectPropertyItem itemChanged)
        {
            switch (itemChanged.PropertyName)
            {
                case "ServerURLIsFolder":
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

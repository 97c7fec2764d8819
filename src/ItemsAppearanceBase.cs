/*
 * Supplies static helpers for the appearance classes: find a property item by name, then show,
 * collapse, enable or disable it. Every setter ignores a null item, so a failed lookup is
 * harmless.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace NationalInstruments.VeriStand.StimulusEditor
{
    class ItemsAppearanceBase
    {
        /// <summary>
        /// Returns the first item whose PropertyName equals name exactly (case-sensitive), or null
        /// when none matches.
        /// </summary>
        protected static ObjectPropertyItem GetOPVItemByTrueName(IEnumerable<ObjectPropertyItem> items, string name)
        {
            foreach (var item in items)
            {
                if (item.PropertyName == name)
                    return item;
            }

            return null;
        }

        protected static void UpdateVisibility(ObjectPropertyItem item, Visibility visible)
        {
            if (item != null)
            {
                item.Visible = visible;
            }
        }

        /// <summary>
        /// Maps false to Collapsed, so a hidden item gives up its layout space.
        /// </summary>
        protected static void UpdateVisibility(ObjectPropertyItem item, bool visible)
        {
            var vis = Visibility.Visible;
            if(!visible)
                vis = Visibility.Collapsed;

            UpdateVisibility(item, vis);
        }

        protected static void UpdateIsEnabled(ObjectPropertyItem item, bool isEnabled)
        {
            if (item != null)
            {
                item.IsEnabled = isEnabled;
            }
        }
    }
}

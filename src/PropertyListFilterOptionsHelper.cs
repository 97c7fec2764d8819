/*
 * Adds an extension that is true only when filter has every bit of flags set; empty flags always
 * give true.
 */
namespace NationalInstruments.VeriStand.StimulusEditor
{
    static class PropertyListFilterOptionsHelper
    {
        public static bool HasFlags(this PropertyListFilterOptions filter, PropertyListFilterOptions flags)
        {
            return (filter & flags) == flags;
        }
    }
}

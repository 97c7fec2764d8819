/*
 * Pairs a GlobalCommands button identifier with a boolean value in a plain mutable value type.
 */
namespace NationalInstruments.VeriStand.StimulusEditor
{
    public struct RibbonDataPalette
    {
        public GlobalCommands buttonID;
        public bool value;

        public RibbonDataPalette(GlobalCommands id, bool value)
        {
            buttonID = id;
            this.value = value;
        }
    }
}

/*
 * Pairs a GlobalCommands command with an array of workspace strings; the array reference is
 * stored, not copied.
 */
namespace NationalInstruments.VeriStand.StimulusEditor
{
    public struct RibbonDataWorkspace
    {
        public GlobalCommands command;
        public string[] workspace;

        public RibbonDataWorkspace(GlobalCommands command, string[] workspace)
        {
            this.command = command;
            this.workspace = workspace;
        }
    }
}

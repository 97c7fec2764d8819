// Stand-in for the host platform's tools namespace, which src imports; nothing from it is called.
namespace NationalInstruments.VeriStand.Tools
{
    internal static class ToolsNamespace
    {
    }
}

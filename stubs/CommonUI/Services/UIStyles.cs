// Stand-in for the host platform's style manager: the plain theme keeps WPF's own look.
namespace NationalInstruments.VeriStand.UIStyleManager
{
    public class UIStyles
    {
        public void ApplyTheme()
        {
        }
    }
}

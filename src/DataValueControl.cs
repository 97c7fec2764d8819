/*
 * Code-behind for a user control whose constructor only loads its XAML content; it keeps no state
 * or logic of its own.
 */
#pragma warning disable 1591
namespace NationalInstruments.VeriStand.StimulusEditor {
    using System.Windows;
    using System.Windows.Controls;
    
    
    /// <summary>
    /// DataValueControl.xaml 的交互逻辑
    /// </summary>
    public partial class DataValueControl : System.Windows.Controls.UserControl {
        
        public DataValueControl() {
            this.InitializeComponent();
        }
    }
}
#pragma warning restore 1591

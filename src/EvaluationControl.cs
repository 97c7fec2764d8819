#pragma warning disable 1591
namespace NationalInstruments.VeriStand.StimulusEditor {
    using System.Windows;
    using System.Windows.Controls;
    
    
    /// <summary>
    /// EvaluationControl.xaml 的交互逻辑
    /// </summary>
    public partial class EvaluationControl : System.Windows.Controls.UserControl {
        
        /// <summary>
        /// Lists the settings of the evaluation held by the property item it is given, each with
        /// the property grid's own editor for its kind.
        /// </summary>
        public EvaluationControl() {
            this.InitializeComponent();
            this.DataContextChanged += (sender, e) => {
                ObjectPropertyItem item = e.NewValue as ObjectPropertyItem;
                this.UI_Settings.ItemsSource = item == null || item.Value == null ? null : new ObjectPropertyList(item.Value);
            };
        }
    }
}
#pragma warning restore 1591

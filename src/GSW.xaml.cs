using System.Windows;
using System.Windows.Controls;

namespace NationalInstruments.VeriStand.StimulusEditor
{
    /// <summary>
    /// Interaction logic for GSW.xaml
    /// </summary>
    public partial class GSW : UserControl
    {
        /// <summary>
        /// Each tab gets its own view model, and both read their resource files during
        /// construction.
        /// </summary>
        public GSW()
        {
            InitializeComponent();
            this.UI_GSWHelpData.DataContext = new GSWHelpViewModel();
            this.UI_GSWResource.DataContext = new GSWResourceViewModel();
        }
    }
}

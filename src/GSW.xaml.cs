using NationalInstruments.VeriStand.CommonUI;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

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

        /// <summary>
        /// A file picked in the recent-files list opens through the editor's Open binding.
        /// </summary>
        private void MostRecentFileSelected(object sender, FileSelectionChangedEventArgs e)
        {
            ApplicationCommands.Open.Execute(e.FilePath, this);
        }
    }
}

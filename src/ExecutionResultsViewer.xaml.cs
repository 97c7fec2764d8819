/*
 * Lists execution results bound through the Results property in a list box that never keeps a
 * selection.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace NationalInstruments.VeriStand.StimulusEditor
{
    /// <summary>
    /// Interaction logic for ExecutionResultsViewer.xaml
    /// </summary>
    public partial class ExecutionResultsViewer : UserControl
    {
        public static readonly DependencyProperty ResultsProperty =
            DependencyProperty.Register("Results", typeof(IEnumerable<ExecutionResultViewModel>),
            typeof(ExecutionResultsViewer), new UIPropertyMetadata(null));

        public ExecutionResultsViewer()
        {
            InitializeComponent();
            // The list box binds to Results on this control, so the control's own DataContext
            // stays free for its host.
            UI_ListBox.DataContext = this;
        }

        public IEnumerable<ExecutionResultViewModel> Results
        {
            get { return (IEnumerable<ExecutionResultViewModel>)GetValue(ResultsProperty); }
            set { SetValue(ResultsProperty, value); }
        }

        /// <summary>
        /// Any selection is undone at once. Resetting to -1 fires this handler again, but with
        /// index -1 it stops there.
        /// </summary>
        private void UI_ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            e.Handled = true;
            if (UI_ListBox.SelectedIndex != -1)
            {
                UI_ListBox.SelectedIndex = -1;
            }
        }
    }
}

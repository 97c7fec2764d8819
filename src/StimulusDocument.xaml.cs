using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using NationalInstruments.VeriStand.CommonUI;
using System.ComponentModel;

namespace NationalInstruments.VeriStand.StimulusEditor
{
    /// <summary>
    /// Interaction logic for StimulusDocument.xaml
    /// </summary>
    public partial class StimulusDocument : INotifyPropertyChanged
    {
        /// <summary>
        /// Remembers which of the three trees had focus last, so that tree gets focus back when the
        /// document becomes visible.
        /// </summary>
        private TreeView lastFocusedTree;

        public StimulusDocument()
        {
            InitializeComponent();

            RegisterTreeView(UI_CodeTree);
            RegisterTreeView(UI_VariablesTree);
            RegisterTreeView(UI_ReferencesTree);
        }
        
        #region Event Handlers
        /// <summary>
        /// Updates the focus tracking for the treeviews
        /// </summary>
        /// <param name="sender">The treeview that was focused</param>
        /// <param name="e">Unused</param>
        protected override void TreeViewFocusChanged(object sender, RoutedEventArgs e)
        {
            base.TreeViewFocusChanged(sender, e);
            lastFocusedTree = sender as TreeView;
        }

        /// <summary>
        /// Document must be a StimulusDocumentViewModel; otherwise the cast gives null and the call
        /// throws. Marking the event handled stops it reaching outer command bindings.
        /// </summary>
        private void AddReferenceCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            (Document as StimulusDocumentViewModel).AddReferenceCommandCanExecute(sender, e);
            e.Handled = true;
        }

        private void AddReferenceCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            (Document as StimulusDocumentViewModel).AddReferenceCommandExecuted(sender, e);
            e.Handled = true;
        }
        /// <summary>
        /// Raised by each of the three trees. Only becoming visible moves focus, and the code tree
        /// gets it the first time.
        /// </summary>
        private void UI_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Set focus to tree when document is made visible
            if ((bool)e.NewValue)
            {
                if (lastFocusedTree == null)
                {
                    UI_CodeTree.Focus(); // set initial focus to code tree
                }
                else
                {
                    lastFocusedTree.Focus();
                }
            }
        }
        #endregion
    }
}

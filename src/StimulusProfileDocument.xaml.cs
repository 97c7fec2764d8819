using System.Windows;
using NationalInstruments.VeriStand.CommonUI;

namespace NationalInstruments.VeriStand.StimulusEditor
{
    /// <summary>
    /// Interaction logic for StimulusProfileDocument.xaml
    /// </summary>
    public partial class StimulusProfileDocument
    {
        /// <summary>
        /// Initializes a new instance of the StimulusProfileDocument class.
        /// </summary>
        public StimulusProfileDocument()
        {
            // InitializeComponent is a generated function which sets up the XAML defined aspects.
            this.InitializeComponent();
            // Hands the tree to the base document control, which applies its shared tree-view
            // handling to this view.
            this.RegisterTreeView(this.UI_CodeTree);
        }

        /// <summary>
        /// TreeView got focus event.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">Event args.</param>
        protected override void TreeViewFocusChanged(object sender, RoutedEventArgs e)
        {
            // Forwards unchanged to the base handler. The override lets the XAML GotFocus
            // attribute bind to a handler on this class.
            base.TreeViewFocusChanged(sender, e);
        }

        private void UI_CodeTree_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // NewValue is the boxed IsVisible value. Focus is only taken when the tree becomes
            // visible, never when it is hidden.
            if ((bool)e.NewValue)
            {
                this.UI_CodeTree.Focus();
            }
        }
    }
}

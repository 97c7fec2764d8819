/*
 * Main application window; the constructor applies the shared UI theme before InitializeComponent,
 * so the theme is in place when the XAML-defined content is built.
 */
using System.Windows;
using NationalInstruments.VeriStand.CommonUI;
using NationalInstruments.VeriStand.UIStyleManager;

namespace NationalInstruments.VeriStand.StimulusEditor
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            UIStyles uiStyles = new UIStyles();
            uiStyles.ApplyTheme();
            InitializeComponent();
        }
    }
}

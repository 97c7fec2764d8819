/*
 * Shows the StartUpOption dialog first. An empty selection ends the program; any other selection
 * is loaded as a relative XAML resource, cast to Window and shown as the main window.
 */
using System;
using System.Windows;

namespace NationalInstruments.VeriStand.StimulusEditor
{
    /// <summary>
    /// The program's start: StartUpOption picks the window, which then becomes the main window.
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // Without this, closing the dialog, which is then the only window, would shut the
            // program down.
            ShutdownMode = ShutdownMode.OnExplicitShutdown;
            StartUpOption startUpOption = new StartUpOption();
            startUpOption.ShowDialog();
            if (startUpOption.selection.Length == 0)
            {
                Shutdown();
                return;
            }
            ShutdownMode = ShutdownMode.OnMainWindowClose;
            MainWindow = (Window)LoadComponent(new Uri(startUpOption.selection, UriKind.Relative));
            MainWindow.Show();
        }
    }
}

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using NationalInstruments;
using NationalInstruments.VeriStand.CommonUI;
using NationalInstruments.VeriStand.Internal;
using NationalInstruments.VeriStand.ResXResourceManager;


namespace NationalInstruments.VeriStand.StimulusEditor
{
    /// <summary>
    /// A box with information about Stimulus Profile Editor.
    /// </summary>
    public partial class About : IDisposable
    {
        /// <summary>
        /// Created lazily by the ResXResourceManager getter on first use; the setter may replace
        /// it.
        /// </summary>
        private ResXResourceManager.ResXResourceManager resXResourceManager;
        /// <summary>
        /// Resource manager that wraps the ResX files.
        /// </summary>
        public ResXResourceManager.ResXResourceManager ResXResourceManager
        {
            get
            {
                if (resXResourceManager == null)
                {
                    List<ResXFileInfo> fileList = new List<ResXFileInfo>();
                    fileList.Add(new ResXFileInfo(@"Static_SplashAbout", false));
                    // Goes through the property setter, so the field is filled and later reads
                    // reuse the same manager.
                    ResXResourceManager = UIUtilities.CreateResXResourceManager(fileList, true);
                }
                return resXResourceManager;
            }

            set
            {
                resXResourceManager = value;
            }
        }





        /// <summary>
        /// Constructor
        /// </summary>
        public About()
        {
            InitializeComponent();

            // Reading this property here creates the resource manager during construction, before
            // the window is shown.
            UI_ClickClose.Text = ResXResourceManager[ResXKeys.ClickToCose];

            // Set Version information
            UI_Version.Text = @"VeriStand " + ProductVersion.VersionString;
        }

        /// <summary>
        /// Called when window is clicked. Closes the window.
        /// </summary>
        /// <param name="sender">the object firing this event</param>
        /// <param name="e">the data of the event being fired</param>
        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Close runs before the manager is disposed, and nothing reads resources after this
            // point. Because the getter recreates the manager whenever the field is null, later
            // reads could build a new one.
            Close();

            // Dispose resx manager
            ResXResourceManager.Dispose();
        }


        /// <summary>
        /// Implements IDisposable; releases the resource manager, however the window was closed.
        /// </summary>
        public void Dispose()
        {
            if (resXResourceManager != null)
            {
                resXResourceManager.Dispose();
            }
        }
    }
}

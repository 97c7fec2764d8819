using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Resources;

namespace NationalInstruments.VeriStand.StimulusEditor.Properties
{
    /// <summary>
    /// A strongly-typed resource class for looking up localized strings.
    /// </summary>
    [GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [DebuggerNonUserCode]
    public class Resources
    {
        private static ResourceManager resourceMan;

        private static CultureInfo resourceCulture;

        internal Resources()
        {
        }

        /// <summary>
        /// Gets the cached ResourceManager instance used by this class.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new ResourceManager("NationalInstruments.VeriStand.StimulusEditor.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        /// <summary>
        /// Gets or sets the culture used for resource lookups.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        public static string AddReferenceToolTip
        {
            get { return ResourceManager.GetString("AddReferenceToolTip", resourceCulture); }
        }

        public static string AvailableLayoutsToolTip
        {
            get { return ResourceManager.GetString("AvailableLayoutsToolTip", resourceCulture); }
        }

        public static string CloseActiveDoucmentToolTip
        {
            get { return ResourceManager.GetString("CloseActiveDoucmentToolTip", resourceCulture); }
        }

        public static string CloseAllDocumentsToolTip
        {
            get { return ResourceManager.GetString("CloseAllDocumentsToolTip", resourceCulture); }
        }

        public static string CompileToolTip
        {
            get { return ResourceManager.GetString("CompileToolTip", resourceCulture); }
        }

        public static string DeleteToolTip
        {
            get { return ResourceManager.GetString("DeleteToolTip", resourceCulture); }
        }

        public static string ExitToolTip
        {
            get { return ResourceManager.GetString("ExitToolTip", resourceCulture); }
        }

        public static string HelpToolTip
        {
            get { return ResourceManager.GetString("HelpToolTip", resourceCulture); }
        }

        public static string NewSequenceToolTip
        {
            get { return ResourceManager.GetString("NewSequenceToolTip", resourceCulture); }
        }

        public static string NewStimulusProfileToolTip
        {
            get { return ResourceManager.GetString("NewStimulusProfileToolTip", resourceCulture); }
        }

        public static string OpenToolTip
        {
            get { return ResourceManager.GetString("OpenToolTip", resourceCulture); }
        }

        public static string PauseToolTip
        {
            get { return ResourceManager.GetString("PauseToolTip", resourceCulture); }
        }

        public static string RunToolTip
        {
            get { return ResourceManager.GetString("RunToolTip", resourceCulture); }
        }

        public static string SaveAllToolTip
        {
            get { return ResourceManager.GetString("SaveAllToolTip", resourceCulture); }
        }

        public static string SaveLayoutToolTip
        {
            get { return ResourceManager.GetString("SaveLayoutToolTip", resourceCulture); }
        }

        public static string SaveToolTip
        {
            get { return ResourceManager.GetString("SaveToolTip", resourceCulture); }
        }

        public static string ShowCodePaneLineToolTip
        {
            get { return ResourceManager.GetString("ShowCodePaneLineToolTip", resourceCulture); }
        }

        public static string ShowContextHelpToolTip
        {
            get { return ResourceManager.GetString("ShowContextHelpToolTip", resourceCulture); }
        }

        public static string ShowPrimitiveToolTip
        {
            get { return ResourceManager.GetString("ShowPrimitiveToolTip", resourceCulture); }
        }

        public static string ShowPropertyBrowserToolTip
        {
            get { return ResourceManager.GetString("ShowPropertyBrowserToolTip", resourceCulture); }
        }

        public static string ShowReferencePaneLineToolTip
        {
            get { return ResourceManager.GetString("ShowReferencePaneLineToolTip", resourceCulture); }
        }

        public static string ShowSequencesToolTip
        {
            get { return ResourceManager.GetString("ShowSequencesToolTip", resourceCulture); }
        }

        public static string ShowStartPageToolTip
        {
            get { return ResourceManager.GetString("ShowStartPageToolTip", resourceCulture); }
        }

        public static string ShowTestResultsToolTip
        {
            get { return ResourceManager.GetString("ShowTestResultsToolTip", resourceCulture); }
        }

        public static string ShowUUTDialogToolTip
        {
            get { return ResourceManager.GetString("ShowUUTDialogToolTip", resourceCulture); }
        }

        public static string ShowVariablePaneLineToolTip
        {
            get { return ResourceManager.GetString("ShowVariablePaneLineToolTip", resourceCulture); }
        }

        public static string ShowWarningsAndErrorsToolTip
        {
            get { return ResourceManager.GetString("ShowWarningsAndErrorsToolTip", resourceCulture); }
        }

        public static string StopToolTip
        {
            get { return ResourceManager.GetString("StopToolTip", resourceCulture); }
        }
    }
}

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using NationalInstruments.VeriStand.CommonUI;
using NationalInstruments.VeriStand.Internal;
using NationalInstruments.VeriStand.RealTimeSequenceDefinitionApi;
using NationalInstruments.VeriStand.StimulusEditor.Utilities;
using NationalInstruments.VeriStand.StimulusProfileDefinitionApi;

namespace NationalInstruments.VeriStand.StimulusEditor
{
    /// <summary>
    /// Represents the ViewModel for Stimulus profiles.
    /// </summary>
    internal class StimulusProfileDocumentViewModel : DocumentViewModel
    {
        /// <summary>
        /// Same object the base constructor receives. The view model keeps this typed reference for
        /// profile-only calls such as save, run, pause and state.
        /// </summary>
        private StimulusProfile ownedStimulusProfile;

        /// <summary>
        /// Represents the view model as a list of nodes.
        /// </summary>
        private IList<BaseNodeViewModel> documentAsList;

        /// <summary>
        /// The view keeps only the read-only wrapper. Only this class adds or clears rows, through
        /// this mutable list.
        /// </summary>
        private ObservableCollection<ExecutionResultViewModel> exectionResultsFull;
        private ReadOnlyObservableCollection<ExecutionResultViewModel> exectionResultsReadOnly;
        private bool showResults;

        /// <summary>
        /// Set by Run Single Step: the next finished step pauses the run.
        /// </summary>
        internal bool PauseAfterNextStep { get; set; }

        /// <summary>
        /// Initializes a new instance of the StimulusProfileDocumentViewModel class.
        /// </summary>
        public StimulusProfileDocumentViewModel()
            : this(new StimulusProfile())
        {
            // Only a new, never-saved profile is flagged unsaved and given a generated name. A
            // profile opened from a file takes its path instead.
            this.SetUnsavedChanges();
            this.GenerateUnsavedName();
        }

        /// <summary>
        /// Initializes a new instance of the StimulusProfileDocumentViewModel class.
        /// </summary>
        /// <param name="fileNamePath">The filename path of the Stimulus Profile to open</param>
        public StimulusProfileDocumentViewModel(string fileNamePath)
            : this(new StimulusProfile(fileNamePath))
        {
            this.DocumentFilePath = fileNamePath;
        }

        /// <summary>
        /// Initializes a new instance of the StimulusProfileDocumentViewModel class.
        /// </summary>
        /// <param name="node">The node.</param>
        private StimulusProfileDocumentViewModel(StimulusProfile node)
            : base(node)
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }

            this.ownedStimulusProfile = node;
            this.ownedStimulusProfile.PropertyChanged += new PropertyChangedEventHandler(this.ownedStimulusProfile_PropertyChanged);

            // Create only the blank execution result
            this.exectionResultsFull = new ObservableCollection<ExecutionResultViewModel>();
            // Placeholder row with StepResult.NotExecuted and progress 0, so the results list is
            // never empty before the first run. Run clears it.
            ActionStep dummyStep = new InformationActionStep("Not Executed");
            dummyStep.Description = "The test project has not been executed.";
            this.exectionResultsFull.Add(new ExecutionResultViewModel(dummyStep, null, StepResult.NotExecuted, 0));

            // The document itself is the initial selection.
            this.SingleSelectedNode = this;

            // Hook up event handlers for when this node's underlying engine events fire.
            node.ProgressChanged += this.ExecutionProgressChanged;
            node.ExecuteCompleted += this.ExecuteCompleted;

            // Child instruction numbering starts at 1.
            this.UpdateInstructionLineNumberOfAllBaseNodeViewModels();
            this.IsExpanded = true;
        }

        private void ownedStimulusProfile_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only State changes drive the run and pause flags. Stopped and any state not listed
            // leave both flags as they were.
            if (e.PropertyName == nameof(this.ownedStimulusProfile.State))
            {
                switch (this.ownedStimulusProfile.State)
                {
                    case StepExecutionState.NotStarted:
                        this.RunStatus = false;
                        this.PauseStatus = false;
                        break;
                    case StepExecutionState.Running:
                    case StepExecutionState.Stopping:
                        this.RunStatus = true;
                        this.PauseStatus = false;
                        break;
                    case StepExecutionState.Paused:
                        this.RunStatus = false;
                        this.PauseStatus = true;
                        break;
                }

                // Invoke runs the requery on the UI thread whichever thread raised the change, and
                // blocks that thread until it completes. Commands then re-evaluate CanExecute
                // against the new flags.
                Application.Current.Dispatcher.Invoke(() => System.Windows.Input.CommandManager.InvalidateRequerySuggested());
            }
        }

        /// <summary>
        /// This is the view model as a list of nodes.
        /// </summary>
        public IList<BaseNodeViewModel> DocumentAsList
        {
            get
            {
                // Built lazily as a one-item list holding only this document, so a tree control
                // can bind to it as its root collection.
                if (this.documentAsList == null)
                {
                    this.documentAsList = new List<BaseNodeViewModel>();
                    this.documentAsList.Add(this);
                }

                return this.documentAsList;
            }
        }

        /// <summary>
        /// Gets the type of the document.
        /// </summary>
        public override string DocumentTypeName
        {
            get
            {
                return BaseNodeViewModel.GetString(ResXKeys.SPEStimulusProfileDocumentName);
            }
        }

        /// <summary>
        /// Gets the StimulusProfileDocumentTypeName
        /// </summary>
        public static string StimulusProfileDocumentTypeName
        {
            get
            {
                return BaseNodeViewModel.GetString(ResXKeys.SPEStimulusProfileDocumentName);
            }
        }

        /// <summary>
        /// Gets the file extension for the document type.
        /// </summary>
        protected override string DocumentFileExtension
        {
            get
            {
                // Extension is given without a leading dot.
                return "nivsstimprof";
            }
        }

        /// <summary>
        /// Gets the test execution status for this model.
        /// </summary>
        [PropertyUsage("OwnedNode.State")]
        public StepExecutionState ExecutionStatus
        {
            get
            {
                return this.ownedStimulusProfile.State;
            }
        }

        /// <summary>
        /// Test execution results.
        /// </summary>
        public ReadOnlyObservableCollection<ExecutionResultViewModel> ExecutionResults
        {
            get
            {
                // The wrapper is a live view over exectionResultsFull. Later Clear and Add calls
                // show up through it without rebuilding it.
                if (this.exectionResultsReadOnly == null)
                {
                    this.exectionResultsReadOnly = new ReadOnlyObservableCollection<ExecutionResultViewModel>(this.exectionResultsFull);
                }

                return this.exectionResultsReadOnly;
            }
        }

        /// <summary>
        /// Flag that identifies whether results should be shown. 
        /// </summary>
        public bool ShowResults
        {
            get
            {
                return this.showResults;
            }
            set
            {
                // Notifies only on an actual change, so setting the same value twice raises no
                // event.
                if (this.showResults != value)
                {
                    this.showResults = value;
                    this.NotifyPropertyChanged(nameof(this.ShowResults));
                }
            }
        }

        /// <summary>
        /// Creates a view model from a Stimulus Profile.
        /// </summary>
        /// <param name="node">The node that will own this model.</param>
        /// <returns>The new model.</returns>
        public static StimulusProfileDocumentViewModel CreateViewModel(StimulusProfile node)
        {
            return new StimulusProfileDocumentViewModel(node);
        }

        /// <summary>
        /// Saves the Stimulus Profile
        /// </summary>
        /// <param name="fileNamePath">Path to the file to be created</param>
        public override void SaveDocument(string fileNamePath)
        {
            this.ownedStimulusProfile.SaveStimulusProfile(fileNamePath);
            // Cleared only after the save returns. If SaveStimulusProfile throws, the document
            // stays marked unsaved and the recent-files list is not touched.
            this.UnsavedChanges = false;
            SPEOptions.Instance.AddItemToMostRecentFileList(fileNamePath); // Add Stimulus Profile file path to File -> Recent Files
        }

        /// <summary>
        /// Executes the Stimulus Profile using the RTSE
        /// </summary>
        public void Run()
        {
            // Removes the placeholder row and any earlier results before anything is started or
            // resumed.
            this.exectionResultsFull.Clear();
            // NotStarted or Stopped starts a fresh execution. Any other state, such as Paused,
            // resumes through Continue.
            if (
                this.ownedStimulusProfile.State == StepExecutionState.NotStarted ||
                this.ownedStimulusProfile.State == StepExecutionState.Stopped)
            {
                // Show dialog box for UUT name if it is set in config options
                if (SPEOptions.Instance.ShowUUTDialog)
                {
                    TextInputDialog nameEntryDialog = new TextInputDialog(
                        "UUT Name",
                        string.Empty,
                        false,
                        false,
                        false);
                    // Rejects empty and whitespace-only names.
                    nameEntryDialog.InputValidation = (text) => !string.IsNullOrEmpty(text.Trim());
                    nameEntryDialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    // First throws InvalidOperationException when no window is active.
                    nameEntryDialog.Owner = Application.Current.Windows.OfType<Window>().First(p => p.IsActive);
                    bool? result = nameEntryDialog.ShowDialog();
                    // ShowDialog returns bool?, so only an explicit true starts execution. Cancel
                    // or close starts nothing and returns with both flags cleared.
                    if (result == true)
                    {
                        // The entered name is stored as the option and also passed to this run.
                        SPEOptions.Instance.UUTName = nameEntryDialog.Text;
                        this.ownedStimulusProfile.ExecuteAsync(SPEOptions.Instance.GatewayIP, nameEntryDialog.Text);
                        this.ShowResults = true;
                        this.RunStatus = true;
                        this.PauseStatus = false;
                    }
                    else
                    {
                        this.RunStatus = false;
                        this.PauseStatus = false;
                        return;
                    }
                }
                else
                {
                    // Without the dialog every run uses the fixed name "UUT 1". Results are not
                    // forced visible here.
                    this.ownedStimulusProfile.ExecuteAsync(SPEOptions.Instance.GatewayIP, "UUT 1");
                    this.RunStatus = true;
                    this.PauseStatus = false;
                }
            }
            else
            {
                this.ownedStimulusProfile.Continue();
                this.ShowResults = true;
            }
        }

        public void Pause()
        {
            // Flags are set at once, before any State event. The State handler sets them again
            // when the profile reports the change.
            this.ownedStimulusProfile.Pause();
            this.RunStatus = false;
            this.PauseStatus = true;
        }

        public void Stop()
        {
            this.ownedStimulusProfile.Stop();
            this.RunStatus = false;
            this.PauseStatus = false;
        }

        public void Abort()
        {
            this.ownedStimulusProfile.Abort();
            this.RunStatus = false;
            this.PauseStatus = false;
        }

        /// <summary>
        /// Disposes the current model.
        /// </summary>
        public override void Dispose()
        {
            // Detaches the engine handlers added in the constructor so the profile no longer
            // calls into a disposed model.
            this.ownedStimulusProfile.ExecuteCompleted -= this.ExecuteCompleted;
            this.ownedStimulusProfile.ProgressChanged -= this.ExecutionProgressChanged;
            this.ownedStimulusProfile.PropertyChanged -= this.ownedStimulusProfile_PropertyChanged;
            this.documentAsList?.Clear();
            this.documentAsList = null;

            base.Dispose();
        }

        /// <summary>
        /// Updates the line numbers of all the BaseNodeViewModel instances in the Document forcing the line numbers to be recalculated.
        /// </summary>
        internal override void UpdateInstructionLineNumberOfAllBaseNodeViewModels()
        {
            this.UpdateCodeLineNumbersChildren(1);
        }

        private void ExecutionProgressChanged(object sender, ExecuteProgressChangedEventArgs e)
        {
            // One row is appended per progress report, so the list grows by one row per reported
            // step.
            this.exectionResultsFull.Add(new ExecutionResultViewModel(e.LastStep, e.LastStepResultQualifier, e.LastStepResult, e.ProgressPercentage));
            if (this.PauseAfterNextStep && this.ExecutionStatus == StepExecutionState.Running)
            {
                this.PauseAfterNextStep = false;
                this.Pause();
            }
        }

        private void ExecuteCompleted(object sender, ExecuteCompletedEventArgs e)
        {
            if (!string.IsNullOrEmpty(e.ResultFile))
            {
                // The stylesheet is copied into the result file's folder. A result file in folder
                // D gets D\TRML.xsl.
                string gatewayDataStorageATML = Path.Combine(DirectoryUtilities.CommonApplicationData, "Data Storage\\ATML\\TRML.xsl");
                string pathDir = Path.GetDirectoryName(e.ResultFile);
                string stylesheetCopyPath = Path.Combine(pathDir, Path.GetFileName(gatewayDataStorageATML));
                // File.Copy without overwrite throws if the target exists. An existing copy is
                // kept, never replaced.
                if (!File.Exists(stylesheetCopyPath))
                {
                    File.Copy(gatewayDataStorageATML, stylesheetCopyPath);
                }

                if (SPEOptions.Instance.ShowAtmlResults)
                {
                    try
                    {
                        // Process.Start on a file path opens it with the application associated
                        // with its extension. Win32Exception covers failure to open it, for
                        // example when no application is associated.
                        Process.Start(e.ResultFile);
                    }
                    catch (System.ComponentModel.Win32Exception)
                    {
                        MessageDialog dlg = new MessageDialog
                        {
                            WindowTitle = StimulusProfileUIData.GetString(ResXKeys.ATMLResultViewerExceptionTitle),
                            IconType = IconTypeEnum.Error,
                            MainText = StimulusProfileUIData.GetString(ResXKeys.ATMLResultViewerExceptionMain),
                            DetailsText = string.Format(CultureInfo.InvariantCulture, StimulusProfileUIData.GetString(ResXKeys.ATMLResultViewerExceptionDetail), e.ResultFile),
                        };
                        dlg.Show(MessageDialog.K_Ok);
                    }
                }
            }

            // Loop through to see if there were any failing steps.
            foreach (ExecutionResultViewModel vm in this.exectionResultsFull)
            {
                // Any failed or errored step forces the results visible. This never hides them,
                // and the NotExecuted placeholder never matches.
                if (vm.LastResultStep == StepResult.Failed || vm.LastResultStep == StepResult.Errored)
                {
                    this.ShowResults = true;
                    break;
                }
            }
        }
    }
}

/*
 * Holds the editor window's state: the open sequence and stimulus profile documents, which one is
 * current, and the handlers behind the menu commands to open, create, save, close, compile and run
 * them. All changes go through the private documentsFull collection, and Documents is a read-only
 * view over it that is built when first needed. CompileCommandExecuted drops the previous
 * compile's results and documents, then starts a BackgroundWorker. Its DoWork handler copies every
 * open sequence, compiles the given stimulus profile first and then every other open document, and
 * collects events in compilationResults and documents in compiledDocuments. RunWorkerCompleted
 * clears the busy state and raises CompileCommandComplete, which the Run command uses to start the
 * profile once the compile succeeds.
 */
namespace NationalInstruments.VeriStand.StimulusEditor.Utilities
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Windows;
    using Microsoft.Win32;
    using NationalInstruments.VeriStand.CommonUI;
    using NationalInstruments.VeriStand.Internal;
    using NationalInstruments.VeriStand.ResXResourceManager;
    using NationalInstruments.VeriStand.StimulusProfileDefinitionApi;
    using RTS = NationalInstruments.VeriStand.RealTimeSequenceDefinitionApi;

    /// <summary>
    /// Holds UI specific data for the Stimulus Profile Editor
    /// This data does not needs to be serializeable
    /// </summary>
    internal class StimulusProfileUIData : INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Created once by the static constructor and shared by every instance. GetString is the
        /// only reader.
        /// </summary>
        private static ResXResourceManager resXResourceManager;
        /// <summary>
        /// Title shown over the built-in functions palette. It is written only through the
        /// BuiltInFunctionsPaletteTitle setter, which turns null into the sequence title.
        /// </summary>
        private string builtInFunctionsPaletteTitle;
        private bool showBusyErrorWarningsDialog;
        /// <summary>
        /// Events from the latest compile, each paired with the view model of its source node when
        /// one is found. Each compile replaces it with a new list, and AddCompilationResultsToList
        /// reassigns it with a deduplicated copy, so a reference taken from CompilationResults
        /// earlier keeps pointing at the older list.
        /// </summary>
        private List<CompilationEventPlusNode> compilationResults;

        /// <summary>
        /// Runs CompileCommandExecuted_DoWork off the calling thread. The constructor attaches its
        /// handlers once, every compile reuses them, and Dispose(bool) disposes the worker.
        /// </summary>
        private BackgroundWorker compileWorker;
        /// <summary>
        /// Signature of CompileCommandComplete. Its arguments say whether the compiled stimulus
        /// profile may run, and which profile it was.
        /// </summary>
        private delegate void CompileCommandCompleteEventHandler(object sender, CompileCommandCompleteEventArgs e);
        /// <summary>
        /// Documents used by the current compile: each sequence it compiled, plus every document
        /// that an event points at. A document already in the set is not compiled again in the same
        /// run. The next CompileCommandExecuted releases or disposes these entries and then empties
        /// the set.
        /// </summary>
        private HashSet<DocumentViewModel> compiledDocuments;

        /// <summary>
        /// Lazily built read-only wrapper over documentsFull. It is set back to null whenever
        /// DocumentsFull gets a new collection.
        /// </summary>
        private ReadOnlyObservableCollection<DocumentViewModel> documents;
        /// <summary>
        /// The open documents. Every add and remove made by the commands goes through this
        /// collection, and the compile takes its work list from it.
        /// </summary>
        private ObservableCollection<DocumentViewModel> documentsFull;
        private DocumentViewModel currentDocument;
        /// <summary>
        /// Starts true and changes only through the private CanChangeGatewayIP setter, which
        /// notifies only on a real change.
        /// </summary>
        private bool canChangeGatewayIP = true;

        /// <summary>
        /// Runs once for the type, before any instance exists or any static member is used, so
        /// GetString always has a manager to read from.
        /// </summary>
        static StimulusProfileUIData()
        {
            resXResourceManager = UIUtilities.CreateResXResourceManager(
                new List<ResXFileInfo> { new ResXFileInfo("Static_StimulusUI", true) },
                false);
        }

        /// <summary>
        /// Creates an empty document list and the compile worker. Handlers are attached here only
        /// once, so every later RunWorkerAsync uses the same DoWork and completion handlers.
        /// </summary>
        public StimulusProfileUIData()
        {
            // Assigned through the property setter so the read-only view is reset and a
            // "Documents" notification is raised.
            this.DocumentsFull = new ObservableCollection<DocumentViewModel>();
            this.compileWorker = new BackgroundWorker();
            this.compileWorker.DoWork += this.CompileCommandExecuted_DoWork;
            this.compileWorker.RunWorkerCompleted += this.CompileCommandExecute_RunWorkerCompleted;
        }

        /// <summary>
        /// Raised for every property the class reports: palette title, busy dialog flag, current
        /// document, gateway flag, document list and compile results.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raised at the end of each compile: by RunWorkerCompleted, or by the catch block of
        /// CompileCommandExecuted when the worker could not be started.
        /// RunCommandExecuted_CompileCommandComplete removes itself from it on each call.
        /// </summary>
        private event CompileCommandCompleteEventHandler CompileCommandComplete;

        #region Properties

        /// <summary>
        /// Each of these localized strings is looked up again on every read, not cached.
        /// </summary>
        public string ResXAddReferencesTitle => GetString(Internal.ResXKeys.SPETitleAddReferences);

        public string ResXTemplate => GetString(Internal.ResXKeys.SPETemplate);

        public string ResXReference => GetString(Internal.ResXKeys.Reference);

        public string ResXDocument => GetString(Internal.ResXKeys.SPEDocument);

        public string ResXGenericTestDocumentTypeName => GetString(Internal.ResXKeys.SPETestDocumentTypeNameGeneric);

        public string ResXSaveAllUnsavedDocumentsPrompt => GetString(Internal.ResXKeys.SPESaveAllUnsavedPrompt);

        public string ResXStimulusProfileExecuted => GetString(Internal.ResXKeys.SPEExecuted);

        public string ResXSaveUnsavedChangesPrompt => GetString(Internal.ResXKeys.SPESaveUnsavedChangesPrompt);

        public string ResXStimulusProfileUnsavedFiles => GetString(Internal.ResXKeys.SPEUnsavedFiles);

        /// <summary>
        /// Palette caption. CurrentDocument sets it when the current document changes type.
        /// </summary>
        public string BuiltInFunctionsPaletteTitle
        {
            get
            {
                return this.builtInFunctionsPaletteTitle;
            }

            private set
            {
                // A null value falls back to the sequence title, so the caption is never null
                // after the first set.
                if (value != null)
                {
                    this.builtInFunctionsPaletteTitle = value;
                }
                else
                {
                    this.builtInFunctionsPaletteTitle = StimulusProfileUIData.GetString(Internal.ResXKeys.BuiltInExpressions_Sequence);
                }

                this.NotifyPropertyChanged("BuiltInFunctionsPaletteTitle");
            }
        }

        /// <summary>
        /// Bound flag for the busy / errors-and-warnings dialog. A compile sets it to true and
        /// clears it when it finishes or fails.
        /// </summary>
        public bool ShowBusyErrorWarningsDialog
        {
            get
            {
                return this.showBusyErrorWarningsDialog;
            }

            set
            {
                // Every set notifies and then calls ScreenDispatcher.DoEvents, even when the value
                // is unchanged.
                this.showBusyErrorWarningsDialog = value;
                this.NotifyPropertyChanged("ShowBusyErrorWarningsDialog");
                ScreenDispatcher.DoEvents();
            }
        }

        /// <summary>
        /// Null until the first compile. RunWorkerCompleted raises the change notification once the
        /// worker has filled the list.
        /// </summary>
        public List<CompilationEventPlusNode> CompilationResults => this.compilationResults;

        public ReadOnlyObservableCollection<DocumentViewModel> Documents
        {
            get
            {
                // Built on the first read, and again after a DocumentsFull replacement has set the
                // field back to null.
                if (this.documents == null)
                {
                    this.documents = new ReadOnlyObservableCollection<DocumentViewModel>(this.DocumentsFull);
                }

                return this.documents;
            }
        }

        public DocumentViewModel CurrentDocument
        {
            get
            {
                return this.currentDocument;
            }

            set
            {
                // Assigning the document that is already current does nothing: no palette update
                // and no notification.
                if (this.currentDocument != value)
                {
                    this.currentDocument = value;
                    // When the current document becomes a sequence, the sequence title is used;
                    // for a stimulus profile, the profile title. For a null value or any other
                    // type the title keeps its previous value.
                    if (value is StimulusDocumentViewModel)
                    {
                        this.BuiltInFunctionsPaletteTitle = StimulusProfileUIData.GetString(Internal.ResXKeys.BuiltInExpressions_Sequence);
                    }
                    else if (value is StimulusProfileDocumentViewModel)
                    {
                        this.BuiltInFunctionsPaletteTitle = StimulusProfileUIData.GetString(Internal.ResXKeys.BuiltInExpressions_Profile);
                    }

                    this.NotifyPropertyChanged("CurrentDocument");
                }
            }
        }

        public bool CanChangeGatewayIP
        {
            get
            {
                return this.canChangeGatewayIP;
            }

            private set
            {
                // Notifies only on a real change, unlike ShowBusyErrorWarningsDialog.
                if (this.canChangeGatewayIP != value)
                {
                    this.canChangeGatewayIP = value;
                    this.NotifyPropertyChanged("CanChangeGatewayIP");
                }
            }
        }

        private ObservableCollection<DocumentViewModel> DocumentsFull
        {
            get
            {
                return this.documentsFull;
            }

            set
            {
                if (this.documentsFull != value)
                {
                    this.documentsFull = value;
                    // Dropping the old wrapper makes the Documents getter build a new one over the
                    // new collection on its next read.
                    this.documents = null;
                    this.NotifyPropertyChanged("Documents");
                }
            }
        }

        #endregion Properties

        #region Commands

        /// <summary>
        /// An empty or null path shows the open dialog with both document filters and no template
        /// mode. Otherwise the four editor extensions open in the editor, and any other file is
        /// handed to the shell.
        /// </summary>
        public void OpenCommandExecuted(string file)
        {
            if (string.IsNullOrEmpty(file))
            {
                this.OpenDocumentDialog(false, null);
                return;
            }

            string extension = Path.GetExtension(file);
            // A path containing '*' carries a tag after the extension. The extension is cut at the
            // '*', so ".nivsstimprof*" and ".nivsstimprof*Runtime" both give ".nivsstimprof".
            if (file.Contains("*"))
            {
                // Special case to accomodate for tags in the file extension. example: .nivsstimprof*Runtime
                extension = extension.Substring(0, extension.IndexOf('*'));
            }

            // A plain string comparison that is case-sensitive: "x.NIVSSEQ" does not match and
            // goes to the shell.
            if (extension == ".nivsseq"
                || extension == ".nivsseqt"
                || extension == ".nivsstimprof"
                || extension == ".nivsstimproft")
            {
                // The original path, including any '*' tag, is passed on unchanged; only the local
                // extension was trimmed.
                this.OpenDocumentHelper(false, file);
            }
            else
            {
                // UseShellExecute lets the operating system pick the program registered for the
                // file type.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(file) { UseShellExecute = true });
            }
        }

        /// <summary>
        /// Every New command is allowed only while the stimulus generation license is present.
        /// </summary>
        public bool NewSequenceCommandCanExecute()
        {
            return this.CheckLicense();
        }

        /// <summary>
        /// Creates an empty sequence, registers it with the Stimulus cache and adds it to the open
        /// documents.
        /// </summary>
        public void NewSequenceCommandExecuted()
        {
            SPEOptions.Instance.BusyCursor = true;
            StimulusDocumentViewModel newDocument = null;
            try
            {
                newDocument = new StimulusDocumentViewModel();
                Caches.Instance.Stimulus.AddDocument(newDocument);
                this.DocumentsFull.Add(newDocument);
                // Setting the local to null hands ownership to the list. The finally block
                // disposes the document only when one of the steps above threw.
                newDocument = null;
            }
            finally
            {
                if (newDocument != null)
                {
                    newDocument.Dispose();
                }

                // The busy cursor is reset on both success and failure.
                SPEOptions.Instance.BusyCursor = false;
            }
        }

        public bool NewStimulusProfileCommandCanExecute()
        {
            return this.CheckLicense();
        }

        /// <summary>
        /// Same ownership pattern as NewSequenceCommandExecuted, using the StimulusProfile cache.
        /// </summary>
        public void NewStimulusProfileCommandExecuted()
        {
            SPEOptions.Instance.BusyCursor = true;
            StimulusProfileDocumentViewModel newDocument = null;
            try
            {
                newDocument = new StimulusProfileDocumentViewModel();
                Caches.Instance.StimulusProfile.AddDocument(newDocument);
                this.DocumentsFull.Add(newDocument);
                newDocument = null;
            }
            finally
            {
                if (newDocument != null)
                {
                    newDocument.Dispose();
                }

                SPEOptions.Instance.BusyCursor = false;
            }
        }

        public bool NewSequenceFromTemplateCommandCanExecute()
        {
            return this.CheckLicense();
        }

        /// <summary>
        /// Template mode with the sequence filter: filter index 2, starting in the most recent
        /// sequence template folder.
        /// </summary>
        public void NewSequenceFromTemplateCommandExecuted()
        {
            this.OpenDocumentDialog(true, true);
        }

        public bool NewStimulusProfileFromTemplateCommandCanExecute()
        {
            return this.CheckLicense();
        }

        public void NewStimulusProfileFromTemplateCommandExecuted()
        {
            // Template mode with the profile filter: filter index 3, starting in the most recent
            // profile template folder.
            this.OpenDocumentDialog(true, false);
        }

        public bool SaveCommandCanExecute()
        {
            // Needs both a current document and the license.
            return (this.CurrentDocument != null) && this.CheckLicense();
        }

        public void SaveCommandExecuted()
        {
            // The finally block resets the busy cursor even if the document's save command throws.
            SPEOptions.Instance.BusyCursor = true;
            try
            {
                this.CurrentDocument.SaveCommand.Execute(null);
            }
            finally
            {
                SPEOptions.Instance.BusyCursor = false;
            }
        }

        public bool SaveAsCommandCanExecute()
        {
            return (this.CurrentDocument != null) && this.CheckLicense();
        }

        public void SaveAsCommandExecuted()
        {
            // Unlike SaveCommandExecuted, no busy cursor is set around Save As.
            this.CurrentDocument.SaveAsCommand.Execute(null);
        }

        public bool SaveAllCommandCanExecute()
        {
            // The null check comes first, so Count is never read from a null list.
            return this.DocumentsFull != null && this.CheckLicense() && this.DocumentsFull.Count > 0;
        }

        /// <summary>
        /// Saves in list order and returns false at the first document that still has unsaved
        /// changes after its save, for any reason. Documents after it are not saved. Returns true
        /// when every changed document saved, or when none had changes.
        /// </summary>
        public bool SaveAllCommandExecuted()
        {
            SPEOptions.Instance.BusyCursor = true;
            try
            {
                foreach (DocumentViewModel doc in this.DocumentsFull)
                {
                    if (doc.UnsavedChanges)
                    {
                        doc.SaveCommand.Execute(null);
                        if (doc.UnsavedChanges)
                        {
                            // Returning inside the try block still runs the finally block, so the
                            // cursor is reset.
                            return false;
                        }
                    }
                }
            }
            finally
            {
                SPEOptions.Instance.BusyCursor = false;
            }

            return true;
        }

        public bool CloseActiveDocumentCommandCanExecute()
        {
            // Needs only a current document; unlike Close All, no license check is made.
            return this.CurrentDocument != null;
        }

        /// <summary>
        /// A null argument means the current document. Return values: Closed when the user declines
        /// to stop a running profile; the save dialog's own answer when there were unsaved changes;
        /// Yes otherwise, including when there is no document at all.
        /// </summary>
        public MsgDialogResults CloseDocumentCommandExecuted(DocumentViewModel documentToRemove)
        {
            if (documentToRemove == null)
            {
                documentToRemove = this.CurrentDocument;
            }

            if (documentToRemove != null)
            {
                // Check for open execution
                if (documentToRemove is StimulusProfileDocumentViewModel && documentToRemove.RunStatus)
                {
                    MessageDialog stimulusProfileStoppingMessageDialog = new MessageDialog()
                    {
                        MainText = string.Format(this.ResXStimulusProfileExecuted, documentToRemove.FileName)
                    };
                    switch (stimulusProfileStoppingMessageDialog.Show(UIUtilities.K_AbortCancel))
                    {
                        // Yes stops the profile and then continues to the unsaved-changes check
                        // below.
                        case MsgDialogResults.Yes:
                            (documentToRemove as StimulusProfileDocumentViewModel).Stop();
                            break;
                        // Any other answer leaves the document open and running.
                        case MsgDialogResults.No:
                        default:
                            { return MsgDialogResults.Closed; }
                    }
                }

                if (documentToRemove.UnsavedChanges)
                {
                    MessageDialog msgDialog = new MessageDialog()
                    {
                        MainText = string.Format(this.ResXSaveUnsavedChangesPrompt, documentToRemove.DocumentTypeName.ToLower(), documentToRemove.FileName)
                    };
                    MsgDialogResults messageDialogResult = msgDialog.Show(UIUtilities.K_SaveDoNotSaveCancel);
                    switch (messageDialogResult)
                    {
                        // The document is closed only if the save really cleared UnsavedChanges.
                        // Yes is still returned when it did not.
                        case MsgDialogResults.Yes: // Save and close
                            documentToRemove.SaveCommand.Execute(null);
                            if (!documentToRemove.UnsavedChanges)
                            {
                                this.RemoveDocumentHelper(documentToRemove, true);
                            }
                            break;
                        case MsgDialogResults.No: // Do not save and close
                            this.RemoveDocumentHelper(documentToRemove, true);
                            break;
                        case MsgDialogResults.Cancel:
                            break;
                    }

                    // Returning the dialog answer lets callers tell Cancel apart from a completed
                    // close.
                    return messageDialogResult;
                }
                else
                {
                    // With no unsaved changes the document closes without any prompt.
                    this.RemoveDocumentHelper(documentToRemove, true);
                }
            }

            return MsgDialogResults.Yes;
        }

        public bool CloseAllCommandCanExecute()
        {
            // Count is read only after the null check, and the license is checked last.
            return (this.DocumentsFull != null) && (this.DocumentsFull.Count > 0) && this.CheckLicense();
        }

        public void CloseAllCommandExecuted()
        {
            this.CloseAllDocuments(false);
        }

        /// <summary>
        /// Allowed only for a current stimulus profile while the license is present. Paused is not
        /// listed, so it reaches the default branch and returns true; Completed, Running and
        /// Stopping return false.
        /// </summary>
        public bool RunCommandCanExecute()
        {
            StimulusProfileDocumentViewModel stimulusProfileDocument = this.CurrentDocument as StimulusProfileDocumentViewModel;
            if (this.CheckLicense() && stimulusProfileDocument != null)
            {
                switch (stimulusProfileDocument.ExecutionStatus)
                {
                    case StepExecutionState.Completed:
                    case StepExecutionState.Running:
                    case StepExecutionState.Stopping:
                        return false;
                    case StepExecutionState.Inactive:
                    case StepExecutionState.Ready:
                    default:
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// From Inactive or Ready, any unsaved documents are saved first, then the profile is
        /// compiled, and it starts only in the completion handler. From Paused, the profile resumes
        /// directly without a compile. Any other state does nothing.
        /// </summary>
        public void RunCommandExecuted(bool singleStep = false)
        {
            StimulusProfileDocumentViewModel stimulusProfileDocument = this.CurrentDocument as StimulusProfileDocumentViewModel;
            if (stimulusProfileDocument != null)
            {
                // Set before the state is checked, so the flag changes even in a state where
                // nothing is started.
                stimulusProfileDocument.PauseAfterNextStep = singleStep;
                if (stimulusProfileDocument.ExecutionStatus == StepExecutionState.Inactive ||
                    stimulusProfileDocument.ExecutionStatus == StepExecutionState.Ready)
                {
                    // Looks at every open document, not only the profile that will run.
                    if (this.documentsFull.FirstOrDefault(x => x.UnsavedChanges) != null)
                    {
                        // RunStatus is set to false before the prompt, so a run that is backed out
                        // of here does not stay marked as running.
                        stimulusProfileDocument.RunStatus = false;
                        MessageDialog saveAllPrompt = new MessageDialog()
                        {
                            MainText = string.Format(this.ResXStimulusProfileUnsavedFiles)
                        };

                        var result = saveAllPrompt.Show(UIUtilities.K_SaveCancel);
                        // Any answer other than Yes abandons the run without compiling.
                        if (result != MsgDialogResults.Yes)
                        {
                            return;
                        }

                        // Stops when any document still has changes after Save All, because the
                        // compile would otherwise read unsaved content.
                        if (!this.SaveAllCommandExecuted())
                        {
                            this.ShowBusyErrorWarningsDialog = false;
                            return;
                        }
                    }

                    // Subscribed before the compile starts, so the handler also sees the
                    // synchronous failure that the catch block in CompileCommandExecuted reports.
                    // The handler removes itself, so each run adds exactly one subscription.
                    this.CompileCommandComplete += this.RunCommandExecuted_CompileCommandComplete;
                    this.CompileCommandExecuted(stimulusProfileDocument);
                }
                else if (stimulusProfileDocument.ExecutionStatus == StepExecutionState.Paused)
                {
                    stimulusProfileDocument.Run();
                }
            }
        }

        public bool CompileCommandCanExecute()
        {
            // Reads the field directly; the constructor always sets it, so it is not null here.
            return this.CheckLicense() && this.documentsFull.Count > 0;
        }

        // WARNING: Do not put UI prompts inside of this function, the entire command must execute on a separate thread
        public void CompileCommandExecuted(StimulusProfileDocumentViewModel stimulusProfileDocument)
        {
            // The cursor stays busy after this method returns. RunWorkerCompleted, or the catch
            // block below, turns it off.
            SPEOptions.Instance.BusyCursor = true;
            try
            {
                // Shows the busy dialog before the potentially slow cleanup and worker start.
                this.ShowBusyErrorWarningsDialog = true;
                ScreenDispatcher.DoEvents();

                if (this.compilationResults != null)
                {
                    // Clearing before dropping also empties the list for anyone still holding the
                    // old reference.
                    this.compilationResults.Clear();
                    this.compilationResults = null;
                }

                // Releases the documents the previous compile loaded or wrapped before this
                // compile starts.
                if (this.compiledDocuments != null && this.compiledDocuments.Count > 0)
                {
                    foreach (DocumentViewModel editor in this.compiledDocuments)
                    {
                        // Only the Stimulus cache is released here, even when the document came
                        // from another cache. A temporary wrapper of a sequence with no file is
                        // held by no cache and still open: it is disposed. Other entries are skipped.
                        if (Caches.Instance.Stimulus.IsDocumentLoaded(editor))
                        {
                            Caches.Instance.Stimulus.ReleaseDocument(editor);
                        }
                        else if (!editor.IsDocumentClosed && !Caches.Instance.StimulusProfile.IsDocumentLoaded(editor))
                        {
                            editor.Dispose();
                        }
                    }

                    // Emptying the set before dropping it releases its references.
                    this.compiledDocuments.Clear();
                    this.compiledDocuments = null;
                }

                // New collections are created here, before the worker starts, and DoWork fills
                // them.
                this.compilationResults = new List<CompilationEventPlusNode>();
                this.compiledDocuments = new HashSet<DocumentViewModel>();
                // A null document still compiles every open document, but the result reports false
                // because only the profile branch in DoWork sets canExecute. If the worker is
                // still busy, RunWorkerAsync throws InvalidOperationException, which the catch
                // block below reports as a failed compile.
                this.compileWorker.RunWorkerAsync(new CompileCommandDoWorkArgs(stimulusProfileDocument));
            }
            catch (Exception ex)
            {
                // Undoes the busy state here, because RunWorkerCompleted will not run for a worker
                // that never started.
                this.ShowBusyErrorWarningsDialog = false;
                SPEOptions.Instance.BusyCursor = false;
                Debugging.Print2Screen(string.Format("Compilation exception: {0}", ex.Message));

                // Problem with the compilation, run cannot execute
                var handler = this.CompileCommandComplete;
                if (handler != null)
                {
                    handler(this, new CompileCommandCompleteEventArgs(false, stimulusProfileDocument));
                }
            }
        }

        public bool RunSingleStepCommandCanExecute()
        {
            // Same rule as RunCommandCanExecute: Paused reaches the default branch and is allowed.
            StimulusProfileDocumentViewModel stimulusProfileDocument = this.CurrentDocument as StimulusProfileDocumentViewModel;
            if (this.CheckLicense() && stimulusProfileDocument != null)
            {
                switch (stimulusProfileDocument.ExecutionStatus)
                {
                    case StepExecutionState.Completed:
                    case StepExecutionState.Running:
                    case StepExecutionState.Stopping:
                        return false;
                    case StepExecutionState.Inactive:
                    case StepExecutionState.Ready:
                    default:
                        return true;
                }
            }

            return false;
        }

        public void RunSingleStepCommandExecuted()
        {
            // Runs as Run does; the document pauses again once the next step has finished.
            this.RunCommandExecuted(true);
        }

        public bool PauseCommandCanExecute()
        {
            // Pause is allowed only while the profile is Running; every other state, including
            // Stopping, returns false.
            var stimulusProfileDocument = this.CurrentDocument as StimulusProfileDocumentViewModel;
            if (stimulusProfileDocument != null)
            {
                switch (stimulusProfileDocument.ExecutionStatus)
                {
                    case StepExecutionState.Running:
                        return true;
                    case StepExecutionState.Inactive:
                    case StepExecutionState.Completed:
                    case StepExecutionState.Paused:
                    case StepExecutionState.Ready:
                    default:
                        return false;
                }
            }

            return false;
        }

        public void PauseCommandExecuted()
        {
            var stimulusProfileDocument = this.CurrentDocument as StimulusProfileDocumentViewModel;
            if (stimulusProfileDocument != null)
            {
                // Only a stimulus profile can be paused; a current sequence document is ignored.
                stimulusProfileDocument.Pause();
            }
        }

        public bool StopCommandCanExecute()
        {
            // Stop is allowed while Running or Paused. Completed and Stopping reach the default
            // branch and return false.
            var stimulusProfileDocument = this.CurrentDocument as StimulusProfileDocumentViewModel;
            if (stimulusProfileDocument != null)
            {
                switch (stimulusProfileDocument.ExecutionStatus)
                {
                    case StepExecutionState.Running:
                    case StepExecutionState.Paused:
                        return true;
                    case StepExecutionState.Inactive:
                    case StepExecutionState.Ready:
                    default:
                        return false;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns whether a stimulus profile was current, and so whether Stop was sent.
        /// </summary>
        public bool StopCommandExecuted()
        {
            var stimulusProfileDocument = this.CurrentDocument as StimulusProfileDocumentViewModel;
            if (stimulusProfileDocument != null)
            {
                stimulusProfileDocument.Stop();
                return true;
            }

            return false;
        }


        /// <summary>
        /// Abort is allowed in the same states as Stop: Running or Paused.
        /// </summary>
        public bool AbortCommandCanExecute()
        {
            var stimulusProfileDocument = this.CurrentDocument as StimulusProfileDocumentViewModel;
            if (stimulusProfileDocument != null)
            {
                switch (stimulusProfileDocument.ExecutionStatus)
                {
                    case StepExecutionState.Running:
                    case StepExecutionState.Paused:
                        return true;
                    case StepExecutionState.Inactive:
                    case StepExecutionState.Ready:
                    default:
                        return false;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns whether a stimulus profile was current, and so whether Abort was sent.
        /// </summary>
        public bool AbortCommandExecuted()
        {
            var stimulusProfileDocument = this.CurrentDocument as StimulusProfileDocumentViewModel;
            if (stimulusProfileDocument != null)
            {
                stimulusProfileDocument.Abort();
                return true;
            }

            return false;
        }

        public void LaunchOptionsCommandExecuted()
        {
            // The editor is already open, so only the MainWindow choice opens a window.
            StartUpOption startUpOption = new StartUpOption();
            // Owned by the main window, so the dialog stays over it and blocks it while open.
            startUpOption.Owner = Application.Current.MainWindow;
            startUpOption.ShowDialog();
            // Only this exact selection string opens another editor window; any other choice just
            // closes the dialog.
            if (startUpOption.selection == "MainWindow.xaml")
            {
                new MainWindow().Show();
            }
        }

        public bool CloseAllButThisDocumentCommandCanExecute()
        {
            // Needs at least two open documents, because one stays open. No license check is made
            // here, unlike Close All.
            return this.DocumentsFull != null && this.DocumentsFull.Count > 1;
        }

        public void CloseAllButThisDocumentCommandExecuted()
        {
            this.CloseAllDocuments(true);
        }

        public bool OpenContainingFolderCommandCanExecute()
        {
            // Needs the file to exist on disk, not only a non-empty path.
            return this.currentDocument != null && File.Exists(this.CurrentDocument.DocumentFilePath);
        }

        public bool OpenContainingFolderCommandExecuted()
        {
            // The "/select," argument makes Explorer open the containing folder with the file
            // highlighted.
            System.Diagnostics.Process.Start("explorer.exe", @"/select," + this.CurrentDocument.DocumentFilePath);
            return true;
        }

        public bool CopyFullPathCommandCanExecute()
        {
            // The path only has to be non-empty; the file need not exist.
            return this.CurrentDocument != null && !string.IsNullOrEmpty(this.CurrentDocument.DocumentFilePath);
        }

        public bool CopyFullPathCommandExecuted()
        {
            System.Windows.Clipboard.SetText(this.CurrentDocument.DocumentFilePath);
            return true;
        }

        #endregion Commands

        public void Dispose()
        {
            this.Dispose(true);

            // Finalization is suppressed even though the class defines no finalizer.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Provides a wrapper for the resXResourceManager, handles all exceptions
        /// related to invalid strings, invalid manageres, etc.
        /// </summary>
        /// <param name="key">the key associated to the string that will be returned</param>
        /// <returns>A localized string.</returns>
        internal static string GetString(string key)
        {
            // A null or empty key throws before the resource manager is read.
            if (string.IsNullOrEmpty(key))
            {
                throw new ArgumentException();
            }

            // Returns whatever the manager holds for the key. OpenDocumentHelper treats an empty
            // result as a missing string.
            return resXResourceManager[key];
        }

        // Helper function for the OpenDocument*Commands
        // tries to find an existing document or creates a new document
        // Required parameters: openFromTemplate and file
        internal void OpenDocumentHelper(
            bool openFromTemplate,
            string file)
        {
            // Errors are shown to the user here rather than thrown, so callers such as the file
            // dialog loop go on with their next file.
            try
            {
                SPEOptions.Instance.BusyCursor = true;

                DocumentViewModel documentAlreadyOpen = null;
                // Rooted paths are matched against file paths. Other names are matched against
                // display names, which is how documents without a path are identified.
                if (Path.IsPathRooted(file))
                {
                    documentAlreadyOpen = this.DocumentsFull.FirstOrDefault(doc => doc.DocumentFilePath == file);
                }
                else
                {
                    // document name not a rooted path
                    if (!string.IsNullOrEmpty(file))
                    {
                        // An empty name finds nothing and falls through to the extension switch.
                        // There, an empty extension reaches the default branch, and the error is
                        // shown in the generic loading-error dialog.
                        documentAlreadyOpen = this.DocumentsFull.FirstOrDefault(doc => doc.DisplayName == file);
                    }
                }

                if (documentAlreadyOpen != null)
                {
                    // An already open document is not reloaded: it only becomes current, and the
                    // recent lists are updated when its file exists.
                    if (File.Exists(documentAlreadyOpen.DocumentFilePath))
                    {
                        // The recent folder comes from the name that was passed in, while the
                        // recent-file entry uses the document's own path.
                        SPEOptions.Instance.MostRecentFolder = Path.GetDirectoryName(file);
                        SPEOptions.Instance.AddItemToMostRecentFileList(documentAlreadyOpen.DocumentFilePath);
                    }

                    this.CurrentDocument = documentAlreadyOpen;
                }
                else
                {
                    DocumentViewModel newDocument;
                    switch (Path.GetExtension(file))
                    {
                        case ".nivsseq":
                        case ".nivsseqt":
                            // The template folder is recorded for every successful open with these
                            // extensions, whether or not a template was requested.
                            if ((newDocument = Caches.Instance.Stimulus.GetDocument(file)) != null)
                            {
                                SPEOptions.Instance.MostRecentSequenceTemplateFolder = Path.GetDirectoryName(file);
                            }

                            break;
                        case ".nivsstimprof":
                        case ".nivsstimproft":
                            if ((newDocument = Caches.Instance.StimulusProfile.GetDocument(file)) != null)
                            {
                                SPEOptions.Instance.MostRecentStimulusProfileTemplateFolder = Path.GetDirectoryName(file);
                            }

                            break;
                        default:
                            // Caught by the general handler below and shown as a loading error.
                            throw new InvalidOperationException(GetString(Internal.ResXKeys.InvalidFileExtension));
                    }

                    // Opening from a template clears the path and marks the document changed, so
                    // from here on it is identified by display name. The recent-files step below
                    // then sees an empty path, so the template is not added to the list.
                    if (openFromTemplate && newDocument != null)
                    {
                        newDocument.DocumentFilePath = null;
                        newDocument.SetUnsavedChanges();
                    }
                    else
                    {
                        // This branch also runs when the cache returned null, just before that
                        // null is turned into a not-found error.
                        SPEOptions.Instance.MostRecentFolder = Path.GetDirectoryName(file);
                    }

                    if (newDocument != null)
                    {
                        this.DocumentsFull.Add(newDocument);
                        if (!string.IsNullOrEmpty(newDocument.DocumentFilePath))
                        {
                            SPEOptions.Instance.AddItemToMostRecentFileList(newDocument.DocumentFilePath);
                        }
                    }
                    else
                    {
                        // A null document from the cache is treated as a missing file and handled
                        // by the first catch block.
                        throw new FileNotFoundException();
                    }
                }
            }
            catch (FileNotFoundException)
            {
                // Offers to remove the missing file from the recent files list.
                MessageDialog messageDialog = new MessageDialog()
                {
                    IconType = IconTypeEnum.Error,
                    MainText = StimulusProfileUIData.GetString(Internal.ResXKeys.FileNotFoundMessageAndRemoveFromList),
                    WindowTitle = StimulusProfileUIData.GetString(Internal.ResXKeys.FileNotFoundTitle)
                };

                // The button labels are resource keys.
                if (messageDialog.Show(Internal.ResXKeys.Yes, Internal.ResXKeys.No) == MsgDialogResults.Yes)
                {
                    SPEOptions.Instance.RemoveItemFromMostRecentFileList(file);
                }
            }
            catch (Exception ex)
            {
                MessageDialog messageDialog = new MessageDialog()
                {
                    IconType = IconTypeEnum.Error
                };

                // The inner exception's message is preferred when it has text, because it usually
                // carries the underlying cause.
                if (ex.InnerException != null && !string.IsNullOrEmpty(ex.InnerException.Message))
                {
                    messageDialog.DetailsText = ex.InnerException.Message;
                }
                else
                {
                    messageDialog.DetailsText = ex.Message;
                }

                messageDialog.WindowTitle = StimulusProfileUIData.GetString(Internal.ResXKeys.ExceptionTitleOpenDocument);
                // A file that is in the recent list gets the option to remove it; any other file
                // gets a plain OK dialog.
                if (SPEOptions.Instance.MostRecentFiles.Contains(file))
                {
                    messageDialog.MainText = StimulusProfileUIData.GetString(Internal.ResXKeys.FileLoadingErrorAndRemoveFromList);
                    if (messageDialog.Show(Internal.ResXKeys.Yes, Internal.ResXKeys.No) == MsgDialogResults.Yes)
                    {
                        SPEOptions.Instance.RemoveItemFromMostRecentFileList(file);
                    }
                }
                else
                {
                    // Falls back to fixed English text when the resource lookup returns an empty
                    // string.
                    if (string.IsNullOrEmpty(GetString(Internal.ResXKeys.FileLoadingError)))
                    {
                        messageDialog.MainText = "File Loading Error";
                    }
                    else
                    {
                        messageDialog.MainText = GetString(Internal.ResXKeys.FileLoadingError);
                    }

                    messageDialog.Show(MessageDialog.K_Ok);
                }
            }
            finally
            {
                // Runs after either catch block, so the cursor is reset even after an error
                // dialog.
                SPEOptions.Instance.BusyCursor = false;
            }
        }

        /// <summary>
        /// Disposes only the compile worker; open documents and cached entries are left as they
        /// are.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing && this.compileWorker != null)
            {
                this.compileWorker.Dispose();
            }
        }

        /// <summary>
        /// Reverse lookup by reference: returns the key whose value is this very instance, or null.
        /// DoWork passes in the clones stored in loadedSequences, so those are found; a sequence
        /// object from anywhere else is not.
        /// </summary>
        private string GetStringPathFromLoadedSequences(
            RTS.RealTimeSequence sequence,
            Dictionary<string, RTS.RealTimeSequence> loadedSequences)
        {
            foreach (var seqEntry in loadedSequences)
            {
                if (seqEntry.Value == sequence)
                {
                    return seqEntry.Key;
                }
            }

            return null;
        }

        /// <summary>
        /// Maps each open sequence document to its sequence, keyed by file path, or by display name
        /// when the document has no path. Two documents with the same key make Dictionary.Add throw
        /// ArgumentException, which DoWork catches and reports as a failed compile.
        /// </summary>
        private Dictionary<string, RTS.RealTimeSequence> GetAllSequencesFromLoadedDocuments()
        {
            Dictionary<string, RTS.RealTimeSequence> loadedSequences = new Dictionary<string, RTS.RealTimeSequence>();

            foreach (DocumentViewModel document in this.documentsFull)
            {
                if (document != null)
                {
                    RTS.RealTimeSequence realTimeSequence = document.OwnedBaseNode as RTS.RealTimeSequence;
                    if (realTimeSequence != null)
                    {
                        string documentKey = document.DocumentFilePath;
                        if (string.IsNullOrEmpty(documentKey))
                        {
                            documentKey = document.DisplayName;
                        }
                        loadedSequences.Add(documentKey, realTimeSequence);
                    }
                }
            }

            return loadedSequences;
        }

        // WARNING: Do not put UI prompts inside of this function, the entire command must execute on a separate thread
        private bool InternalCompileSequence(
            RTS.RealTimeSequence sequence,
            Dictionary<string, RTS.RealTimeSequence> loadedSequences,
            ref List<DocumentViewModel> copyOfAllDocumentsThatWillGetCompiled)
        {
            // Initializes the path that will be used for the key in the dictionary for the cache and for the
            // compiler
            string sequencePath = string.Empty;

            // A sequence is named by the key its document has in loadedSequences (its path, or its
            // display name when it has none, as after opening a template); only a sequence that is
            // not among them is named by its own file path.
            if (this.GetStringPathFromLoadedSequences(sequence, loadedSequences) == null)
            {
                // A sequence with no key in the map is named by its own file path.
                sequencePath = sequence.FilePath;
            }
            else
            {
                // The lookup runs a second time here instead of reusing the first result.
                sequencePath = this.GetStringPathFromLoadedSequences(sequence, loadedSequences);
            }

            DocumentViewModel seqDocument = null;
            // Holds a wrapper created in this method until ownership passes to compiledDocuments.
            // If it is still set when the finally block runs, it is disposed.
            DocumentViewModel tempSeqDocument = null;
            try
            {
                // A path that exists is loaded through the Stimulus cache. A display-name key is
                // not an existing file, so it gets a temporary wrapper around the in-memory
                // sequence.
                if (File.Exists(sequencePath))
                {
                    seqDocument = Caches.Instance.Stimulus.GetDocument(sequencePath);
                }
                else
                {
                    // Sequence in memory and not loaded from file
                    tempSeqDocument = new StimulusDocumentViewModel(sequence);
                    seqDocument = tempSeqDocument;
                }

                // Each document is compiled at most once per run. If it is already in the set,
                // compiling is skipped, but the document is still removed from the pending list
                // below.
                if (!this.compiledDocuments.Contains(seqDocument))
                {
                    this.compiledDocuments.Add(seqDocument);
                    // The set now owns the wrapper, so the finally block must not dispose it. The
                    // next compile's cleanup takes care of it.
                    tempSeqDocument = null;
                    seqDocument = null;
                    try
                    {
                        // The compiler receives the same name that is used as the key, together
                        // with the map of cloned open sequences.
                        RTS.Compiler compiler = new RTS.Compiler(
                            sequencePath,
                            false,
                            loadedSequences,
                            null,
                            false);

                        // Events from a successful compile are kept only when warnings and
                        // messages are enabled. Errors always arrive through the exception and are
                        // always kept.
                        if (SPEOptions.Instance.ShowWarningsAndMessages)
                        {
                            foreach (var docViewModel in this.AddCompilationResultsToList(compiler.CompilationEvents))
                            {
                                this.compiledDocuments.Add(docViewModel);
                            }
                        }
                    }
                    catch (RTS.StimulusProfileCompilationException ex)
                    {
                        // Events without a source file get this sequence's name, so
                        // AddCompilationResultsToList can find their document.
                        foreach (var compEvent in ex.Events)
                        {
                            if (string.IsNullOrEmpty(compEvent.SourceFile))
                            {
                                compEvent.SetSourceFile(sequencePath);
                            }
                        }

                        foreach (var docViewModel in this.AddCompilationResultsToList(ex.Events))
                        {
                            this.compiledDocuments.Add(docViewModel);
                        }
                    }
                }
            }
            finally
            {
                if (tempSeqDocument != null)
                {
                    tempSeqDocument.Dispose();
                }
            }

            // Runs even when the document was compiled earlier in this run, so the DoWork loop
            // always makes progress.
            this.UpdateCopyOfAllDocumentsThatWillGetCompiled(sequencePath, ref copyOfAllDocumentsThatWillGetCompiled);
            // The result covers every event collected so far in this run, not only this sequence's
            // events.
            return this.CheckCompilationResult();
        }

        // WARNING: Do not put UI prompts inside of this function, the entire command must execute on a separate thread
        private bool InternalCompileStimulusProfile(
            StimulusProfileDocumentViewModel stimulusProfileDocument,
            Dictionary<string, RTS.RealTimeSequence> loadedSequences,
            ref List<DocumentViewModel> copyOfAllDocumentsThatWillGetCompiled)
        {
            var stimulusProfile = stimulusProfileDocument.OwnedBaseNode as StimulusProfile;

            // perform stimulusProfile checks first
            RTS.CompilationEvent[] spcEvents = this.UpdateCompilationEventsModelName(stimulusProfileDocument, stimulusProfile.CheckForErrors());
            // The profile is removed from the pending list by path, or by display name when it has
            // none, so the DoWork loop does not compile it again.
            if (!string.IsNullOrEmpty(stimulusProfileDocument.DocumentFilePath))
            {
                this.UpdateCopyOfAllDocumentsThatWillGetCompiled(stimulusProfileDocument.DocumentFilePath, ref copyOfAllDocumentsThatWillGetCompiled);
            }
            else
            {
                this.UpdateCopyOfAllDocumentsThatWillGetCompiled(stimulusProfileDocument.DisplayName, ref copyOfAllDocumentsThatWillGetCompiled);
            }

            // The profile's own check events are always recorded, whatever the warnings setting.
            foreach (var docViewModel in this.AddCompilationResultsToList(spcEvents))
            {
                this.compiledDocuments.Add(docViewModel);
            }

            // For a stimulus profile only call-sequence steps contribute paths. Paths the Stimulus
            // cache cannot load are skipped without an event.
            var allSequences = this.GetSequencesFromBaseNode(stimulusProfileDocument.OwnedBaseNode);
            foreach (var sequencePath in allSequences)
            {
                var docViewModel = Caches.Instance.Stimulus.GetDocument(sequencePath);
                if (docViewModel != null)
                {
                    // A sequence shared by several profiles is compiled only once per run, but it
                    // is removed from the pending list each time.
                    if (!this.compiledDocuments.Contains(docViewModel))
                    {
                        this.compiledDocuments.Add(docViewModel);
                        RTS.Compiler sequenceCompiler = null;
                        try
                        {
                            sequenceCompiler = new RTS.Compiler(
                                sequencePath,
                                false,
                                loadedSequences,
                                null,
                                false);

                            if (SPEOptions.Instance.ShowWarningsAndMessages)
                            {
                                foreach (var addDocViewModel in this.AddCompilationResultsToList(sequenceCompiler.CompilationEvents))
                                {
                                    this.compiledDocuments.Add(addDocViewModel);
                                }
                            }
                        }
                        catch (RTS.StimulusProfileCompilationException ex)
                        {
                            // The named events are assigned back to the exception before they are
                            // recorded.
                            ex.Events = this.UpdateCompilationEventsModelName(docViewModel, ex.Events);
                            foreach (var addDocViewModel in this.AddCompilationResultsToList(ex.Events))
                            {
                                this.compiledDocuments.Add(addDocViewModel);
                            }
                        }
                    }

                    this.UpdateCopyOfAllDocumentsThatWillGetCompiled(sequencePath, ref copyOfAllDocumentsThatWillGetCompiled);
                }
            }

            return this.CheckCompilationResult();
        }

        /// <summary>
        /// Rebuilds the pending list without the matching documents. A rooted identifier is
        /// compared with DocumentFilePath, any other with DisplayName. ref is needed because a new
        /// list replaces the caller's list.
        /// </summary>
        private void UpdateCopyOfAllDocumentsThatWillGetCompiled(
            string identifier,
            ref List<DocumentViewModel> copyOfAllDocumentsThatWillGetCompiled)
        {
            if (Path.IsPathRooted(identifier))
            {
                // Every document with that path is removed, not only the first one.
                copyOfAllDocumentsThatWillGetCompiled = copyOfAllDocumentsThatWillGetCompiled.Where(x => x.DocumentFilePath != identifier).ToList();
            }
            else
            {
                copyOfAllDocumentsThatWillGetCompiled = copyOfAllDocumentsThatWillGetCompiled.Where(x => x.DisplayName != identifier).ToList();
            }
        }

        /// <summary>
        /// Returns false if any collected event is an error. An empty list, or one with only
        /// warnings and messages, returns true.
        /// </summary>
        private bool CheckCompilationResult()
        {
            bool result = true;
            if (this.compilationResults.Count > 0)
            {
                foreach (CompilationEventPlusNode compEvent in this.compilationResults)
                {
                    if (compEvent.CompilationEvent.EventType == RTS.CompilationEventType.Error)
                    {
                        result = false;
                        break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Collects the distinct sequence paths a node calls. The HashSet removes duplicates, and
        /// the order of the returned list is not defined.
        /// </summary>
        private List<string> GetSequencesFromBaseNode(RTS.BaseNode node)
        {
            // First get all the sequences from the newly referenced subsequences
            HashSet<string> sequenceFilePaths = new HashSet<string>();

            // sequences from call sequence steps
            node.FindAllRecursive<ActionStep>(
                (ActionStep step) =>
                {
                    // Only call-sequence steps are collected; other action step types are passed
                    // over.
                    RealTimeSequenceCallStep sequenceCallStep = step as RealTimeSequenceCallStep;
                    if (sequenceCallStep != null)
                    {
                        if (!sequenceFilePaths.Contains(sequenceCallStep.SequencePath))
                        {
                            sequenceFilePaths.Add(sequenceCallStep.SequencePath);
                        }
                    }

                    return false;
                });

            // sequences from sequences - composite sequences only
            RTS.RealTimeSequence compositeSequence = node as RTS.RealTimeSequence;
            // Subsequence paths are added only when the node is itself a sequence.
            if (compositeSequence != null)
            {
                foreach (var subsequencePath in compositeSequence.FindAllCalledSubsequencePaths())
                {
                    sequenceFilePaths.Add(subsequencePath);
                }
            }

            return sequenceFilePaths.ToList();
        }

        /// <summary>
        /// Records each event together with the view model of its source node, when the event's
        /// file maps to a known document; otherwise the node is null. Returns each document that
        /// was found once, so callers can add it to compiledDocuments.
        /// </summary>
        private List<DocumentViewModel> AddCompilationResultsToList(IEnumerable<RTS.CompilationEvent> compilationEvents)
        {
            List<DocumentViewModel> docViewModels = new List<DocumentViewModel>();
            foreach (var compEvent in compilationEvents)
            {
                DocumentViewModel docVM = Caches.Instance.GetDocumentViewModel(compEvent.SourceFile);
                BaseNodeViewModel baseNodeModel = null;
                if (docVM != null)
                {
                    // The node is looked up by the path recorded in the event.
                    baseNodeModel = docVM.FindBaseNodeViewModelFromOwnedNodeDeep(compEvent.SourceNodePath);
                    if (!docViewModels.Contains(docVM))
                    {
                        docViewModels.Add(docVM);
                    }
                }

                this.compilationResults.Add(new CompilationEventPlusNode(compEvent, baseNodeModel));
            }

            // Removes duplicate CompilationEventPlusNodes that have the same SourceFile
            this.compilationResults = this.compilationResults.Distinct(new DistinctCompilationEventComparer()).ToList();
            return docViewModels;
        }

        // WARNING: Do not put UI prompts inside of this function, the entire command must execute on a separate thread
        private RTS.CompilationEvent[] UpdateCompilationEventsModelName(
            DocumentViewModel model,
            RTS.CompilationEvent[] compilationEvents)
        {
            // The same name used for keys elsewhere: the file path, or the display name when there
            // is none.
            string modelName;
            if (string.IsNullOrEmpty(model.DocumentFilePath))
            {
                modelName = model.DisplayName;
            }
            else
            {
                modelName = model.DocumentFilePath;
            }

            // The events are changed in place, and the same array is returned.
            foreach (var compEvent in compilationEvents)
            {
                if (string.IsNullOrEmpty(compEvent.SourceFile))
                {
                    compEvent.SetSourceFile(modelName);
                }
            }

            return compilationEvents;
        }

        private bool CheckLicense()
        {
            // Every CanExecute that requires a license calls this, so the license is checked again
            // on each query.
            return LicenseUtilities.HaveLicense(LicenseType.StimulusGenerationSpe);
        }

        /// <summary>
        /// Closes every document, or every document except the current one when except4Active is
        /// true. For example, with three documents of which two are unsaved, one of them current,
        /// except4Active gives a count of 1 and the prompt says one document.
        /// </summary>
        private void CloseAllDocuments(bool except4Active)
        {
            int cnt;
            if (except4Active)
            {
                cnt = this.DocumentsFull.Count(doc => doc.UnsavedChanges && doc != this.CurrentDocument);
            }
            else
            {
                cnt = this.DocumentsFull.Count(doc => doc.UnsavedChanges);
            }

            if (cnt > 0)
            {
                MessageDialog msgDialog = new MessageDialog()
                {
                    MainText = string.Format(this.ResXSaveAllUnsavedDocumentsPrompt, cnt)
                };
                switch (msgDialog.Show(UIUtilities.K_SaveAllDoNotSaveCancel))
                {
                    // Yes saves every document in the list, including unchanged ones and, with
                    // except4Active, the current one. It stops at the first document that still
                    // has changes, and then closes nothing.
                    case MsgDialogResults.Yes:
                        bool success = true;
                        foreach (var doc in this.DocumentsFull)
                        {
                            doc.SaveCommand.Execute(null);
                            if (doc.UnsavedChanges)
                            {
                                success = false;
                                break;
                            }
                        }

                        if (success)
                        {
                            // Iterates over a snapshot, because RemoveDocumentHelper removes items
                            // from the live collection.
                            foreach (var removeDoc in this.DocumentsFull.ToArray())
                            {
                                if (!except4Active || this.CurrentDocument != removeDoc)
                                {
                                    this.RemoveDocumentHelper(removeDoc, true);
                                }
                            }
                        }

                        break;
                    case MsgDialogResults.No:
                        // No closes the documents without saving, so their unsaved changes are
                        // discarded.
                        foreach (var removeDoc in this.DocumentsFull.ToArray())
                        {
                            if (!except4Active || this.CurrentDocument != removeDoc)
                            {
                                this.RemoveDocumentHelper(removeDoc, true);
                            }
                        }

                        break;
                    case MsgDialogResults.Cancel:
                        break;
                }
            }
            else
            {
                // When nothing is unsaved, the documents close without a prompt.
                foreach (var removeDoc in this.DocumentsFull.ToArray())
                {
                    if (!except4Active || this.CurrentDocument != removeDoc)
                    {
                        this.RemoveDocumentHelper(removeDoc, true);
                    }
                }
            }
        }

        /// <summary>
        /// Appends "_1", "_2", and so on until no reference of the current sequence has that alias.
        /// For example, if "A" and "A_1" are taken, the result is "A_2". Works only when the
        /// current document is a sequence; otherwise it throws.
        /// </summary>
        private string FindUnusedSequenceAlias(string suggestedAlias)
        {
            if (this.CurrentDocument is StimulusDocumentViewModel)
            {
                ReadOnlyObservableCollection<RTS.BaseNode> aliasCollection = (this.CurrentDocument.OwnedBaseNode as RTS.RealTimeSequence).References.Children;
                string baseAlias = suggestedAlias;
                int cnt = 0;
                bool uniqueName = true;
                do
                {
                    uniqueName = true;
                    if (cnt > 0)
                    {
                        suggestedAlias = baseAlias + "_" + cnt.ToString();
                    }

                    // The scan restarts from the first reference after each rename, so an alias
                    // found earlier in the list is checked again.
                    foreach (RTS.BaseNode baseNodeModel in aliasCollection)
                    {
                        if (((RTS.Reference)baseNodeModel).Alias == suggestedAlias)
                        {
                            cnt++;
                            uniqueName = false;
                            break;
                        }
                    }
                }
                while (!uniqueName);

                return suggestedAlias;
            }
            else
            {
                throw new Exception("INTERNAL: This function cannot be used for StimulusDocumentViewModel");
            }
        }

        private void OpenDocumentDialog(bool openFromTemplate, bool? isSequence)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.CheckFileExists = true;
            openFileDialog.CheckPathExists = true;
            openFileDialog.Multiselect = true;

            if (openFromTemplate)
            {
                // Format slots: {0} generic type name, {1} "template", {2} sequence type, {3}
                // sequence extension, {4} profile type, {5} profile extension. The three filters
                // that result are both types, sequences only and profiles only.
                openFileDialog.Filter = string.Format(
                    "{0} {1} (*.{3},*.{5})|*.{3};*.{5}|{2} {1} (*.{3})|*.{3}|{4} {1} (*.{5})|*.{5}",
                    this.ResXGenericTestDocumentTypeName,
                    this.ResXTemplate,
                    StimulusDocumentViewModel.StimulusDocumentTypeName,
                    "nivsseqt",
                    StimulusProfileDocumentViewModel.StimulusProfileDocumentTypeName,
                    "nivsstimproft");
            }
            else
            {
                // Same three filters as above, built for ordinary documents: {1} is "document" and
                // the extensions have no trailing t.
                openFileDialog.Filter = string.Format(
                    "{0} {1} (*.{3},*.{5})|*.{3};*.{5}|{2} {1} (*.{3})|*.{3}|{4} {1} (*.{5})|*.{5}",
                    this.ResXGenericTestDocumentTypeName,
                    this.ResXDocument,
                    StimulusDocumentViewModel.StimulusDocumentTypeName,
                    "nivsseq",
                    StimulusProfileDocumentViewModel.StimulusProfileDocumentTypeName,
                    "nivsstimprof");
            }

            // FilterIndex is 1-based: 1 selects the combined filter, 2 sequences and 3 profiles.
            if (isSequence == null)
            {
                openFileDialog.FilterIndex = 1;
                openFileDialog.InitialDirectory = SPEOptions.Instance.MostRecentFolder;
            }
            else
            {
                if (isSequence == true)
                {
                    openFileDialog.FilterIndex = 2;
                    openFileDialog.InitialDirectory = SPEOptions.Instance.MostRecentSequenceTemplateFolder;
                }
                else // StimulusProfile
                {
                    openFileDialog.FilterIndex = 3;
                    openFileDialog.InitialDirectory = SPEOptions.Instance.MostRecentStimulusProfileTemplateFolder;
                }
            }

            if (openFileDialog.ShowDialog() == true)
            {
                // Each selected file is opened in turn. A failure shows its own dialog and the
                // remaining files are still opened.
                foreach (var sFile in openFileDialog.FileNames)
                {
                    this.OpenDocumentHelper(openFromTemplate, sFile);
                }
            }
        }

        // Helper function for closing and removing documents
        // expects the document to requre to have the UnsavedChanges set to false
        private void RemoveDocumentHelper(
            DocumentViewModel documentToRemove,
            bool closeDocument)
        {
            // Removed from the list before the cache release, so the cache is given the list
            // without this document.
            this.DocumentsFull.Remove(documentToRemove);
            // A document of any other type is only removed from the list.
            if (documentToRemove is StimulusDocumentViewModel)
            {
                Caches.Instance.Stimulus.ReleaseDocument(documentToRemove, closeDocument, this.DocumentsFull);
            }
            else if (documentToRemove is StimulusProfileDocumentViewModel)
            {
                Caches.Instance.StimulusProfile.ReleaseDocument(documentToRemove, closeDocument, this.DocumentsFull);
            }
        }

        #region RunWorker Handlers
        private void RunCommandExecuted_CompileCommandComplete(object sender, CompileCommandCompleteEventArgs e)
        {
            // Removes itself first, so a later compile does not start this profile again.
            this.CompileCommandComplete -= this.RunCommandExecuted_CompileCommandComplete;
            if (e.StimulusProfileCanExecute)
            {
                e.StimulusProfileDocumentViewModel.Run();
            }
            else
            {
                // Reset play button
                e.StimulusProfileDocumentViewModel.RunStatus = false;
            }
        }

        /// <summary>
        /// Runs on a worker thread and only collects results. RunWorkerCompleted publishes them.
        /// </summary>
        private void CompileCommandExecuted_DoWork(object sender, DoWorkEventArgs e)
        {
            // Set only by the compile of the requested profile, so errors in other open documents
            // do not change it. For example, a clean profile plus one unrelated sequence with an
            // error still reports true.
            bool canExecute = false;
            CompileCommandDoWorkArgs args = (CompileCommandDoWorkArgs)e.Argument;
            try
            {
                Dictionary<string, RTS.RealTimeSequence> loadedSequences = new Dictionary<string, RTS.RealTimeSequence>();

                // Clone sequences here to make sure edits cannot happen during run time and the invoked delegate order 
                // does not matter in the Tracking and GlobalDocumentViewModel classes
                foreach (KeyValuePair<string, RTS.RealTimeSequence> seqKeyVal in this.GetAllSequencesFromLoadedDocuments())
                {
                    // The clones are what gets compiled, so the open documents' sequences are not
                    // handed to the compiler.
                    loadedSequences.Add(seqKeyVal.Key, new RTS.RealTimeSequence(seqKeyVal.Value));
                }

                // Work list of pending documents. Each InternalCompile call removes what it
                // handled, and the loop ends when the list is empty. For example, for profile P
                // calling S1, with S1 and S2 also open, P's compile removes P and S1, and the loop
                // then compiles S2.
                List<DocumentViewModel> allDocumentsToBeCompiled = this.documentsFull.ToList();
                if (args.StimulusProfileDocumentViewModel != null)
                {
                    // compile the stimulus profile model and its children
                    // also handles sequences refferenced by the stimulus profile model that are not loaded in the editor
                    canExecute = this.InternalCompileStimulusProfile(args.StimulusProfileDocumentViewModel, loadedSequences, ref allDocumentsToBeCompiled);
                }

                // compile the remaining loaded documents
                while (allDocumentsToBeCompiled.Count != 0)
                {
                    DocumentViewModel firstDoc = allDocumentsToBeCompiled.First();
                    // Any other stimulus profile is compiled along with its called sequences; its
                    // result is ignored.
                    if (firstDoc is StimulusProfileDocumentViewModel)
                    {
                        this.InternalCompileStimulusProfile(firstDoc as StimulusProfileDocumentViewModel, loadedSequences, ref allDocumentsToBeCompiled);
                    }
                    else
                    {
                        // Any other document is a sequence: its copy in loadedSequences is
                        // compiled, found by the key GetAllSequencesFromLoadedDocuments gave it
                        // (path, or display name when unsaved), so an unsaved sequence has a key.
                        RTS.RealTimeSequence realTimeSeq = loadedSequences[string.IsNullOrEmpty(firstDoc.DocumentFilePath) ? firstDoc.DisplayName : firstDoc.DocumentFilePath];
                        this.InternalCompileSequence(realTimeSeq, loadedSequences, ref allDocumentsToBeCompiled);
                    }
                }
            }
            catch (Exception ex)
            {
                Debugging.Print2Screen(string.Format("Compilation exception: {0}", ex.Message));
                canExecute = false;
            }

            // RunWorkerCompleted reads this. DoWork handles every exception, so Result is always
            // set.
            e.Result = new CompileCommandCompleteEventArgs(canExecute, args.StimulusProfileDocumentViewModel);
        }

        /// <summary>
        /// BackgroundWorker raises this on the context that called RunWorkerAsync. It notifies
        /// about the results, hides the busy state, then tells subscribers whether the profile may
        /// run.
        /// </summary>
        private void CompileCommandExecute_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            this.NotifyPropertyChanged("CompilationResults");
            this.ShowBusyErrorWarningsDialog = false;
            SPEOptions.Instance.BusyCursor = false;

            // Fire the event for  a stimulus profile compilation result
            var handler = this.CompileCommandComplete;
            if (handler != null)
            {
                // The handler is copied to a local first, so a handler that unsubscribes itself
                // does not affect this call.
                handler(this, (CompileCommandCompleteEventArgs)e.Result);
            }
        }
        #endregion

        /// <summary>
        /// Raises PropertyChanged with the given name. Callers pass the property names as literal
        /// strings.
        /// </summary>
        private void NotifyPropertyChanged(string info)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        /// <summary>
        /// Carries the profile to compile into DoWork. A null profile compiles only the open
        /// documents.
        /// </summary>
        private class CompileCommandDoWorkArgs
        {
            public CompileCommandDoWorkArgs(StimulusProfileDocumentViewModel stimulusProfileDocumentViewModel)
            {
                this.StimulusProfileDocumentViewModel = stimulusProfileDocumentViewModel;
            }

            public StimulusProfileDocumentViewModel StimulusProfileDocumentViewModel { get; set; }
        }

        /// <summary>
        /// Compile outcome passed to CompileCommandComplete: whether the profile may run, and which
        /// profile it was.
        /// </summary>
        private class CompileCommandCompleteEventArgs : EventArgs
        {
            public CompileCommandCompleteEventArgs(bool canExecute, StimulusProfileDocumentViewModel stimulusProfileDocumentViewModel)
            {
                this.StimulusProfileCanExecute = canExecute;
                this.StimulusProfileDocumentViewModel = stimulusProfileDocumentViewModel;
            }

            public bool StimulusProfileCanExecute { get; set; }

            public StimulusProfileDocumentViewModel StimulusProfileDocumentViewModel { get; set; }
        }
    }
}

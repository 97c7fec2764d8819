/*
 * Abstract base for document view models, extended for real-time sequences and stimulus profiles.
 * It holds the file path, the unsaved-changes flag, run, pause and closed states, and the set of
 * selected nodes. The displayed name comes from the file name, or from a generated "Untitled" name
 * when there is no path, plus an asterisk when there are unsaved changes. Saving without a path
 * goes to a save-as dialog, which calls the subclass's SaveDocument(path) and then records the
 * chosen path. Selection lives in SelectedNodes; SingleSelectedNode reads it, its setter replaces
 * it, and every change to the collection raises a SingleSelectedNode notification.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using System.Windows.Input;
using NationalInstruments.VeriStand.CommonUI;
using NationalInstruments.VeriStand.Internal;
using NationalInstruments.VeriStand.RealTimeSequenceDefinitionApi;
using NationalInstruments.VeriStand.StimulusProfileDefinitionApi;

namespace NationalInstruments.VeriStand.StimulusEditor
{
    /// <summary>
    ///     A Base class for building specific Document View Models
    /// </summary>
    public abstract class DocumentViewModel : BaseNodeViewModel, IDocumentTitle, INotifyPropertyChanged
    {
        #region Private Fields
        
        /// <summary>
        /// {0} is filled with the running count and {1} with the subclass's file extension.
        /// </summary>
        private const string KUnsavedFilename = "Untitled {0}.{1}";
        private const string KSaveAsDlgTitlePattern = "Save {0} As...";
        /// <summary>
        /// Gives a dialog filter of the form "TypeName |*.ext".
        /// </summary>
        private const string KSaveFileFilterPattern = "{0} |*.{1}";
        /// <summary>
        /// Static, so the count is shared by every document instance and each generated untitled
        /// name gets a new number.
        /// </summary>
        private static int unsavedCount;
        private bool unsavedChanges;
        private string documentFilePath;
        /// <summary>
        /// Set only by GenerateUnsavedName; FileName falls back to it when the path has no file
        /// name.
        /// </summary>
        private string unsavedName;
        private DelegateCommand saveCommand;
        private DelegateCommand saveAsCommand;
        private bool runStatus;
        private bool pauseStatus;
        private bool isDocumentClosed;

        #endregion

        #region Delegate and Events
        public delegate void BaseNodeViewModelHasBeenCreatedChangedEventHandler(object sender, BaseNodeViewModelChangedEventArgs e);
        public event BaseNodeViewModelHasBeenCreatedChangedEventHandler BaseNodeViewModelHasBeenCreatedEvent;
        #endregion

        #region Constructor

        /// <summary>
        /// SelectedNodes must exist before the last line, whose SingleSelectedNode setter clears
        /// the selection and adds to it.
        /// </summary>
        protected DocumentViewModel(BaseNode ownedDocument)
            : base(null, ownedDocument)
        {
            this.SelectedNodes = new ObservableCollection<BaseNodeViewModel>();
            this.SelectedNodes.CollectionChanged += SelectedNodes_CollectionChanged;
            this.Document.SingleSelectedNode = this;
        }

        #endregion

        #region Public Properties

        public bool IsDocumentClosed
        {
            get { return this.isDocumentClosed; }
            set
            {
                // Notifies on every set, even when the value is unchanged; RunStatus and
                // PauseStatus below behave the same way.
                this.isDocumentClosed = value;
                this.NotifyPropertyChanged("IsDocumentClosed");
            }
        }

        public bool RunStatus
        {
            get { return this.runStatus; }
            set
            {
                this.runStatus = value;
                this.NotifyPropertyChanged("RunStatus");
            }
        }

        public bool PauseStatus
        {
            get { return this.pauseStatus; }
            set
            {
                this.pauseStatus = value;
                this.NotifyPropertyChanged("PauseStatus");
            }
        }

        public bool UnsavedChanges
        {
            get { return this.unsavedChanges; }
            // Notifies only on a change. Outside subclasses the flag can only be raised, through
            // SetUnsavedChanges.
            protected set
            {
                if (this.unsavedChanges != value)
                {
                    this.unsavedChanges = value;
                    this.NotifyPropertyChanged("UnsavedChanges");
                }
            }
        }

        public string DocumentFilePath
        {
            get { return this.documentFilePath; }
            set
            {
                // Changing the path to null or empty generates a new untitled name first, so the
                // notification below carries the new FileName. Because the setter acts only on a
                // change, setting null while the path is already null generates nothing.
                if (this.documentFilePath != value)
                {
                    this.documentFilePath = value;
                    if (string.IsNullOrEmpty(value))
                    {
                        this.GenerateUnsavedName();
                    }
                    this.NotifyPropertyChanged("DocumentFilePath");
                }
            }
        }

        public bool HasValidLicense
        {
            get
            {
                // The license is checked again on every read; nothing is cached.
                return LicenseUtilities.HaveLicense(LicenseType.StimulusProfileEditor);
            }
        }

        //
        // Summary:
        //     Gets the file name portion of the documents file path.
        [PropertyUsage("DocumentFilePath")]
        public string FileName
        {
            get
            {
                // For a path such as C:\data\Test.ext this gives "Test.ext". A null or empty path
                // gives an empty result, which falls back to the untitled name.
                var fileName = Path.GetFileName(this.DocumentFilePath);
                if (string.IsNullOrEmpty(fileName))
                {
                    fileName = this.unsavedName;
                }
                return fileName;
            }
        }

        [PropertyUsage("FileName")]
        [PropertyUsage("UnsavedChanges")]
        public override string DisplayName
        {
            get
            {
                // With unsaved changes, "Test.ext" is displayed as "Test.ext*".
                if (this.UnsavedChanges)
                {
                    return string.Format(CultureInfo.CurrentCulture, "{0}*", this.FileName);
                }
                return this.FileName;
            }
        }

        [PropertyUsage("DisplayName")]
        public string Title
        {
            get { return this.DisplayName; }
        }

        public ICommand SaveCommand
        {
            get
            {
                // Created on first use; Dispose sets the field to null, so a read after Dispose
                // creates a new command. SaveAsCommand follows the same pattern.
                return this.saveCommand ??
                       (this.saveCommand = new DelegateCommand((cmdParam) => { this.SaveDocument(); }));
            }
        }

        public ICommand SaveAsCommand
        {
            get
            {
                return this.saveAsCommand ??
                       (this.saveAsCommand = new DelegateCommand((cmdParam) => { this.PromptSaveDocumentAs(); }));
            }
        }

        public BaseNodeViewModel SingleSelectedNode
        {
            get 
            {
                // Returns null for both no selection and several selected nodes, and returns the
                // node only when exactly one is selected.
                if (this.SelectedNodes == null || this.SelectedNodes.Count > 1 || this.SelectedNodes.Count == 0) return null;

                return this.SelectedNodes[0];
            }

            // Deselects everything, marks the given node selected, and adds it through
            // UpdateSelectedNodes, which adds it only because its flag has just been set to true.
            set
            {
                // This end up coming from the Controller being notified of ActiveDocument changes, we want to define ourselves as the sole selected node.
                // We need to deselect everything else.
                
                this.Document.DeselectAllNodes();

                // set the single property
                value.IsSelectedCustomBaseNodeViewModel = true;

                // Manually update the selected nodes collection
                this.UpdateSelectedNodes(value);
                // Raised in addition to the notifications that SelectedNodes_CollectionChanged
                // sends for the Clear and Add above.
                this.NotifyPropertyChanged("SingleSelectedNode");
            }
        }

        internal ObservableCollection<BaseNodeViewModel> SelectedNodes { get; private set; }

        /// <summary>
        /// This method will let you know if more than one item is selected. Useful for determining selection context.
        /// </summary>
        internal bool MultipleItemsSelected
        {
            get
            {
                return SelectedNodes.Count > 1;
            }
        }

        /// <summary>
        /// Cleared, and its node deselected, by DeselectAllNodes when resetMostRecentSelectedNode
        /// is true.
        /// </summary>
        internal BaseNodeViewModel MostRecentSelectedNode { get; set; }
        #endregion

        #region Public Methods

        /// <summary>
        /// Chooses the subclass by the runtime type of the root node; any other root type throws
        /// NotImplementedException.
        /// </summary>
        public static DocumentViewModel CreateViewModel(RootNode node)
        {
            if (node is RealTimeSequence)
            {
                        return StimulusDocumentViewModel.CreateViewModel((RealTimeSequence)node);
            }

            if (node is StimulusProfile)
            {
                return StimulusProfileDocumentViewModel.CreateViewModel((StimulusProfile)node);
            }

            throw new NotImplementedException("Type of Root Node not supported");
        }

        public abstract string DocumentTypeName { get; }

        protected abstract string DocumentFileExtension { get; }

        public void SetUnsavedChanges()
        {
            this.UnsavedChanges = true;
        }

        public abstract void SaveDocument(string fileNamePath);

        /// <summary>
        /// An empty path sends the user to the save-as dialog; otherwise the document is saved in
        /// place.
        /// </summary>
        public void SaveDocument()
        {
            if (string.IsNullOrEmpty(this.DocumentFilePath))
            {
                this.PromptSaveDocumentAs();
            }
            else
            {
                this.SaveDocument(this.DocumentFilePath);
            }
        }

        public void PromptSaveDocumentAs()
        {
            // Uses the Windows Forms dialog, so the result is compared with DialogResult.OK; the
            // using block disposes the dialog.
            using (SaveFileDialog dlg = new SaveFileDialog())
            {
                // Prefilled with the current path, which is null or empty for a document that has
                // never been saved.
                dlg.FileName = this.DocumentFilePath;
                dlg.Title = string.Format(CultureInfo.CurrentCulture, KSaveAsDlgTitlePattern, this.DocumentTypeName);
                dlg.DefaultExt = "." + this.DocumentFileExtension;
                dlg.Filter = this.FileFilter;
                dlg.CheckFileExists = false;
                dlg.DereferenceLinks = true;
                dlg.ValidateNames = true;
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    this.SaveDocument(dlg.FileName);
                    // Set after the save succeeds, so an exception from SaveDocument leaves the
                    // old path in place.
                    this.DocumentFilePath = dlg.FileName;
                }
            }
        }

        public override void Dispose()
        {
            this.saveAsCommand = null;
            this.saveCommand = null;
            // Closed is set, and its notification raised, before the base Dispose runs.
            this.IsDocumentClosed = true;
            base.Dispose();
        }

        /// <summary>
        /// Notifies out that a BaseNodeViewModel has been created
        /// </summary>
        /// <param name="viewModel">Newly created BaseNode</param>
        internal void NewBaseNodeViewModelAddedEvent(BaseNodeViewModel viewModel)
        {
            // This will pass up the info to the Controller which should handle the routing of it as needed.
            if (this.BaseNodeViewModelHasBeenCreatedEvent != null)
            {
                // Raised only when there are subscribers; the sender is this document.
                this.BaseNodeViewModelHasBeenCreatedEvent(this, new BaseNodeViewModelChangedEventArgs(viewModel));
            }
        }
        #endregion

        #region Internal Methods

        /// <summary>
        /// Brings the collection in line with the node's selected flag: a selected node is added
        /// once, since IndexOf prevents duplicates, and a deselected node is removed. A null node
        /// is ignored.
        /// </summary>
        internal virtual void UpdateSelectedNodes(BaseNodeViewModel viewModel)
        {
            if (viewModel != null)
            {
                int index = this.SelectedNodes.IndexOf(viewModel);

                if (viewModel.IsSelectedCustomBaseNodeViewModel && index == -1)
                {
                    this.SelectedNodes.Add(viewModel);
                }
                else if (!viewModel.IsSelectedCustomBaseNodeViewModel && index >= 0)
                {
                    this.SelectedNodes.RemoveAt(index);
                }
            }
        }

        /// <summary>
        /// Usually used by Document Level Objects to deselect all items and notify them without propigating the event.
        /// </summary>
        internal void DeselectAllNodes()
        {
            this.DeselectAllNodes(true);
        }

        /// <summary>
        /// Each selected node is deselected before the collection is cleared.
        /// MostRecentSelectedNode is deselected separately, because it may not be in the
        /// collection.
        /// </summary>
        internal void DeselectAllNodes(bool resetMostRecentSelectedNode)
        {
            foreach (BaseNodeViewModel baseNodeViewModel in this.SelectedNodes)
            {
                baseNodeViewModel.DeselectItemWithoutTriggeringTheReevaluationOfSelectedNodes();
            }

            this.SelectedNodes.Clear();

            if (resetMostRecentSelectedNode && this.MostRecentSelectedNode != null)
            {
                this.MostRecentSelectedNode.DeselectItemWithoutTriggeringTheReevaluationOfSelectedNodes();
                this.MostRecentSelectedNode = null;
            }
        }

        #endregion

        #region Protected Methods

        protected void GenerateUnsavedName()
        {
            this.unsavedName = DocumentViewModel.GetNextUnsavedName(this.DocumentFileExtension);
        }

        #endregion

        #region Private Methods

        private static string GetNextUnsavedName(string documentExtension)
        {
            // The prefix increment means the first name uses 1: a count of 0 becomes "Untitled 1."
            // followed by the extension.
            return string.Format(CultureInfo.CurrentCulture, KUnsavedFilename, ++DocumentViewModel.unsavedCount, documentExtension);
        }

        private void SelectedNodes_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Any add, remove or clear can change the single-selection result, so each one raises
            // a notification for it.
            this.NotifyPropertyChanged("SingleSelectedNode");
        }
        #endregion

        #region Protected Properties

        protected string FileFilter
        {
            get
            {
                // For example, a type name T and extension e give "T |*.e".
                return string.Format(CultureInfo.CurrentCulture, KSaveFileFilterPattern, this.DocumentTypeName, this.DocumentFileExtension);
            }
        }

        /// <summary>
        /// Method used to update the InstructionLineNumber property in all BaseNodeViewModels when the ActiveNode has changed.
        /// </summary>
        internal abstract void UpdateInstructionLineNumberOfAllBaseNodeViewModels();
        #endregion
    }

}

/*
 * Shows one of two palettes, sequences or stimulus profiles, depending on the type of the bound
 * Document, and provides drag data, double-click insertion and file commands for the visible
 * palette. The constructor takes both palette roots from a BuiltInPaletteModel, wires the same
 * drag and double-click handlers to both viewers, then reloads the palettes. Setting Document runs
 * DocumentChanged, which records the visible palette's root in currentRootFolder and its type name
 * in paletteTypeName. Saving and loading read those two fields, so they do nothing, or pass a null
 * type name, until a document of a known type is set. In DEBUG builds, typing E, D, I, T feeds a
 * SequenceChecker that toggles edit mode.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;
using NationalInstruments.VeriStand.CommonUI;
using NationalInstruments.VeriStand.RealTimeSequenceDefinitionApi;
using System.ComponentModel;
using System.Diagnostics;

namespace NationalInstruments.VeriStand.StimulusEditor
{
    /// <summary>
    /// Interaction logic for BuiltInPaletteViewer.xaml
    /// </summary>
    public partial class BuiltInPaletteViewer : UserControl, INotifyPropertyChanged
    {
        #region Fields

        /// <summary>
        /// Dialog settings shared by PromptSaveDocumentAs and LoadDocument; DefaultExt keeps its
        /// leading dot, and the filter matches the same extension.
        /// </summary>
        const string KSaveDefaultFileName = "Builtin_Palette_Current";
        const string KSaveSaveAsDialogTitle = "Save Palette As...";
        const string KSaveOpenDialogTitle = "Open Palette...";
        const string KSaveDotDefaultExtension = ".nivspal";
        const string KSaveFileFilter = "Palette (.nivspal)|*.nivspal";

        /// <summary>
        /// Type names passed to the model's GetCurrentPaletteFilePath by the SaveAsCurrent command;
        /// DocumentChanged picks one of them per document type.
        /// </summary>
        const string KSequenceBaseName = "Sequence";
        const string KStimulusProfileBaseName = "StimulusProfile";

        /// <summary>
        /// Starts false, which matches the edit section being collapsed in the constructor.
        /// </summary>
        private bool isEditMode = false;
        private DelegateCommand fileCommand;
        private string paletteTypeName;
        /// <summary>
        /// Set by DocumentChanged and replaced by LoadDocument(string); while it is null,
        /// SaveDocument and LoadDocument(string) return without doing anything.
        /// </summary>
        private PaletteRoot currentRootFolder;
        private BuiltInPaletteModel paletteModel;

        #region Konami Code Check

        /// <summary>
        /// Created on the first key press in CheckForEditStateChange, so it only ever exists in
        /// DEBUG builds, where that method's calls are compiled in.
        /// </summary>
        private SequenceChecker<Key> editModeChecker;

        #endregion

        #region DependencyProperties

        /// <summary>
        /// Defaults to null; every change of the value runs DocumentChanged, which switches the
        /// visible palette.
        /// </summary>
        public static readonly DependencyProperty DocumentProperty = DependencyProperty.Register(
            "Document", typeof(DocumentViewModel), typeof(BuiltInPaletteViewer),
            new UIPropertyMetadata(null, DocumentChanged));

        #endregion

        #endregion

        #region Constructor

        public BuiltInPaletteViewer()
        {
            // Must run first, because the lines after it use the named UI_ elements that it
            // creates.
            this.InitializeComponent();
            
            this.paletteModel = new BuiltInPaletteModel();
            // The root is stored in the viewer itself, because the property setter writes to the
            // viewer's PaletteRoot; both roots are assigned before ReloadPalettes runs.
            this.SequenceRootFolder = this.paletteModel.SequenceRootFolder;
            this.UI_Sequence_PaletteViewer.AddDragDataHandler = AddDragData;

            this.StimulusProfileRootFolder = this.paletteModel.StimulusProfileRootFolder;
            this.UI_StimulusProfile_PaletteViewer.AddDragDataHandler = AddDragData;
            // Both viewers share one handler, which appends the item to whichever document is
            // bound.
            this.UI_Sequence_PaletteViewer.ItemDoubleClicked += ItemDoubleClicked;
            this.UI_StimulusProfile_PaletteViewer.ItemDoubleClicked += ItemDoubleClicked;
            this.paletteModel.ReloadPalettes();
            // Bindings inside the dock panel, such as FileCommand and IsEditMode, resolve against
            // this control.
            this.UI_MainDockPanel.DataContext = this;

            this.UI_EditSection.Visibility = Visibility.Collapsed;

            // Stays until DocumentChanged receives a non-null document and clears the background.
            this.UI_Grid.Background = VisualBrushUtilities.NoDocumentSelected;

        }

        #endregion

        #region Commands

        public ICommand FileCommand
        {
            get
            {
                // Created on first read and cached, so every binding gets the same command
                // instance.
                return this.fileCommand ??
                       (this.fileCommand = new DelegateCommand((cmdParam) => { this.FileCommandHandler(cmdParam); }));
            }
        }

        #endregion

        #region NotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Public Properties

        public bool IsEditMode
        {
            get { return this.isEditMode; }
            // Acts only on a real change. It sets Editable on both viewers and shows or collapses
            // the edit section together, then raises the notification.
            set
            {
                if (this.isEditMode != value)
                {
                    this.isEditMode = value;
                    this.UI_Sequence_PaletteViewer.Editable = this.isEditMode;
                    this.UI_StimulusProfile_PaletteViewer.Editable = this.isEditMode;
                    if(this.isEditMode)
                    {
                        this.UI_EditSection.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        this.UI_EditSection.Visibility = Visibility.Collapsed;
                    }
                    this.NotifyPropertyChanged("IsEditMode");
                }
            }
        }

        public DocumentViewModel Document
        {
            get { return (DocumentViewModel)this.GetValue(DocumentProperty); }
            set { this.SetValue(DocumentProperty, value); }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Null hides both viewers, clears the root and type name, and restores the no-document
        /// background. A StimulusDocumentViewModel shows the sequence palette, and a
        /// StimulusProfileDocumentViewModel shows the profile palette. Any other document type
        /// leaves the visibility and fields as they were, but still clears the background.
        /// </summary>
        private static void DocumentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var paletteViewer = (BuiltInPaletteViewer)d;
            var document = e.NewValue as DocumentViewModel;
            if (document == null)
            {
                paletteViewer.UI_Sequence_PaletteViewer.Visibility = Visibility.Hidden;
                paletteViewer.UI_StimulusProfile_PaletteViewer.Visibility = Visibility.Hidden;

                paletteViewer.currentRootFolder = null;
                paletteViewer.paletteTypeName = null;
                paletteViewer.UI_Grid.Background = VisualBrushUtilities.NoDocumentSelected;
            }
            else
            {
                if (document is StimulusDocumentViewModel)
                {
                    paletteViewer.UI_Sequence_PaletteViewer.Visibility = Visibility.Visible;
                    paletteViewer.UI_StimulusProfile_PaletteViewer.Visibility = Visibility.Hidden;

                    paletteViewer.currentRootFolder = paletteViewer.SequenceRootFolder;
                    paletteViewer.paletteTypeName = KSequenceBaseName;
                }
                else if (document is StimulusProfileDocumentViewModel)
                {
                    paletteViewer.UI_Sequence_PaletteViewer.Visibility = Visibility.Hidden;
                    paletteViewer.UI_StimulusProfile_PaletteViewer.Visibility = Visibility.Visible;

                    paletteViewer.currentRootFolder = paletteViewer.StimulusProfileRootFolder;
                    paletteViewer.paletteTypeName = KStimulusProfileBaseName;
                }

                paletteViewer.UI_Grid.Background = null;
            }
        }

        /// <summary>
        /// Does nothing when no handler is subscribed.
        /// </summary>
        private void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        /// <summary>
        /// Only BaseNode items are added to the drag data, keyed by the BaseNode type; any other
        /// item leaves dataObject unchanged.
        /// </summary>
        private void AddDragData(DataObject dataObject, object item)
        {
            if(item is BaseNode)
            {
                dataObject.SetData(typeof(BaseNode), item);
            }
        }

        /// <summary>
        /// A double-clicked item goes in as the last child of the document's selected node, where a
        /// drop on that node could append it.
        /// </summary>
        private void ItemDoubleClicked(object item)
        {
            // Insertion needs all of these: a BaseNode item, exactly one selected node
            // (SingleSelectedNode is null for none or several), a document that is not running, a
            // target that is not a GenericViewModel, and Append among the target's valid drop
            // effects.
            BaseNode node = item as BaseNode;
            BaseNodeViewModel target = this.Document == null ? null : this.Document.SingleSelectedNode;
            DragDropEffects preferredEffect;
            if (node != null && target != null && !this.Document.RunStatus && !(target is GenericViewModel)
                && (target.DetermineValidDropEffects(node, out preferredEffect) & DropEffects.Append) == DropEffects.Append)
            {
                // A clone is inserted, so the palette keeps its own item and the document gets a
                // separate copy.
                target.InsertNode((BaseNode)node.Clone(), DropEffects.Append);
            }
        }

        /// <summary>
        /// Any parameter that is not one of these strings, including a non-string or null, matches
        /// no case and does nothing.
        /// </summary>
        private void FileCommandHandler(object param)
        {
            string argOperation = param as string;
            switch( argOperation)
            {
                case "SaveAs":
                    this.PromptSaveDocumentAs();
                    break;
                case "SaveAsCurrent":
                    // Writes the visible palette to the model's path for the current type name;
                    // SaveDocument ignores the call when no document is bound.
                    this.SaveDocument(this.paletteModel.GetCurrentPaletteFilePath(this.paletteTypeName));
                    break;
                case "Load":
                    this.LoadDocument();
                    break;
                case "LoadCurrent":
                    this.paletteModel.ReloadPalettes();
                    break;
                case "ShowAllAvailableObjects":
                    // Fills both roots, whichever of them is visible at the moment.
                    this.paletteModel.LoadAllAvailableObjects(this.SequenceRootFolder);
                    this.paletteModel.LoadAllAvailableObjects(this.StimulusProfileRootFolder);
                    break;
            }
        }

        /// <summary>
        /// The call is removed in non-DEBUG builds by the Conditional attribute on the target
        /// method, so key presses then never change edit mode.
        /// </summary>
        private void KeyDownEventHandler(object sender, KeyEventArgs e)
        {
            this.CheckForEditStateChange(e);            
        }

        #endregion

        #region Konami Code Handler

        /// <summary>
        /// This handles the Konami code check for switching us into and out of edit mode.
        /// </summary>
        /// <param name="e"></param>
        [Conditional("DEBUG")]
        private void CheckForEditStateChange(KeyEventArgs e)
        {
            if (this.editModeChecker == null)
            {
                var sequence = new[] { Key.E, Key.D, Key.I, Key.T };

                this.editModeChecker = new SequenceChecker<Key>(sequence, (param) =>
                {
                    // Every complete match flips the mode, so typing the sequence a second time
                    // turns edit mode back off.
                    this.IsEditMode = !this.IsEditMode;
                }, null);
            }

            this.editModeChecker.CheckNextKey(e.Key);
        }

        #endregion

        #region SaveLoad
        /// <summary>
        /// Has no backing field and reads and writes the viewer's PaletteRoot directly; the setter
        /// notifies only when the root actually changes.
        /// </summary>
        internal PaletteRoot SequenceRootFolder
        {
            get
            {
                return this.UI_Sequence_PaletteViewer.PaletteRoot;
            }

            set
            {
                if(this.UI_Sequence_PaletteViewer.PaletteRoot != value)
                {
                    this.UI_Sequence_PaletteViewer.PaletteRoot = value;
                    this.NotifyPropertyChanged("SequenceRootFolder");
                }
            }
        }

        internal PaletteRoot StimulusProfileRootFolder
        {
            get
            {
                return this.UI_StimulusProfile_PaletteViewer.PaletteRoot;
            }

            set
            {
                if (this.UI_StimulusProfile_PaletteViewer.PaletteRoot != value)
                {
                    this.UI_StimulusProfile_PaletteViewer.PaletteRoot = value;
                    this.NotifyPropertyChanged("StimulusProfileRootFolder");
                }
            }
        }

        /// <summary>
        /// Writes to whatever path it is given; both the save-as prompt and the SaveAsCurrent
        /// command come through here.
        /// </summary>
        public void SaveDocument(string filePath)
        {
            // With no document open there is no palette to save.
            if (this.currentRootFolder != null)
            {
                this.currentRootFolder.Save(filePath);
            }
        }

        /// <summary>
        /// The Microsoft.Win32 dialog returns a nullable bool, so both a cancel (false) and null
        /// skip the save.
        /// </summary>
        public void PromptSaveDocumentAs()
        {
            SaveFileDialog dlg = new SaveFileDialog();
            dlg.FileName = KSaveDefaultFileName;
            dlg.Title = KSaveSaveAsDialogTitle;
            dlg.DefaultExt = KSaveDotDefaultExtension;
            dlg.Filter = KSaveFileFilter;
            // A name for a file that does not exist yet is allowed, since saving creates it.
            dlg.CheckFileExists = false;
            dlg.DereferenceLinks = true;
            dlg.ValidateNames = true;
            if (dlg.ShowDialog() == true)
            {
                this.SaveDocument(dlg.FileName);
            }
        }

        /// <summary>
        /// With CheckFileExists false, a typed name for a missing file is still passed to
        /// LoadDocument(string).
        /// </summary>
        public void LoadDocument()
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Title = KSaveOpenDialogTitle;
            dlg.DefaultExt = KSaveDotDefaultExtension;
            dlg.Filter = KSaveFileFilter;
            dlg.CheckFileExists = false;
            dlg.DereferenceLinks = true;
            dlg.ValidateNames = true;
            if (dlg.ShowDialog() == true)
            {
                this.LoadDocument(dlg.FileName);
            }
        }

        public void LoadDocument(string fileName)
        {
            // With no document open there is no palette type to load under.
            if (this.currentRootFolder == null)
            {
                return;
            }
            // The new root takes the current root's AllowedPaletteTypes before Load runs. After
            // the swap on the next line, SaveDocument writes this loaded root.
            PaletteRoot loadedRootFolder = new PaletteRoot();
            loadedRootFolder.AllowedPaletteTypes = this.currentRootFolder.AllowedPaletteTypes;
            loadedRootFolder.Load(fileName);
            this.currentRootFolder = loadedRootFolder;
        }
        #endregion
    }
    
    /// <summary>
    /// The Sequence checker will check for a namespaced sequence be performed in the allotted time.
    /// For the konami code, (E,D,I,T), (Edit).
    /// </summary>
    /// <typeparam name="T">Type that is being performed for the checked sequence. Keys, Button Presses, etc.</typeparam>
    class SequenceChecker<T>
    {

        #region Private Fields

        /// <summary>
        /// Tracks the position in the cloned sequence: Current is the next element expected. The
        /// constructor leaves it on the first element, and every reset moves it back there.
        /// </summary>
        private System.Collections.IEnumerator m_Enumerator;

        #endregion

        #region Constructor

        /// <summary>
        /// Rejects a null or empty sequence. It clones the array, so later changes by the caller do
        /// not affect matching, and it advances once so that Current is valid before the first
        /// check.
        /// </summary>
        public SequenceChecker(T[] sequence, Action<object> callback, object parameter)
        {
            if (sequence == null)
            {
                throw new ArgumentNullException("sequence");
            }

            if (sequence.Length == 0)
            {
                throw new ArgumentException("sequence can not be empty", "sequence");
            }

            m_Sequence = ((T[])sequence.Clone());
            m_Callback = callback;
            m_Parameter = parameter;
            m_Enumerator = m_Sequence.GetEnumerator();
            m_Enumerator.MoveNext();

        }

        #endregion

        #region Private Properties

        private T[] m_Sequence { get; set; }
        private Action<object> m_Callback { get; set; }
        private object m_Parameter { get; set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// This will check the key provided against our sequence, If we're at the end of the sequence
        /// we will execute the callback that was provided in the constructor.
        /// </summary>
        /// <param name="key">The key to compare against our sequence.</param>
        /// <returns>True if the sequence is it.Current is equal to the provided key.</returns>
        public bool CheckNextKey(Key key)
        {
            // A match moves to the next element; when there is no next element, the whole sequence
            // has matched, the callback runs, and the position returns to the start. With E, D, I,
            // T, the keys E, D, E, E, D, I, T fire the callback: the second E resets the position,
            // and the third E starts the match again.
            if ((Key)m_Enumerator.Current == key)
            {
                if (!m_Enumerator.MoveNext())
                {
                    if (m_Callback != null)
                    {
                        m_Callback(m_Parameter);
                    }

                    // Reset alone leaves the enumerator before the first element, so MoveNext is
                    // needed to make Current the first element for the next key.
                    m_Enumerator.Reset();
                    m_Enumerator.MoveNext();

                    return true;
                }
            }
            else
            {
                // A mismatched key resets the position but is not tested against the first
                // element, so E, D, E, D, I, T never fires: the second E only resets.
                m_Enumerator.Reset();
                m_Enumerator.MoveNext();
            }

            return false;
        }

        #endregion
    }
}

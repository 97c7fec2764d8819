using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Data;

namespace NationalInstruments.VeriStand.StimulusEditor
{
    public partial class MostRecentFileList : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector
    {
        #region Public Custom Event

        /// <summary>
        /// Delegate declaration for the ItemSelected event.
        /// </summary>
        public delegate void ItemSelected(object sender, CommonUI.FileSelectionChangedEventArgs e);

        /// <summary>
        /// Occurs when the selected item changes.
        /// </summary>
        public event ItemSelected ItemSelectedChanged;

        #endregion

        #region Private Variables

        /// <summary>
        /// Created lazily on first read of ResXResourceManager, so loading the resource files is
        /// skipped until a category or dialog text is needed.
        /// </summary>
        private ResXResourceManager.ResXResourceManager resXResourceManager = null;

        /// <summary>
        /// Gets or sets the string ResX resource manager.
        /// </summary>
        /// <value>
        /// The string ResX resource manager.
        /// </value>
        public ResXResourceManager.ResXResourceManager ResXResourceManager
        {
            get
            {
                // Only builds the manager when none exists; after a set to null, the next read
                // builds a fresh one.
                if (resXResourceManager == null)
                {
                    List<ResXResourceManager.ResXFileInfo> resxFileinfoList = new List<ResXResourceManager.ResXFileInfo>();
                    resxFileinfoList.Add(new ResXResourceManager.ResXFileInfo("Static_Common", false));
                    resxFileinfoList.Add(new ResXResourceManager.ResXFileInfo("Static_StimulusUI", true));
                    // Common strings are listed first and the stimulus UI strings second; the
                    // boolean flags set on each entry differ between the two.
                    resXResourceManager = CommonUI.UIUtilities.CreateResXResourceManager(resxFileinfoList, true);
                }

                return resXResourceManager;
            }
            set
            {
                // Replacing the manager disposes the old one, so a caller must not keep using an
                // instance it has already swapped out.
                if (resXResourceManager != null)
                {
                    resXResourceManager.Dispose();
                }

                resXResourceManager = value;
            }
        }

        #endregion

        #region Dependency

        /// <summary>
        /// The recent files property.
        /// </summary>
        public static readonly System.Windows.DependencyProperty MostRecentFilesProperty =
            System.Windows.DependencyProperty.Register(
            "MostRecentFiles", typeof(string), typeof(MostRecentFileList),
             new System.Windows.UIPropertyMetadata(string.Empty,
               new System.Windows.PropertyChangedCallback(MostRecentFilesChanged)));

        #region Public Members

        /// <summary>
        /// Gets or sets the string that holds the most recent file Path.
        /// </summary>
        public string MostRecentFiles
        {
            get
            {
                return (string)this.GetValue(MostRecentFilesProperty);
            }
            set
            {
                this.SetValue(MostRecentFilesProperty, value);
            }
        }

        #endregion

        #region Private Helpers

        /// <summary>
        /// WPF invokes this static callback for any owner of the property; the cast guard skips
        /// owners that are not this control.
        /// </summary>
        private static void MostRecentFilesChanged(System.Windows.DependencyObject d, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            MostRecentFileList control = d as MostRecentFileList;
            if (control != null)
            {
                // Every change rebuilds the whole list from the new comma-separated string.
                MostRecentFileList.UpdateMostRecentFileList(control, (string)e.NewValue);
            }
        }

        #endregion
        #endregion

        ObservableCollection<MostRecentFile> fileList = new ObservableCollection<MostRecentFile>();
        CommonUI.SortingGrouping sortingGrouping = new CommonUI.SortingGrouping();

        /// <summary>
        /// Initializes a new instance of the <see cref="MostRecentFileList"/> class.
        /// </summary>
        public MostRecentFileList()
        {
            InitializeComponent();

            // Set up the list view source.
            UI_FileList.DataContext = fileList;
            // Grouping and sorting go through the default view of fileList, so adding to or
            // clearing fileList refreshes the grouped display.
            sortingGrouping.View = CollectionViewSource.GetDefaultView(fileList);
            sortingGrouping.SortAscDesc = System.ComponentModel.ListSortDirection.Ascending;

            // Create grouping rules
            sortingGrouping.CreateGroupDescription("Category", -1);

            // Create sorting rules
            sortingGrouping.CreateSortDescription("Category", -1); // Category
            // ItemsSource is bound to the sorted, grouped view rather than to the raw collection.
            UI_FileList.ItemsSource = sortingGrouping.View;
        }

        #region Private Helpers

        /// <summary>
        /// Updates the most recent file List.
        /// </summary>
        /// <param name="control">The control.</param>
        /// <param name="mostRecentFiles">The most recent files.</param>
        private static void UpdateMostRecentFileList(MostRecentFileList control, string mostRecentFiles)
        {
            // A path containing a comma gets split into two entries. Empty entries are dropped,
            // so an empty string lists no files.
            string[] mostRecentFilesArray = mostRecentFiles.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            string category = null;
            // Clearing before adding keeps the list from piling up entries across property
            // changes.
            control.fileList.Clear();
            foreach (string filePath in mostRecentFilesArray)
            {
                // The getter builds the manager on demand, so this check only fails when creating
                // it returns null.
                if (control.ResXResourceManager != null)
                {
                    // The extension match ignores case, so ".NIVSSEQ" and ".nivsseq" land in the
                    // same group. Unknown extensions fall into an empty-named group.
                    switch (System.IO.Path.GetExtension(filePath).ToLower())
                    {
                        // Real-Time Sequences
                        case ".nivsseq":
                            category = control.ResXResourceManager[Internal.ResXKeys.RealTimeSequences];
                            break;
                        // Stimulus Profiles
                        case ".nivsstimprof":
                            category = control.ResXResourceManager[Internal.ResXKeys.StimulusProfiles];
                            break;
                        default:
                            category = string.Empty;
                            break;
                    }
                }
                else
                {
                    category = string.Empty;
                }
                control.fileList.Add(new MostRecentFile(filePath, category));
            }
        }

        /// <summary>
        /// Evaluates the current selection and fires the ItemSelected event.
        /// If the filePath is invalid it will display a MessageDialog and then remove it from the most recent file list
        /// as wel as persist this change in the settings file.
        /// </summary>
        /// <param name="filePath">The FilePath.</param>
        /// <returns>
        /// returns false if file is invalid. otherwise it returns true.
        /// </returns>
        private bool EvaluateSelectionAndFireEvent(string filePath)
        {
            // A null path does nothing and counts as a failed selection.
            if (filePath != null)
            {
                // if the file exists then fire the event
                if (File.Exists(filePath))
                {
                    // Make sure the file is on the top of the MRU list.
                    CommonUI.SPEOptions.Instance.AddItemToMostRecentFileList(filePath);

                    // Fire the event
                    this.OnSelectedItemChanged(filePath);
                    return true;
                }
                else
                {
                    // If the file has been deleted then display an error message.
                    CommonUI.MessageDialog dialog = new CommonUI.MessageDialog
                    {
                        IconType = CommonUI.IconTypeEnum.Error,
                        WindowTitle = this.ResXResourceManager[Internal.ResXKeys.FileNotFoundTitle],
                        MainText = this.ResXResourceManager[Internal.ResXKeys.FileNotFoundMessage]
                    };
                    // The dialog's message does not include the path, and the missing entry is
                    // dropped right after the dialog is shown.
                    dialog.Show();

                    // Remove the file from the mru list.
                    CommonUI.SPEOptions.Instance.RemoveItemFromMostRecentFileList(filePath);

                    return false;
                }
            }
            else
            {
                // If selection is null do nothing.
                return false;
            }
        }

        #endregion

        #region Public Members

        /// <summary>
        /// Occurs when the value on the ItemSelected Event is changed.
        /// </summary>
        /// <param name="filePath">The selected file path.</param>
        public virtual void OnSelectedItemChanged(string filePath)
        {
            CommonUI.FileSelectionChangedEventArgs e = new CommonUI.FileSelectionChangedEventArgs(filePath);
            // Listeners are optional; with no subscribers, the event args are built and then
            // dropped.
            if (this.ItemSelectedChanged != null)
            {
                this.ItemSelectedChanged(this, e);
            }
        }

        #endregion

        #region Event Handlers
        /// <summary>
        /// This handler reads whatever is already selected, so a press that does not change the
        /// selection reopens the current item.
        /// </summary>
        private void UI_FileList_PreviewMouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            MostRecentFile file = UI_FileList.SelectedItem as MostRecentFile;
            if (file != null)
            {
                this.EvaluateSelectionAndFireEvent(file.FilePath);
            }
        }

        private void UI_FileList_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            MostRecentFile file = UI_FileList.SelectedItem as MostRecentFile;
            // Only Return opens the file; the arrow keys are handled in the preview handler.
            if ((e.Key == System.Windows.Input.Key.Return) && (file != null))
            {
                this.EvaluateSelectionAndFireEvent(file.FilePath);
            }
        }
        #endregion

        private void UserControl_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // On an empty list the arrow keys are left unhandled, so they fall through to normal
            // processing.
            if (UI_FileList.Items.Count > 0)
            {
                switch (e.Key)
                {
                    case Key.Down:
                        {
                            CommonUI.UIUtilities.MoveDownByOne(UI_FileList);
                            // Marking the key handled keeps the ListBox from moving the selection
                            // a second time.
                            e.Handled = true;
                            break;
                        }
                    case Key.Up:
                        {
                            CommonUI.UIUtilities.MoveUpByOne(UI_FileList);
                            e.Handled = true;
                            break;
                        }
                    default:
                        break;
                }     
            }

            // Runs after every key press, keeping the selected row in view; when nothing is
            // selected, the index is -1 and the scroll is skipped.
            if(UI_FileList.SelectedIndex >= 0)
            UI_FileList.ScrollIntoView(UI_FileList.Items[UI_FileList.SelectedIndex]);
        }
    }
}

/*
 * Builds a WPF palette of sequence files (.csv and the sequence-file extension) under three roots:
 * two library directories and the folder of the current document. Each root is filled by scanning
 * its directory into a detached temporary folder, synchronously or on a BackgroundWorker, and then
 * moving the scanned items across. Only after that merge are the root's FileSystemWatcher events
 * enabled. Watcher events arrive off the UI thread and are re-posted to the Dispatcher, where the
 * sending watcher is mapped back to its root to add, remove or rename items. Setting
 * CurrentDocumentPath rescans or clears the third root, and items carry file paths as strings that
 * drag and double-click pass on.
 */
using Microsoft.Win32;
using NationalInstruments.VeriStand.CommonUI;
using NationalInstruments.VeriStand.Internal;
using NationalInstruments.VeriStand.ResXResourceManager;
using NationalInstruments.VeriStand.RealTimeSequenceDefinitionApi;
using Utility = NationalInstruments.VeriStand.RealTimeSequenceDefinitionApi.Utilities;
using NationalInstruments.VeriStand.RealTimeSequenceDefinitionApi.Intellisense;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shell;

namespace NationalInstruments.VeriStand.StimulusEditor
{
    /// <summary>
    /// Interaction logic for SequencePaletteViewer.xaml
    /// </summary>
    public partial class SequencePaletteViewer : UserControl
    {
        #region public fields

        /// <summary>
        /// Dependency property for CurrentDocumentPath.
        /// </summary>
        public static readonly DependencyProperty CurrentDocumentPathProperty = DependencyProperty.Register(
            "CurrentDocumentPath",
            typeof(string),
            typeof(SequencePaletteViewer),
            new UIPropertyMetadata(CurrentDocumentPathChanged));

        /// <summary>
        /// Controls the CurrentDocumentPath property which is a dependency property.
        /// This is the full path including the folder and folder name.
        /// </summary>
        public string CurrentDocumentPath
        {
            get
            {
                return (string)GetValue(CurrentDocumentPathProperty);
            }
            set
            {
                // Assigning a different value runs CurrentDocumentPathChanged, which rescans or
                // clears the current-document folder; WPF skips that callback when the value is
                // unchanged.
                SetValue(CurrentDocumentPathProperty, value);
            }
        }

        #endregion

        #region private variables

        /// <summary>
        /// Only one scan worker is tracked at a time; starting an asynchronous scan cancels and
        /// disposes the previous one through ResetBackGroundWorker.
        /// </summary>
        private BackgroundWorker _backgroundWorker;
        /// <summary>
        /// Palette root for the current document's directory; UpdateCurrentDocumentFolder empties
        /// and refills it, and deletion pruning stops when it reaches it.
        /// </summary>
        private PaletteFolder _currentDocumentFolder;
        /// <summary>
        /// Created without a path in the constructor; UpdateCurrentDocumentFolder assigns its Path
        /// and toggles EnableRaisingEvents, and the async completion handler compares against it to
        /// tell current-document scans from library scans.
        /// </summary>
        private FileSystemWatcher _currentDocumentWatcher;
        /// <summary>
        /// Maps every watcher made by AddLibraryFolder to the palette root it feeds, so the event
        /// handlers can resolve their sender; event names are relative to that root's directory.
        /// </summary>
        private Dictionary<FileSystemWatcher, PaletteFolder> _watcherToFolderDictionary;
        /// <summary>
        /// Backing field for the lazily built ResXResourceManager property.
        /// </summary>
        private ResXResourceManager.ResXResourceManager _resXResourceManager;
        #endregion

        #region private constants

        /// <summary>
        /// Compared with lowercased extensions of watched paths; the watcher handlers ignore files
        /// with any other extension.
        /// </summary>
        private string[] _supportedFileExtensions = new[] { ".csv", Constants.nivsseqFileExtension };

        /// <summary>
        /// Library glyph to be used on with directory tree folders.
        /// </summary>
        private Uri _libraryImage = UIUtilities.Uri_Glyph_Palette_Library;

        #endregion

        #region construction

        /// <summary>
        /// Default .ctor.
        /// </summary>
        public SequencePaletteViewer()
        {
            // Created before any AddLibraryFolder call, because each call registers its watcher
            // here.
            _watcherToFolderDictionary = new Dictionary<FileSystemWatcher, PaletteFolder>();

            InitializeComponent();
            PaletteRoot root = new PaletteRoot();

            // Palette items store their file path as a string, which AddDragData and
            // ItemDoubleClicked rely on.
            root.AllowedPaletteTypes = new[] { typeof(string) };
            // Each root is added in its own try block, so a failure for one directory is only
            // printed and the remaining roots are still built.
            try
            {
                PaletteFolder userFolder = root.AddFolder(ResXResourceManager[ResXKeys.UserLibraryDisplayName], ResXKeys.UserLibraryFolder, UIUtilities.StimulusProfileDocuments_CommonDocLibraryDirectory);
                AddLibraryFolder(UIUtilities.StimulusProfileDocuments_CommonDocLibraryDirectory, userFolder);
            }
            catch (Exception e)
            {
                Debugging.Print2Screen(e.Message);
            }

            try
            {
                PaletteFolder rootFolder = root.AddFolder(ResXResourceManager[ResXKeys.RealTimeSequenceLibraryDisplayName], ResXKeys.RealTimeSequenceFolder, UIUtilities.StimulusProfileDocuments_ProgramFilesLibraryDirectory);
                AddLibraryFolder(UIUtilities.StimulusProfileDocuments_ProgramFilesLibraryDirectory, rootFolder);
            }
            catch (Exception e)
            {
                Debugging.Print2Screen(e.Message);
            }

            try
            {
                // This root gets no directory; its watcher is kept so UpdateCurrentDocumentFolder
                // can point it at a folder later.
                _currentDocumentFolder = root.AddFolder(ResXResourceManager[ResXKeys.CurrentDocumentFolderDisplayName], ResXKeys.CurrentDocumentPathFolder);
                _currentDocumentWatcher = AddLibraryFolder(null, _currentDocumentFolder);
            }
            catch (Exception e)
            {
                Debugging.Print2Screen(e.Message);
            }

            // The root is attached after all three folders are added; when scans are asynchronous,
            // the library roots may still be filling at this point.
            UI_PaletteViewer.PaletteRoot = root;
            UI_PaletteViewer.AddDragDataHandler = AddDragData;
            UI_PaletteViewer.ItemDoubleClicked += ItemDoubleClicked;
        }

        #endregion

        #region calculated fields
        /// <summary>
        /// Created on first access, which is the constructor's first display-name lookup, and
        /// reused afterwards.
        /// </summary>
        ResXResourceManager.ResXResourceManager ResXResourceManager
        {
            get
            {
                if (_resXResourceManager == null)
                {
                    var resxFileInfo = new List<ResXFileInfo>();
                    resxFileInfo.Add(new ResXFileInfo("Static_SequencesPalette", true));
                    
                    _resXResourceManager = UIUtilities.CreateResXResourceManager(resxFileInfo,true);
                }
                return _resXResourceManager;
            }
        }

        #endregion

        #region private methods

        /// <summary>
        /// FileSystemWatcher raises events on a worker thread, so handling is re-posted to the UI
        /// dispatcher asynchronously; watcher changes to the palette tree are made only there.
        /// </summary>
        private void FilesFolderChanged(object sender, FileSystemEventArgs e)
        {
            Dispatcher.BeginInvoke(new FileSystemEventHandler(FilesChangedUIThread), sender, e);
        }

        private void FilesChangedUIThread(object sender, FileSystemEventArgs e)
        {
            PaletteFolder baseFolder;
            // The sender is the watcher whose Path belongs to this palette root, so e.Name is
            // relative to that root.
            if (!_watcherToFolderDictionary.TryGetValue((FileSystemWatcher)sender, out baseFolder))
                throw new System.InvalidOperationException("Watcher is not in list of handled watchers");

            FilesFolderChangedHelper(baseFolder, e.ChangeType, e.FullPath, e.Name);
        }

        private void FilesFolderChangedHelper(PaletteFolder baseFolder, WatcherChangeTypes changeType, string fullPath, string nameRelativeToBaseFolder)
        {
            // Example: a Created event for "sub\a.CSV" passes this check because the extension is
            // lowercased first; paths with other extensions fall through with no effect.
            if (_supportedFileExtensions.Contains(Path.GetExtension(fullPath).ToLower()))
            {
                switch (changeType)
                {
                    case WatcherChangeTypes.Created:
                        // Created: the directory part of the relative name ("sub" for "sub\a.csv")
                        // says which palette subfolders to find or make, and the root's Item
                        // string is the disk path those folders are built from.
                        AddFileItem(baseFolder, fullPath, Path.GetDirectoryName(nameRelativeToBaseFolder), baseFolder.Item as string);
                        break;
                    case WatcherChangeTypes.Deleted:
                        //find folder that the file is part of
                        string[] relativePath = Path.GetDirectoryName(nameRelativeToBaseFolder).Split(Path.DirectorySeparatorChar);
                        // Deleted: the directory segments of the relative name locate the palette
                        // folder that holds the file.
                        PaletteFolder currentChild = baseFolder.GetChildItem(relativePath) as PaletteFolder;
                        //find the file and delete it
                        AbstractPaletteBase fileItem = currentChild.Children.FirstOrDefault(itemToTest => itemToTest.DisplayName == nameRelativeToBaseFolder);
                        // The first lookup compares display names with the whole relative name;
                        // the fallback uses the bare file name without extension, the form
                        // AddFileItem gives its items, and First throws when neither matches.
                        if (fileItem == null)
                        {
                            //if we can't find it, it might have been renamed with a different file extension, so we'll search for it again
                            fileItem = currentChild.Children.First(itemToTest => itemToTest.DisplayName == Path.GetFileNameWithoutExtension(nameRelativeToBaseFolder));
                        }

                        //now delete it and all the empty subfolders
                        while (fileItem != _currentDocumentFolder && fileItem != baseFolder)
                        {
                            // Removes the file, then climbs: each parent left empty is removed
                            // too, stopping at the watcher's root or the current-document root, at
                            // a folder that still has children, or at one with no parent. Example:
                            // deleting x\y\a.csv when y holds only a removes a and y, and also x
                            // if x is then empty.
                            PaletteFolder previousChild = fileItem.Parent as PaletteFolder;
                            fileItem.Remove();
                            fileItem = previousChild;
                            if (previousChild.Parent == null || previousChild.Children.Count > 0)
                                break;
                        }
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Subscribed to Renamed, so the args are RenamedEventArgs at runtime and reach the typed
        /// UI-thread handler through BeginInvoke.
        /// </summary>
        private void FilesFolderRenamed(object sender, FileSystemEventArgs e)
        {
            Dispatcher.BeginInvoke(new RenamedEventHandler(FilesFolderRenamedUIThread), sender, e);
        }

        private void FilesFolderRenamedUIThread(object sender, RenamedEventArgs e)
        {
            PaletteFolder baseFolder;
            // Unlike FilesChangedUIThread, an unregistered sender is ignored here rather than
            // raising an exception.
            if (!_watcherToFolderDictionary.TryGetValue((FileSystemWatcher)sender, out baseFolder))
            {
                return;
            }

            // A new path that no longer exists, because the file has already moved again or been
            // deleted, counts as a file.
            if (!Directory.Exists(e.FullPath)) //we don't care about directories. We only worry about files.
            {
                // As in FilesFolderChangedHelper, these extension checks lowercase the name.
                if (_supportedFileExtensions.Contains(Path.GetExtension(e.FullPath).ToLower())) //do we rename it to something we care about
                {
                    // New extension supported and old one not: the file has just become visible to
                    // the palette, so it is handled as a creation at the new path.
                    if (!_supportedFileExtensions.Contains(Path.GetExtension(e.OldFullPath).ToLower())) //was it one of the files we care about
                    {
                        FilesFolderChangedHelper(baseFolder, WatcherChangeTypes.Created, e.FullPath, e.Name); //if it was renamed to something we care about, and wasn't a supported file before, create a new file representation
                        return;
                    }
                }
                else //if we didn't rename it to something we care about, but did we rename something we cared about
                {
                    // Old extension supported and new one not: handled as a deletion of the old
                    // path. When neither is supported, control reaches the lookup below, whose
                    // failure is swallowed.
                    if (_supportedFileExtensions.Contains(Path.GetExtension(e.OldFullPath).ToLower()))
                    {
                        FilesFolderChangedHelper(baseFolder, WatcherChangeTypes.Deleted, e.OldFullPath, e.OldName);
                        return;
                    }
                }
            }
            // File renames between supported extensions and directory renames update the existing
            // item in place; the old relative name is split into segments to locate it.
            string[] relativePath = e.OldName.Split(Path.DirectorySeparatorChar);
            // For files the last segment is cut to the name without extension, matching the
            // display names AddFileItem assigns, while directory segments stay whole. Example:
            // "sub\a.csv" becomes ["sub", "a"].
            if (!Directory.Exists(e.FullPath))
                relativePath[relativePath.Length - 1] = Path.GetFileNameWithoutExtension(e.OldName);

            // A failed lookup or update is swallowed, so an item that cannot be found is left as
            // it was.
            try
            {
                AbstractPaletteBase currentChild = baseFolder.GetChildItem(relativePath);

                UpdateItem(currentChild, e.FullPath);
            }
            catch { }
        }

        /// <summary>
        /// Returns a watcher wired to the three change handlers and registered for folder. With no
        /// directory it gets no Path and no scan, and its events stay off until a later scan
        /// enables them.
        /// </summary>
        private FileSystemWatcher AddLibraryFolder(string directory, PaletteFolder folder)
        {
            FileSystemWatcher tempWatcher = null;
            FileSystemWatcher returnWatcher = null;
            try
            {
                tempWatcher = new FileSystemWatcher();
                tempWatcher.IncludeSubdirectories = true;
                tempWatcher.Filter = "*.*";
                // Only file and directory name changes are watched, so edits to file contents
                // raise no events.
                tempWatcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName;
                tempWatcher.Renamed += FilesFolderRenamed;
                tempWatcher.Created += FilesFolderChanged;
                tempWatcher.Deleted += FilesFolderChanged;
                //add to the dictionary
                _watcherToFolderDictionary.Add(tempWatcher, folder);

                // Every root passed here gets the library glyph.
                folder.Glyph = _libraryImage;

                if (!String.IsNullOrEmpty(directory))
                {
                    tempWatcher.Path = directory;

                    // Library directories are scanned to unlimited depth (-1), and their watcher
                    // events are enabled once the scan's items are merged.
                    PopulateWithFolder(directory, folder, tempWatcher, true, -1, SPEOptions.Instance.AutoPopulatingFolderAsynchronously);
                }
                // Clearing tempWatcher hands ownership to the caller; the finally block disposes
                // the watcher only when an exception left it set.
                returnWatcher = tempWatcher;
                tempWatcher = null;
            }
            finally
            {
                if (tempWatcher != null)
                    tempWatcher.Dispose();
            }

            return returnWatcher;
        }

        /// <summary>
        /// Recursively updates the full path of a file item.
        /// If it is a folder, it updates it's children as well.
        /// </summary>
        /// <param name="item">The item to update.</param>
        /// <param name="fullPath">The new full path for this item.</param>
        private void UpdateItem(AbstractPaletteBase item, string fullPath)
        {
            item.DisplayName = Path.GetFileNameWithoutExtension(fullPath);
            if (item is PaletteItem)
                ((PaletteItem)item).Item = fullPath;
            else if (item is PaletteFolder)
            {
                PaletteFolder folder = (PaletteFolder)item;
                folder.Item = fullPath;

                foreach (AbstractPaletteBase child in folder.Children)
                {
                    // Each child's new path is the new folder path plus the child's own file name
                    // from its old Item. Example: renaming C:\lib\old to C:\lib\new turns child
                    // C:\lib\old\a.csv into C:\lib\new\a.csv, shown as "a".
                    string childName = Path.GetFileName((string)child.Item);
                    UpdateItem(child, PathUtilities.Combine(fullPath, childName));
                }
            }
        }

        /// <summary>
        /// Walks relativePath one folder name at a time under paletteFolder, reusing existing child
        /// folders until a lookup throws and creating every remaining one from there, with
        /// currentPath built from baseFolder as each new folder's disk path. The new item is added
        /// to the deepest folder reached.
        /// </summary>
        private AbstractPaletteBase AddFileItem(PaletteFolder paletteFolder, string fullFilePath, string relativePath, string baseFolder)
        {
            PaletteFolder currentParent = paletteFolder;
            if (!String.IsNullOrEmpty(relativePath))
            {
                bool childrenExist = true;
                string currentPath = baseFolder;
                foreach (string folderName in relativePath.Split(Path.DirectorySeparatorChar))
                {
                    currentPath = Path.Combine(currentPath, folderName);
                    if (childrenExist)
                    {
                        try
                        {
                            // Once a lookup has failed, every deeper folder is new, so later
                            // segments skip the lookup and go straight to AddFolder.
                            currentParent = currentParent.GetChildItem(folderName) as PaletteFolder;
                        }
                        catch
                        {
                            childrenExist = false;
                        }
                    }

                    if (!childrenExist)
                    {
                        //create a new node
                        currentParent = currentParent.AddFolder(folderName, string.Empty, currentPath);
                    }
                }
            }

            Uri image = null;
            bool isValid = true;
            // Validity comes from loading the file: a sequence-extension file must construct as a
            // RealTimeSequence, and a csv file must pass IsValidSequenceFile. Any exception marks
            // the file invalid, and other extensions stay valid.
            try
            {
                if (Path.GetExtension(fullFilePath) == Constants.nivsseqFileExtension)
                {
                    RealTimeSequence seq = new RealTimeSequence(fullFilePath);
                    if (seq == null)
                    {
                        isValid = false;
                    }
                }
                else if (Path.GetExtension(fullFilePath) == Constants.csvFileExtension)
                {
                    Exception ex;
                    isValid = Utility.IsValidSequenceFile(fullFilePath, out ex, false);
                }
            }
            catch
            {
                isValid = false;
            }

            if (isValid)
            {
                // Glyph order for valid files: a PNG with the same base name beside the file, then
                // one of that name in the document-tree glyph directory, then the generic CSV or
                // sequence glyph chosen by extension.
                if (File.Exists(Path.Combine(Path.GetDirectoryName(fullFilePath), Path.GetFileNameWithoutExtension(fullFilePath) + UIUtilities.PngExtension)))
                    image = new Uri(Path.Combine(Path.GetDirectoryName(fullFilePath), Path.GetFileNameWithoutExtension(fullFilePath) + UIUtilities.PngExtension));
                else if (File.Exists(UIUtilities.StimulusProfileEditorUI_Glyphs_DocumentTreeDirectory + Path.GetFileNameWithoutExtension(fullFilePath) + UIUtilities.PngExtension))
                    image = new Uri(UIUtilities.StimulusProfileEditorUI_Glyphs_DocumentTreeDirectory + Path.GetFileNameWithoutExtension(fullFilePath) + UIUtilities.PngExtension);
                else if (Path.GetExtension(fullFilePath).ToLower() == Constants.csvFileExtension)
                    image = UIUtilities.Uri_Glyph_CVSFile;
                else
                    image = UIUtilities.Uri_Glyph_SPESequence;
            }
            else
            {
                // Invalid files are still listed, with the invalid glyph and IsValid set to false.
                image = UIUtilities.Uri_Glyph_InvalidFile;
            }

            SequencePaletteItem item = new SequencePaletteItem(Path.GetFileNameWithoutExtension(fullFilePath), fullFilePath, image);
            item.IsValid = isValid;
            return currentParent.AddItem(item);
        }

        /// <summary>
        /// Depth-first: subfolders are scanned before this folder's own files, and every file is
        /// added under paletteFolder at its path relative to baseFolder. deepness counts levels
        /// including this one, and -1 never reaches zero, so it means unlimited. Example: deepness
        /// 2 scans this folder and its direct subfolders, which are called with 1 and do not
        /// recurse.
        /// </summary>
        private void PopulateWithFolder(string baseFolder, string relativePath, PaletteFolder paletteFolder, int deepness)
        {
            if (deepness == 0)
                throw new System.ArgumentException("Can't be 0", "deepness");
            string[] subFolders;
            try
            {
                subFolders = Directory.GetDirectories(Path.Combine(baseFolder, relativePath));
                deepness--;
                if (deepness != 0)
                {
                    foreach (var subFolder in subFolders)
                    {
                        PopulateWithFolder(baseFolder, Path.Combine(relativePath, Path.GetFileName(subFolder)), paletteFolder, deepness);
                    }
                }
            }
            catch
            {
                // An unreadable directory is skipped along with its files and subfolders, and the
                // scan goes on with its siblings.
                return;
            }

            List<string> files = new List<string>();
            try
            {
                // Sequence files are added before csv files; a failure while listing or adding
                // silently stops this folder's remaining files.
                files.AddRange(Directory.GetFiles(Path.Combine(baseFolder, relativePath), "*" + Constants.nivsseqFileExtension));
                files.AddRange(Directory.GetFiles(Path.Combine(baseFolder, relativePath), "*" + Constants.csvFileExtension));
                
                foreach (var file in files)
                {
                    AddFileItem(paletteFolder, file, relativePath, baseFolder);
                }
            }
            catch { }
        }

        /// <summary>
        /// Scans into a detached temporary folder and then moves its children into paletteFolder,
        /// so the visible folder receives the results in one pass; the busy animation runs until
        /// that move is done.
        /// </summary>
        private void PopulateWithFolder(string baseFolder, PaletteFolder paletteFolder, FileSystemWatcher watcher, bool enabledWatcherEvents, int deepness, bool async)
        {
            paletteFolder.RunBusyAnimation = true;
            if (!async)
            {
                PaletteFolder tempFolder = new PaletteFolder();
                PopulateWithFolder(baseFolder, string.Empty, tempFolder, deepness);
                // ToArray copies the children first, because Remove changes the collection that is
                // being iterated.
                foreach (var childItem in tempFolder.Children.ToArray())
                {
                    childItem.Remove();
                    paletteFolder.Append(childItem);
                }
                if (enabledWatcherEvents)
                {
                    watcher.EnableRaisingEvents = true;
                }
                paletteFolder.RunBusyAnimation = false;
            }
            else
            {
                // Cancels and drops any running scan, since only one worker is tracked.
                // CancelAsync only sets a flag that the scan body never checks, so the old scan
                // runs to the end and is filtered in its completion handler.
                ResetBackGroundWorker();
                PaletteFolder tempFolder = new PaletteFolder();
                _backgroundWorker = new BackgroundWorker();
                _backgroundWorker.WorkerSupportsCancellation = true;
                _backgroundWorker.WorkerReportsProgress = true;

                // The walk runs on a thread-pool thread and writes only into tempFolder, which
                // nothing else references until completion.
                _backgroundWorker.DoWork += delegate
                {
                    PopulateWithFolder(baseFolder, string.Empty, tempFolder, deepness);
                };

                // RunWorkerCompleted runs on the thread that started the worker, so the move into
                // paletteFolder happens there. A scan of the current document's folder that a newer
                // scan or a clear has cancelled merges nothing and leaves the watcher and the busy
                // animation to them; the library scans started at construction always merge.
                _backgroundWorker.RunWorkerCompleted += delegate(object sender, RunWorkerCompletedEventArgs e)
                {
                    if (((BackgroundWorker)sender).CancellationPending && watcher == _currentDocumentWatcher)
                        return;
                    if (tempFolder != null && tempFolder.Children != null)
                    {
                        foreach (var childItem in tempFolder.Children.ToArray())
                        {
                            childItem.Remove();
                            paletteFolder.Append(childItem);
                        }

                        // Watcher events are enabled only after the scanned items are merged, as in
                        // the synchronous branch. This keeps Created events from racing the initial
                        // load.
                        if (enabledWatcherEvents)
                        {
                            watcher.EnableRaisingEvents = true;
                        }
                    }
                    paletteFolder.RunBusyAnimation = false;
                };

                // Returns at once; paletteFolder keeps its busy animation until the completion
                // handler runs.
                _backgroundWorker.RunWorkerAsync();
            }
        }

        private void AddDragData(DataObject dataObject, object dragItem)
        {
            // Items carry their file path, and items that are not strings add no drag data.
            var item = dragItem as string;
            if (item != null)
            {
                // The reference name is the file name without extension, made into a valid
                // identifier; the data is keyed by the BaseNode type, with the full path as the
                // reference target.
                var refName = Utility.ConvertToValidIdentifier(Path.GetFileNameWithoutExtension(item));
                dataObject.SetData(typeof(BaseNode), new Reference(refName, item));
            }
        }

        private void ItemDoubleClicked(object item)
        {
            // The Open command receives the file path as its parameter, with the palette viewer as
            // target so that command bindings above it can handle it.
            if (item is string && !String.IsNullOrEmpty(item as string))
                ApplicationCommands.Open.Execute(item, UI_PaletteViewer);
        }

        /// <summary>
        /// Rescans the current-document root for a non-empty path, or empties it for null or empty.
        /// </summary>
        private void UpdateCurrentDocumentFolder(string newFolderPath)
        {

            if (!String.IsNullOrEmpty(newFolderPath))
            {
                // Skips the rescan when the watcher is already live on the same folder. Example:
                // switching between two documents in C:\docs keeps the folder as it is. While an
                // async scan is still running, events are off, so the same path is scanned again.
                if (!(_currentDocumentWatcher.EnableRaisingEvents && newFolderPath == _currentDocumentWatcher.Path))
                {
                    // Events are turned off before clearing, so the watcher raises no new events
                    // for the old path while the folder is emptied.
                    _currentDocumentWatcher.EnableRaisingEvents = false;
                    _currentDocumentFolder.Clear();

                    // Path is set before the scan, which re-enables events once its items are
                    // merged: at once when synchronous, when the worker completes otherwise.
                    _currentDocumentWatcher.Path = newFolderPath;

                    // Depth comes from SPEOptions here, not the unlimited -1 used for the library
                    // roots.
                    PopulateWithFolder(newFolderPath,
                                       _currentDocumentFolder,
                                       _currentDocumentWatcher,
                                       true, //I REALLY don't want to pass this 
                                       SPEOptions.Instance.AutoPopulatingFolderDeepness,
                                       SPEOptions.Instance.AutoPopulatingFolderAsynchronously);
                }
            }
            else
            {
                // Clearing also stops the busy animation and cancels the tracked scan; a cancelled
                // current-document scan merges nothing when it completes.
                _currentDocumentWatcher.EnableRaisingEvents = false;
                _currentDocumentFolder.Clear();
                _currentDocumentFolder.RunBusyAnimation = false;
                ResetBackGroundWorker();
                return;
            }
        }
        #endregion

        #region event handlers
        private static void CurrentDocumentPathChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SequencePaletteViewer viewer = (SequencePaletteViewer)d;
            string path = e.NewValue as string;

            // The document path is reduced to its directory. Example: C:\docs\a.csv gives C:\docs.
            // A null or empty path, or a root path for which GetDirectoryName returns null, clears
            // the folder.
            if (!string.IsNullOrEmpty(path))
            {
                viewer.UpdateCurrentDocumentFolder(Path.GetDirectoryName(path));
            }
            else
            {
                viewer.UpdateCurrentDocumentFolder(null);
            }
        }
        #endregion

        private void ResetBackGroundWorker()
        {
            if (_backgroundWorker != null)
            {
                // Cancelling before Dispose lets the old worker's completion handler see
                // CancellationPending through its sender; the field is cleared so the next scan
                // creates a fresh worker.
                _backgroundWorker.CancelAsync();

                _backgroundWorker.Dispose();
                _backgroundWorker = null;
            }
        }
    }
}

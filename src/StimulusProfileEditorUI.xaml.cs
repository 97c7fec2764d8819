/*
 * Main editor window: it hosts SandDock dock windows and a ribbon, sends WPF command events on to
 * documentWindowData, and saves and restores workspace layouts, window bounds and options. The
 * ribbon and this window exchange messages over one StimulusProfileUIGlobalEvent object. Each side
 * filters messages by their Receiver, and palette messages carry the GlobalCommands button id that
 * is paired with a dock window. The constructor loads options, dock GUIDs and localized strings.
 * Window_Loaded wires up the ribbon, workspaces, the last layout and the command line.
 * Window_Closing closes documents, then saves the layout, toolbar and options. Named workspaces
 * come from saved .nivsws files plus built-in layouts copied from resources to the temp folder.
 */
using Divelements.SandDock;
using NationalInstruments.VeriStand.CommonUI;
using NationalInstruments.VeriStand.Internal;
using NationalInstruments.VeriStand.ResXResourceManager;
using NationalInstruments.VeriStand.StimulusEditor.Utilities;
using NationalInstruments.VeriStand.UIStyleManager;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using SplashScreen = NationalInstruments.VeriStand.CommonUI.SplashScreen;

namespace NationalInstruments.VeriStand.StimulusEditor
{
    /// <summary>
    /// Interaction logic for StimulusProfileEditorUI.xaml
    /// </summary>
    public partial class StimulusProfileEditorUI : Window
    {
        #region Command line arguement IDs

        /// <summary>
        /// Token for Gateway command line argument key
        /// </summary>
        private const string K_Token_Gateway = "Gateway";

        /// <summary>
        /// Token for SDF file command line argument key
        /// </summary>
        private const string K_Token_SDF = "SDFPath";

        #endregion

        /// <summary>
        /// The help page which will be loaded when the 'Help->Help Contents' menu item
        /// is selected.
        /// </summary>
        private static string _defaultHelpPage = "using_stimulus_profile_editor.html";

        /// <summary>
        /// The absolute path to the chm which contains the help files for the stimulus profile editor.
        /// </summary>
        private static string _chmFile = PathUtilities.Combine(DirectoryUtilities.InstallationDirectory, @"Help\veristand.chm");

        /// <summary>
        /// Maps each dock window's Name to the Guid read from the Sanddock resources. It is filled
        /// once in the constructor. SetGuid uses it to stamp windows, and OnShowWindowControls uses
        /// it to pick the context menu a window gets.
        /// </summary>
        private Dictionary<string, Guid> sanddockNameGUIDs = new Dictionary<string, Guid>();

        /// <summary>
        /// Dictionary of dockable windows and corresponding ribbon button IDs
        /// </summary>
        private Dictionary<DockableWindow, GlobalCommands> _dockableWindowRibbonButtonIdDictionary;
        
        /// <summary>
        /// The current workspace name.
        /// </summary>
        private string currentWorkspace;

        /// <summary>
        /// Dictionary of workspace names and absolute paths to the files
        /// </summary>
        private Dictionary<string, string> workspaces = new Dictionary<string, string>();

        /// <summary>
        /// <see cref="StimulusProfileUIGlobalEvent"/> that is used for communication with other UI classes
        /// </summary>
        private readonly StimulusProfileUIGlobalEvent stimulusProfileUIGlobalEvent = new StimulusProfileUIGlobalEvent();

        /// <summary>
        /// The scope within which UI elements will be bound.
        /// </summary>
        internal readonly StimulusProfileUIData documentWindowData = new StimulusProfileUIData();

        /// <summary>
        /// StimulusEditor Resource Manager
        /// </summary>
        private ResXResourceManager.ResXResourceManager resXResource;

        /// <summary>
        /// Layout of the application on exit.
        /// </summary>
        private readonly string _layoutsTempPath = UIUtilities.StimulusProfileEditorUI_LayoutsDirectory + @"NIVeriStand_SPE_TempLayout.bin";

        /// <summary>
        /// Initializes a new instance of the StimulusProfileEditorUI class.
        /// </summary>
        public StimulusProfileEditorUI()
        {
            // Options come from the INI file first, because the status bar and file path bindings
            // below read SPEOptions.Instance, and so do the window bounds restored in
            // Window_Loaded.
            SplashScreen.Singleton.UpdateStatus(ResXKeys.LoadingSPEOptions);
            SPEOptions.Instance.LoadAttributesFromINI();

            SplashScreen.Singleton.UpdateStatus(ResXKeys.InitializeData);            
            // The GUID table is filled before InitializeComponent, so it is complete before any
            // dock window is created or raises events.
            LoadSanddockGUIDsFromResources();

            new UIStyles().ApplyTheme();
            InitializeComponent();

            // This subscribes to the same event object that ActivateRibbonEvents hands to the
            // ribbon, so both directions of ribbon traffic share one channel.
            RegisterGlobalEvent();
            ActivateRibbonEvents();

            // Data contexts are set only after InitializeComponent, because the named elements
            // exist only from then on.
            this.DataContext = documentWindowData;
            UI_StatusBarItem_Gateway.DataContext = SPEOptions.Instance;
            UI_ProjectSystemDefinitionFilePath.DataContext = SPEOptions.Instance;

            SplashScreen.Singleton.UpdateStatus(ResXKeys.InitializeUI);                     
            // resXResource stays null until this call, so any dialog that reads localized strings
            // through it needs construction to have finished.
            LoadAndInitializeResXResources();
        }

        /// <summary>
        /// This runs from Window_Loaded. It pairs each of the six palette and start page windows
        /// with the ribbon button that toggles it. Handlers that index this dictionary with a
        /// window, such as OnDockSituationChanged and FireDockableWindowClosedEvent, need that
        /// window to be one of these six, or the indexer throws KeyNotFoundException.
        /// </summary>
        private void PopulateDictionary_m_DockableWindow_RibbonButtonID()
        {
            _dockableWindowRibbonButtonIdDictionary = new Dictionary<DockableWindow, GlobalCommands>();
            _dockableWindowRibbonButtonIdDictionary.Add(UI_Sandock_ContextHelp, GlobalCommands.Palette_ContextHelp);
            _dockableWindowRibbonButtonIdDictionary.Add(UI_Sanddock_SequencesPalette, GlobalCommands.Palette_Sequences);
            _dockableWindowRibbonButtonIdDictionary.Add(UI_Sanddock_PrimitivesPalette, GlobalCommands.Palette_Primitives);
            _dockableWindowRibbonButtonIdDictionary.Add(UI_Sanddock_ObjectPropertyBrowser, GlobalCommands.Palette_Properties);
            _dockableWindowRibbonButtonIdDictionary.Add(UI_Sandock_WarningsErrors, GlobalCommands.Palette_WarningError);
            _dockableWindowRibbonButtonIdDictionary.Add(UI_Sanddock_StartPage, GlobalCommands.Document_GSW);
        }

        /// <summary>
        /// Initializes the ribbon values after the Window has loaded.
        /// </summary>
        private void InitializeRibbonUI()
        {
            // Each dock window is stamped with its resource Guid and bound to documentWindowData.
            // Every mapped window is reported to the ribbon with value true, whatever its current
            // state. One RibbonDataPalette instance is reused, and only buttonID changes between
            // messages.
            DockableWindow[] dockableWindows = UI_DockSite.GetAllWindows();
            RibbonDataPalette ribbonData = new RibbonDataPalette(GlobalCommands.Default, true);
            // The quick access toolbar restored here is written back by SavequickAccessToolbar in
            // Window_Closing.
            UI_Ribbon.LoadQuickAccessToolbar();
            foreach (DockableWindow d in dockableWindows)
            {
                SetGuid(d);
                d.DataContext = documentWindowData;
                if (_dockableWindowRibbonButtonIdDictionary.ContainsKey(d))
                {
                    ribbonData.buttonID = _dockableWindowRibbonButtonIdDictionary[d];
                    stimulusProfileUIGlobalEvent.FireGlobalEvent(Target.StimulusProfileEditorUI, Target.Ribbon, null, ribbonData);
                }
            }
        }

        /// <summary>
        /// Set class for the Ribbon
        /// </summary>
        private void ActivateRibbonEvents()
        {
            // After this the ribbon can both receive messages addressed to it and send messages
            // handled by OnStimulusProfileUIGlobalEvent_GlobalEvent.
            UI_Ribbon.SetClass = stimulusProfileUIGlobalEvent;
        }

        /// <summary>
        /// Event handler for the dock situation changed event fired when a DockableWindow of the UI_DockSite is closed/opened
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnDockSituationChanged(object sender, EventArgs e)
        {
            DockableWindow d = (DockableWindow)sender;
            Debugging.Print2Screen("Dock situation for window \"" + d.Title + "\" changed to " + d.DockSituation);
            // The ribbon button for this window takes the window's IsSelected value after the
            // change.
            RibbonDataPalette ribbonData = new RibbonDataPalette(GlobalCommands.Default, d.IsSelected);
            ribbonData.buttonID = _dockableWindowRibbonButtonIdDictionary[d];
            stimulusProfileUIGlobalEvent.FireGlobalEvent(Target.StimulusProfileEditorUI, Target.Ribbon, null, ribbonData);
        }

        /// <summary>
        /// An event handler that handles events that allow a window to determine the context menu that should be
        /// inserted into the window control box.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">A <c>ShowWindowControlsEventArgs</c> that provides arguments for both controls and events.</param>
        private void OnShowWindowControls(object sender, ShowWindowControlsEventArgs e)
        {
            ContextMenu contextMenu = null;
            try
            {
                // A window whose Name is a key and whose Guid still equals the resource entry gets
                // the simple menu. A Name that is not a key throws KeyNotFoundException, which is
                // caught below and gives the full container menu. A known Name with a different
                // Guid leaves contextMenu null, so e.ContextMenu is not set.
                if (e.Window.Guid == sanddockNameGUIDs[e.Window.Name])
                {
                    contextMenu = (ContextMenu)FindResource("UI_ContainerMenuSimple");
                }
            }
            catch
            {
                contextMenu = (ContextMenu)FindResource("UI_ContainerMenu");
            }

            if (contextMenu != null)
            {
                // Check marks are recomputed from the window's current DockSituation each time the
                // menu is shown. Items whose Uid is none of the three are left alone. An item with
                // one of those Uids is treated as a MenuItem.
                foreach (Control control in contextMenu.Items)
                {
                    switch (control.Uid.ToLower())
                    {
                        case "floating":
                            (control as MenuItem).IsChecked = e.Window.DockSituation == DockSituation.Floating;
                            break;
                        case "docked":
                            (control as MenuItem).IsChecked = e.Window.DockSituation == DockSituation.Docked;
                            break;
                        case "tabbeddocument":
                            (control as MenuItem).IsChecked = e.Window.DockSituation == DockSituation.Document;
                            break;
                        default:
                            break;
                    }
                }
                e.ContextMenu = contextMenu;
            }
        }

        /// <summary>
        /// An event handler that handles closing requests for <see cref="DockableWindow"/>s.
        /// </summary>
        /// <param name="sender">The source of the closing request.</param>
        /// <param name="e">A <see cref="CancelEventArgs"/> that contains additional detail on the closing request.</param>
        private void OnDockableWindowClosing(object sender, EventArgs e)
        {
            // Senders that are not a DockableWindow are ignored. For the rest, the ribbon is told
            // the window's button is off.
            DockableWindow window = sender as DockableWindow;
            if (window != null)
            {
                FireDockableWindowClosedEvent(window);
            }
        }

        /// <summary>
        /// An event handler that handles options selections for <see cref="DockableWindow"/>s.
        /// </summary>
        /// <param name="sender">The source of the option selection.</param>
        /// <param name="e">Additional detial on the option selected.</param>
        private void OnWindowOptionsMenuClick(object sender, RoutedEventArgs e)
        {
            // This acts on LastActiveWindow, not on a window passed with the click, and does
            // nothing if no window has been active. "close" closes a document through
            // documentWindowData with a null argument. "closesimplewindow" sends the ribbon the
            // same off message as a closing palette window.
            if (UI_DockSite.LastActiveWindow != null)
            {
                switch ((sender as MenuItem).Uid.ToLower())
                {
                    case "docked":
                        UI_DockSite.LastActiveWindow.Dock(WindowOpenMethod.OnScreenActivate);
                        break;
                    case "floating":
                        UI_DockSite.LastActiveWindow.Float(WindowOpenMethod.OnScreenActivate);
                        break;
                    case "tabbeddocument":
                        UI_DockSite.LastActiveWindow.Document(WindowOpenMethod.OnScreenActivate);
                        break;
                    case "close":
                        documentWindowData.CloseDocumentCommandExecuted(null);
                        break;
                    case "closesimplewindow":
                        FireDockableWindowClosedEvent(UI_DockSite.LastActiveWindow);
                        break;
                    default:
                        Debugging.Print2Screen("Switch statement not handled for resource menu - documents: " + (sender as MenuItem).Name);
                        break;
                }
            }
        }

        /// <summary>
        /// Fires a <see cref="StimulusEditor.StimulusProfileUIGlobalEvent.GlobalEvent"/> to free up UI resources
        /// when a <see cref="DockableWindow"/> is closed down.
        /// </summary>
        /// <param name="window">The window that was closed.</param>
        private void FireDockableWindowClosedEvent(DockableWindow window)
        {
            // Value false is how the ribbon learns that this window's button should show as off.
            RibbonDataPalette ribbonData = new RibbonDataPalette(GlobalCommands.Default, false);
            ribbonData.buttonID = _dockableWindowRibbonButtonIdDictionary[window];
            stimulusProfileUIGlobalEvent.FireGlobalEvent(Target.StimulusProfileEditorUI, Target.Ribbon, null, ribbonData);
        }

        /// <summary>
        /// Loads the SanddockGUIDs from the Sanddock.resx
        /// </summary>
        private void LoadSanddockGUIDsFromResources()
        {
            // The invariant-culture resource set is read with createIfNotExists and tryParents
            // both true. Each value must parse as a Guid, or new Guid throws FormatException and
            // construction fails. The manager is released afterwards, since only the copied
            // dictionary is kept.
            ResourceManager sanddockResource = new ResourceManager(@"NationalInstruments.VeriStand.StimulusEditor" + ".Properties.Sanddock", Assembly.GetExecutingAssembly());
            foreach (System.Collections.DictionaryEntry de in sanddockResource.GetResourceSet(CultureInfo.InvariantCulture, true, true))
            {
                sanddockNameGUIDs.Add((string)de.Key, new Guid((string)de.Value));
            }
            sanddockResource.ReleaseAllResources();
            sanddockResource = null;
        }

        /// <summary>
        /// Sets the guid value of a sanddock window based on the dictionary read from the sanddockResource
        /// </summary>
        /// <param name="window">The DockableWindow to set the value on.</param>
        private bool SetGuid(DockableWindow window)
        {
            // A window whose Name has no resource entry keeps whatever Guid it already had.
            if (sanddockNameGUIDs.ContainsKey(window.Name))
            {
                window.Guid = sanddockNameGUIDs[window.Name];
            }
            return false;
        }

        /// <summary>
        /// Registers for global events that are intended to be handled by the UI itself
        /// </summary>
        private void RegisterGlobalEvent()
        {
            stimulusProfileUIGlobalEvent.GlobalEvent += new EventHandler<GlobalEventArgs>(OnStimulusProfileUIGlobalEvent_GlobalEvent);
        }

        /// <summary>
        /// Unregisters for global events that are intended to be handled by the UI itself
        /// </summary>
        private void UnregisterGlobalEvent()
        {
            // A fresh delegate removes the earlier subscription, because delegates compare equal
            // when their target and method match.
            stimulusProfileUIGlobalEvent.GlobalEvent -= new EventHandler<GlobalEventArgs>(OnStimulusProfileUIGlobalEvent_GlobalEvent);
        }

        /// <summary>
        /// Event handler that handles events intended for the StimulusProfileEditor
        /// </summary>
        /// <param name="e">The arguments for the generated event identifiers</param>
        /// <param name="sender">The UI element that sent the event</param>
        private void OnStimulusProfileUIGlobalEvent_GlobalEvent(object sender, GlobalEventArgs e)
        {
            // Only messages from the ribbon to this window are handled. A palette message names a
            // button, which is turned into the Guid of its dock window, and the window is then
            // looked up by that Guid in the dock site.
            if (e.Receiver == Target.StimulusProfileEditorUI)
            {
                if (e.Sender == Target.Ribbon)
                {
                    if (e.NewValue is RibbonDataPalette)
                    {
                        RibbonDataPalette data = (RibbonDataPalette)e.NewValue;
                        Guid guid;                        
                        switch (data.buttonID)
                        {
                            case GlobalCommands.Palette_ContextHelp:
                                guid = UI_Sandock_ContextHelp.Guid;
                                break;
                            case GlobalCommands.Palette_Sequences:
                                guid = UI_Sanddock_SequencesPalette.Guid;
                                break;
                            case GlobalCommands.Palette_Primitives:
                                guid = UI_Sanddock_PrimitivesPalette.Guid;
                                break;
                            case GlobalCommands.Palette_Properties:
                                guid = UI_Sanddock_ObjectPropertyBrowser.Guid;
                                break;
                            case GlobalCommands.Palette_WarningError:
                                guid = UI_Sandock_WarningsErrors.Guid;
                                break;
                            case GlobalCommands.Document_GSW:
                                guid = UI_Sanddock_StartPage.Guid;
                                break;
                            default:
                                // Any other button id that reaches this switch throws, so a new
                                // palette button on the ribbon also needs a case here.
                                throw new Exception("Unhandled RibbonButton Event that broadcasts an event but is not implemented in the Main Document");
                        }

                        // Value false closes the window, and true opens and activates it.
                        // Exceptions from either call are swallowed, including the null reference
                        // when no window has that Guid.
                        DockableWindow dw = UI_DockSite.FindWindow(guid);
                        if (!data.value)
                        {
                            try { dw.Close(); }
                            catch { }
                        }
                        else
                        {
                            try { dw.Open(WindowOpenMethod.OnScreenActivate); }
                            catch { }
                        }
                    }
                    // SaveWorkspace opens the naming dialog with an empty default.
                    // SetActiveWorkspace loads the file mapped to the first name in
                    // data.workspace, and a name not in workspaces is ignored.
                    if (e.NewValue is RibbonDataWorkspace)
                    {
                        RibbonDataWorkspace data = (RibbonDataWorkspace)e.NewValue;
                        switch (data.command)
                        {
                            case GlobalCommands.SaveWorkspace:
                                LaunchWorkspaceSaveDialog(resXResource[ResXKeys.SaveLayoutLabel], String.Empty);
                                break;
                            case GlobalCommands.SetActiveWorkspace:
                                string path = string.Empty;
                                if (workspaces.TryGetValue(data.workspace[0], out path))
                                {
                                    LoadAndApplyWorkspaceLayout(path);
                                }
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Initialization tasks that need to be completed when the Window is first loaded.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The dictionary must be filled before InitializeRibbonUI, which indexes it, and
            // before any dock window handler runs.
            PopulateDictionary_m_DockableWindow_RibbonButtonID();

            SplashScreen.Singleton.UpdateStatus(ResXKeys.InitializeResources);
            ContextHelpUtility.RegisterUIElementsForContextHelpInLogicalTree(this);
            InitializeRibbonUI();
            LoadAvailableWorkspaces();

            // The layout Window_Closing saved on the previous exit is reapplied when present. If
            // the file is absent, the layout from the XAML stays. A corrupt file leads to the
            // delete prompt in LoadAndApplyWorkspaceLayout.
            if (File.Exists(_layoutsTempPath))
            {
                LoadAndApplyWorkspaceLayout(_layoutsTempPath);
            }

            ProcessCommandLine();

            SplashScreen.Singleton.UpdateStatus(ResXKeys.InitializeVSense);
            VSenseStaticExpressions.Load();
            // Bounds come from the options loaded in the constructor, after the layout and
            // command-line documents are applied.
            UIUtilities.RestoreWindowSizeAndPosition(SPEOptions.Instance.WindowBoundariesRect, this);

            SplashScreen.Singleton.LoadComplete();
            // The splash screen is disposed only after every loading step above has reported its
            // status through it.
            SplashScreen.Singleton.Dispose();
        }

        /// <summary>
        /// Gets the command line parameters set when the process was started.
        /// </summary>
        public void ProcessCommandLine()
        {
            // The Gateway value is stored as given. The SDFPath value is made absolute against the
            // current working directory. For example, "defs\system.sdf" started in C:\Work becomes
            // C:\Work\defs\system.sdf.
            if (EnvironmentUtilities.IsValidCommandLineArgumentKey(K_Token_Gateway))
            {
                SPEOptions.Instance.GatewayIP = EnvironmentUtilities.GetCommandLineArgumentValueFromKey(K_Token_Gateway);
                Debugging.Print2Screen(EnvironmentUtilities.GetCommandLineArgumentValueFromKey(K_Token_Gateway));
            }

            if (EnvironmentUtilities.IsValidCommandLineArgumentKey(K_Token_SDF))
            {
                SPEOptions.Instance.MostRecentProjectOrSdfFile = Path.GetFullPath(EnvironmentUtilities.GetCommandLineArgumentValueFromKey(K_Token_SDF));
                Debugging.Print2Screen(EnvironmentUtilities.GetCommandLineArgumentValueFromKey(K_Token_SDF));
            }

            // Arguments without a key are opened only when their extension matches exactly. The
            // comparison is case-sensitive, so "run.NIVSSEQ" is skipped. Files that do not exist
            // are skipped silently.
            foreach (string file in EnvironmentUtilities.GetCommandLineArgumentValuesWithoutAKey())
            {
                if (Path.GetExtension(file) == ".nivsstimprof" || Path.GetExtension(file) == ".nivsseq")
                {
                    if (File.Exists(file))
                    {
                        documentWindowData.OpenCommandExecuted(Path.GetFullPath(file));
                    }
                }
            }
        }

        /// <summary>
        /// Handles when documents request to be closed
        /// </summary>
        /// <param name="sender">The document</param>
        /// <param name="e">Empty args</param>
        private void OnDocumentCloseRequested(object sender, EventArgs e)
        {
            // The sender must be a DocumentViewModel, or the cast throws InvalidCastException.
            documentWindowData.CloseDocumentCommandExecuted((DocumentViewModel)sender);
        }

        /// <summary>
        /// Performs clean up tasks when the window is closing.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Documents are closed one at a time from index 0, and each close may prompt the user.
            // The loop ends when the collection is empty or a close returns one of the results
            // tested below, which cancels the shutdown. When SaveAllCommandCanExecute is false, no
            // document is closed here.
            if (documentWindowData.SaveAllCommandCanExecute())
            {
                do
                {
                    MsgDialogResults result = documentWindowData.CloseDocumentCommandExecuted(documentWindowData.Documents[0]);
                    if (MsgDialogResults.Button3 == result || MsgDialogResults.Cancel == result || MsgDialogResults.Closed == result) // User has clicked on Cancel or No to save documents prompt, or Cancel to the running profile prompt
                    {
                        e.Cancel = true;
                        break;
                    }
                }
                while (documentWindowData.Documents.Count>0);
            }

            // A cancelled close skips all saving below, so the layout and options stay as they
            // were last saved.
            if (e.Cancel)
            {
                return;
            }

            // This layout file is what Window_Loaded reapplies on the next start.
            // SaveCurrentWorkspace throws if the write fails.
            SaveCurrentWorkspace(_layoutsTempPath);
            UI_Ribbon.SavequickAccessToolbar();

            // When maximized, width and height are stored as 0 and only Left and Top are kept. For
            // example, Left 100, Top 50 and 1200x800 maximized is saved as (100, 50, 0, 0).
            Rect windowOpenLocation = new Rect(Left, Top, this.Width, this.Height);
            if(this.WindowState == WindowState.Maximized)
            {
                windowOpenLocation.Width = 0;
                windowOpenLocation.Height = 0;
            }
            SPEOptions.Instance.WindowBoundariesRect = windowOpenLocation;
            // Options are written to the INI file before documentWindowData is disposed, which is
            // the last step of a completed close.
            SPEOptions.Instance.SaveAttributesToINI();
            documentWindowData.Dispose();
        }

        /// <summary>
        /// Since we can no longer redirect keyboard focus from our documents to the event window when no documents are open,
        /// we need to use this event handler to change the focus to something else appropriate when the pointer leaves our
        /// palette and property windows while we are clicking on the main document.
        /// </summary>
        /// <param name="sender">The element that produced the MouseLeave event. This will always be a DockableWindow.</param>
        /// <param name="e">The mouse event arguments for this event.</param>
        private void MouseLeave_ChangeFocusIfNecessary(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Control.MouseButtons reads the current button state, and the equality tests match
            // exactly left or exactly right. With both held the value is Left|Right, which matches
            // neither, and focus is left alone. Otherwise focus goes to the last active document
            // window, or to the dock site when there is none.
            if (System.Windows.Forms.Control.MouseButtons == System.Windows.Forms.MouseButtons.Left ||
                System.Windows.Forms.Control.MouseButtons == System.Windows.Forms.MouseButtons.Right)
            {
                if (UI_DockSite.LastActiveDocumentWindow != null)
                {
                    UI_DockSite.LastActiveDocumentWindow.Focus();
                }
                else
                {
                    UI_DockSite.Focus();
                }
            }
        }

        private void UI_ErrorWarnings_ErrorDisplayRequestChanged(object sender, ErrorWarningsEventArgs e)
        {
            // The error's source file is opened first. The selection is then applied to whatever
            // CurrentDocument is after that call, and the reported node is selected only when it
            // is not null.
            documentWindowData.OpenCommandExecuted(e.CompilationData.CompilationEvent.SourceFile);
            BaseNodeViewModel node = e.CompilationData.Node;
            documentWindowData.CurrentDocument.IsSelectedCustomBaseNodeViewModel = true;
            if (node != null)
            {
                documentWindowData.CurrentDocument.SingleSelectedNode = node;
            }
        }

        #region Methods: Command Handling

        private void OpenCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // A null or string parameter is forwarded. Any other type leaves e.Handled false, so
            // the command keeps routing.
            if ((e.Parameter == null) || (e.Parameter is string))
            {
                documentWindowData.OpenCommandExecuted(e.Parameter as string);
                e.Handled = true;
            }
        }

        /// <summary>
        /// The command pairs below follow one pattern: CanExecute asks documentWindowData, Executed
        /// forwards the call, and both mark the event handled so routing stops at this window.
        /// </summary>
        private void NewSequenceCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = documentWindowData.NewSequenceCommandCanExecute();
            e.Handled = true;
        }

        private void NewSequenceCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            documentWindowData.NewSequenceCommandExecuted();
            e.Handled = true;
        }

        private void NewStimulusProfileCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = documentWindowData.NewStimulusProfileCommandCanExecute();
            e.Handled = true;
        }

        private void NewStimulusProfileCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            documentWindowData.NewStimulusProfileCommandExecuted();
            e.Handled = true;
        }

        private void NewStimulusProfileFromTemplateCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = documentWindowData.NewStimulusProfileFromTemplateCommandCanExecute();
            e.Handled = true;
        }

        private void NewStimulusProfileFromTemplateCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            documentWindowData.NewStimulusProfileFromTemplateCommandExecuted();
            e.Handled = true;
        }

        private void NewSequenceFromTemplateCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = documentWindowData.NewSequenceFromTemplateCommandCanExecute();
            e.Handled = true;
        }

        private void NewSequenceFromTemplateCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            documentWindowData.NewSequenceFromTemplateCommandExecuted();
            e.Handled = true;
        }

        private void SaveCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = documentWindowData.SaveCommandCanExecute();
            e.Handled = true;
        }

        private void SaveCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            documentWindowData.SaveCommandExecuted();
            e.Handled = true;
        }

        private void SaveAsCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = documentWindowData.SaveAsCommandCanExecute();
            e.Handled = true;
        }

        private void SaveAsCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            documentWindowData.SaveAsCommandExecuted();
            e.Handled = true;
        }

        private void SaveAllCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = documentWindowData.SaveAllCommandCanExecute();
            e.Handled = true;
        }

        private void SaveAllCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            documentWindowData.SaveAllCommandExecuted();
            e.Handled = true;
        }

        private void CloseActiveDocumentCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = documentWindowData.CloseActiveDocumentCommandCanExecute();
            e.Handled = true;
        }

        private void CloseActiveDocumentCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Null is passed as the document, the same call the "close" item of the window options
            // menu makes.
            documentWindowData.CloseDocumentCommandExecuted(null);
            e.Handled = true;
        }

        private void CloseAllDocumentsCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = documentWindowData.CloseAllCommandCanExecute();
            e.Handled = true;
        }

        private void CloseAllDocumentsCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            documentWindowData.CloseAllCommandExecuted();
            e.Handled = true;
        }

        private void CloseAppCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Always enabled. The close can still be cancelled by the document prompts in
            // Window_Closing.
            e.CanExecute = true;
            e.Handled = true;
        }

        private void CloseAppCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Close raises Closing, so unsaved documents are prompted for in Window_Closing before
            // the window goes away.
            this.Close();
            e.Handled = true;
        }

        private void RunCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = documentWindowData.RunCommandCanExecute();
            e.Handled = true;
        }

        private void RunCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            documentWindowData.RunCommandExecuted();
            e.Handled = true;
        }

        private void RunSingleStepCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            documentWindowData.RunSingleStepCommandExecuted();
            e.Handled = true;
        }

        private void PauseCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = documentWindowData.PauseCommandCanExecute();
            e.Handled = true;
        }

        private void PauseCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            documentWindowData.PauseCommandExecuted();
            e.Handled = true;
        }

        private void StopCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = documentWindowData.StopCommandCanExecute();
            e.Handled = true;
        }

        private void StopCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            documentWindowData.StopCommandExecuted();
            e.Handled = true;
        }

        private void AbortCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = documentWindowData.AbortCommandCanExecute();
            e.Handled = true;
        }

        private void AbortCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            documentWindowData.AbortCommandExecuted();
            e.Handled = true;
        }

        private void CompileCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = documentWindowData.CompileCommandCanExecute();
            e.Handled = true;
        }

        private void CompileCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // A null argument is passed, so documentWindowData decides what gets compiled.
            documentWindowData.CompileCommandExecuted(null);
            e.Handled = true;
        }

        private void RefreshSequenceCallParametersExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // The selected node is refreshed only when the document, the single selection and its
            // Refresh command are all non-null.
            if (documentWindowData.CurrentDocument != null &&
                documentWindowData.CurrentDocument.SingleSelectedNode != null &&
                documentWindowData.CurrentDocument.SingleSelectedNode.Refresh != null)
                documentWindowData.CurrentDocument.SingleSelectedNode.Refresh.Execute(null);
            // Handled stays false, so the routed command goes on to other handlers after this one.
            e.Handled = false;
        }

        private void HelpCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // A non-string, null or empty parameter falls back to the default page inside the
            // installation's help file.
            string pageToLoadInChm = e.Parameter as string;
            if (string.IsNullOrEmpty(pageToLoadInChm))
            {
                pageToLoadInChm = _defaultHelpPage;
            }

            System.Windows.Forms.Help.ShowHelp(null, _chmFile, pageToLoadInChm);
            e.Handled = true;
        }

        private void LaunchOptionsCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            documentWindowData.LaunchOptionsCommandExecuted();
            e.Handled = true;
        }

        private void AboutCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // The using block disposes the About box once the modal dialog returns. Owner ties it
            // to this window.
            using (var aboutBox = new About())
            {
                aboutBox.Owner = this;
                aboutBox.ShowDialog();
            }
            e.Handled = true;
        }

        private void OpenContainingFolderCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = documentWindowData.OpenContainingFolderCommandCanExecute();
            e.Handled = true;
        }

        private void OpenContainingFolderCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            documentWindowData.OpenContainingFolderCommandExecuted();
            e.Handled = true;
        }

        private void CopyFullPathCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = documentWindowData.CopyFullPathCommandCanExecute();
            e.Handled = true;
        }

        private void CopyFullPathCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            documentWindowData.CopyFullPathCommandExecuted();
            e.Handled = true;
        }

        private void CloseAllButThisDocumentCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = documentWindowData.CloseAllButThisDocumentCommandCanExecute();
            e.Handled = true;
        }

        private void CloseAllButThisDocumentCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            documentWindowData.CloseAllButThisDocumentCommandExecuted();
            e.Handled = true;
        }

        #endregion

        #region Workspace Management

        /// <summary>
        /// Loads the XML data in the specified file and loads all the <c>DockableWindow</c>s for the Stimulus
        /// Profile Editor UI.
        /// </summary>
        /// <param name="filePath">The path for the XML file to read from.</param>
        /// <returns>True if the layout was loaded without error, false otherwise.</returns>
        private bool LoadAndApplyWorkspaceLayout(String filePath)
        {
            // The whole file is read and handed to SetLayout, and only this path returns true. A
            // missing file rebuilds the workspace list, which drops any stale entry, then shows a
            // notice and returns false.
            try
            {
                if (File.Exists(filePath))
                {
                    using (TextReader reader = new StreamReader(filePath))
                    {
                        UI_DockSite.SetLayout(reader.ReadToEnd());
                    }
                    return true;
                }
                else
                {
                    LoadAvailableWorkspaces();
                    MessageDialog messageDialog = new MessageDialog();
                    messageDialog.WindowTitle = resXResource[ResXKeys.WorkspaceLayoutFileMissingCorruptTitle];
                    messageDialog.IconType = IconTypeEnum.Exclamation;
                    messageDialog.MainText = resXResource[ResXKeys.WorkspaceLayoutFileNotFound];
                    messageDialog.Show(MessageDialog.K_Ok);
                }
            }
            catch
            {
                // Any exception from reading the file or from SetLayout lands here, and the user
                // may choose to delete the file. Deleting the temp copy of a built-in layout is
                // undone by the LoadAvailableWorkspaces that follows, because it writes every
                // built-in layout again. Other dialog results leave the file in place.
                MessageDialog messageDialog = new MessageDialog();
                messageDialog.WindowTitle = resXResource[ResXKeys.WorkspaceLayoutFileMissingCorruptTitle];
                messageDialog.IconType = IconTypeEnum.Exclamation;
                messageDialog.MainText = resXResource[ResXKeys.WorkspaceLayoutFileCorrupt];

                switch (messageDialog.Show(new string[] { resXResource[ResXKeys.WorkspaceLayoutFileCorrupt_Delete], resXResource[ResXKeys.WorkspaceLayoutFileCorrupt_Cancel] }))
                {
                    case MsgDialogResults.Button1: // User Clicked on "Delete"
                        File.Delete(filePath);
                        LoadAvailableWorkspaces();
                        break;
                    case MsgDialogResults.Cancel:
                        break;
                }
            }
            return false;
        }

        /// <summary>
        /// Launches a dialog that asks the user for a name or a saved workspace file
        /// </summary>
        /// <param name="label">The label to display on the dialog.</param>
        /// <param name="defaultText">The default text to display on the dialog.</param>
        private void LaunchWorkspaceSaveDialog(string label, string defaultText)
        {
            // The typed name must pass FileUtilities.IsValidFileName, and ".nivsws" is appended to
            // it in the layouts directory. The directory string is joined by plain concatenation,
            // so it is used as if it ends with a separator, as _layoutsTempPath also does.
            TextInputDialog textInput = new TextInputDialog(label, defaultText, false, false, false);
            textInput.InputValidation = text => FileUtilities.IsValidFileName(text);
            textInput.Owner = this;
            textInput.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            bool? result = textInput.ShowDialog();

            if (result == true)
            {
                bool savenow = true;
                if (File.Exists(UIUtilities.StimulusProfileEditorUI_LayoutsDirectory + textInput.Text + ".nivsws")) // If there exists a layout with the chosen name
                {
                    MsgDialogResults overwriteChoice = new MessageDialog()
                    {
                        WindowTitle = resXResource[ResXKeys.SaveLayoutWindowTitleOverride],
                        IconType = IconTypeEnum.Exclamation,
                        MainText = resXResource[ResXKeys.SaveLayoutwindowTitleOverrideText]
                    }.Show(UIUtilities.K_YesNoCancel, this);

                    // Yes overwrites the existing file. No reopens this dialog recursively with
                    // the typed name as default, so the user keeps going until they pick a new
                    // name, Yes or Cancel. Cancel stops without saving.
                    if (overwriteChoice == MsgDialogResults.Button1) // 'Yes'
                    {
                        savenow = true;
                        currentWorkspace = textInput.Text;
                    }
                    else if (overwriteChoice == MsgDialogResults.Button2) // 'No'
                    {   // Change layout name to something else
                        savenow = false;
                        LaunchWorkspaceSaveDialog(resXResource[ResXKeys.SaveLayoutLabel], textInput.Text);
                    }
                    else // 'Cancel'
                    {
                        savenow = false;
                    }
                }
                // After a successful save the list is rebuilt, so the ribbon receives the new
                // name.
                if (savenow && SaveCurrentWorkspace(UIUtilities.StimulusProfileEditorUI_LayoutsDirectory + textInput.Text + ".nivsws"))
                {
                    currentWorkspace = Path.GetFileNameWithoutExtension(textInput.Text);
                    this.LoadAvailableWorkspaces();
                }
            }
        }

        /// <summary>
        /// Loads all available workspaces.
        /// </summary>
        private void LoadAvailableWorkspaces()
        {
            // The list is rebuilt from scratch on every call: saved layout files first, keyed by
            // file name without extension, then the built-in layouts from resources.
            this.workspaces.Clear();
            string[] layouts = DirectoryUtilities.SearchFiles(UIUtilities.StimulusProfileEditorUI_LayoutsDirectory, "nivsws", false);
            foreach (string layout in layouts)
            {
                this.workspaces.Add(Path.GetFileNameWithoutExtension(layout), layout);
            }

            ResourceManager LayoutsResource = new ResourceManager(@"NationalInstruments.VeriStand.StimulusEditor" + ".Properties.Layouts", Assembly.GetExecutingAssembly());
            foreach (System.Collections.DictionaryEntry de in LayoutsResource.GetResourceSet(CultureInfo.InvariantCulture, true, true))
            {
                // Each call writes every built-in layout to its own file in the temp folder,
                // overwriting the copy an earlier call wrote, and maps the layout name to that
                // copy. Built-in layouts are then loaded by file path, the same way as saved ones.
                string tempFile = Path.Combine(Path.GetTempPath(), "StimulusProfileEditor " + (string)de.Key + ".nivsws");
                using (StreamWriter writer = new StreamWriter(tempFile))
                {
                    writer.Write((string)de.Value);
                    // A built-in name that clashes gets a count appended to the name built so far.
                    // "Default" clashing becomes "Default 1", and if that is also taken it becomes
                    // "Default 1 2".
                    string resourceFilename = (string)de.Key;
                    int count = 1;
                    while (this.workspaces.ContainsKey(resourceFilename))
                    {
                        resourceFilename = string.Format("{0} {1}", resourceFilename, count);
                        count++;
                    }
                    this.workspaces.Add(resourceFilename, tempFile);
                }
            }

            // The ribbon receives the full name list only when it has entries. With none, the
            // ribbon keeps its previous list.
            if (this.workspaces.Count > 0)
            {
                string[] workspaceNames = new string[this.workspaces.Keys.Count];
                int i = 0;
                foreach (string key in this.workspaces.Keys)
                {
                    workspaceNames[i] = key;
                    i++;
                }
                RibbonDataWorkspace workspaceData = new RibbonDataWorkspace(GlobalCommands.PopulateWorkspaces, workspaceNames);
                stimulusProfileUIGlobalEvent.FireGlobalEvent(Target.StimulusProfileEditorUI, Target.Ribbon, string.Empty, workspaceData);
            }
        }

        private bool SetActiveWorkspace(string activeWorkspace)
        {
            // The name list is sent to the ribbon, then a layout is chosen. When either name is in
            // the list, a non-empty activeWorkspace is loaded, or else currentWorkspace under the
            // index test below. When neither is listed, the first listed name is loaded. Returns
            // false only when there are no workspaces.
            if (workspaces.Count > 0)
            {
                string[] workspacesList = new string[workspaces.Keys.Count];
                int i = 0;
                foreach (string key in workspaces.Keys)
                {
                    workspacesList[i] = key;
                    i++;
                }

                RibbonDataWorkspace workspaceData = new RibbonDataWorkspace(GlobalCommands.PopulateWorkspaces, workspacesList);
                stimulusProfileUIGlobalEvent.FireGlobalEvent(Target.StimulusProfileEditorUI, Target.Ribbon, string.Empty, workspaceData);

                if ((Array.IndexOf<string>(workspacesList, currentWorkspace) != -1) ||
                    (Array.IndexOf<string>(workspacesList, activeWorkspace) != -1))
                {
                    if (!String.IsNullOrEmpty(activeWorkspace))
                    {
                        workspaceData.workspace = new string[1];
                        workspaceData.workspace[0] = activeWorkspace;
                        LoadAndApplyWorkspaceLayout(workspaces[activeWorkspace]);
                    }
                    else if (Array.IndexOf<string>(workspacesList, currentWorkspace) > 0)
                    {
                        workspaceData.workspace = new string[1];
                        workspaceData.workspace[0] = currentWorkspace;
                        LoadAndApplyWorkspaceLayout(workspaces[currentWorkspace]);
                    }
                }
                else
                {
                    workspaceData.workspace = new string[1];
                    workspaceData.workspace[0] = workspacesList[0];
                    LoadAndApplyWorkspaceLayout(workspaces[workspacesList[0]]);
                }

                // The same data object is sent again with its command switched, so the ribbon gets
                // the list first and the selection second.
                workspaceData.command = GlobalCommands.SetActiveWorkspace;
                stimulusProfileUIGlobalEvent.FireGlobalEvent(Target.StimulusProfileEditorUI, Target.Ribbon, string.Empty, workspaceData);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Saves the dock layout to disk
        /// </summary>
        /// <param name="filePath">The path to save the information to disk</param>
        /// <returns>True if layout is saved to disk, false otherwise</returns>
        private bool SaveCurrentWorkspace(string filePath)
        {
            try
            {
                // Any failure while getting the layout or writing the file is rethrown as a
                // general Exception, so this method never returns false. An existing file at
                // filePath is overwritten.
                string layout = UI_DockSite.GetLayout(false);

                using (TextWriter writer = new StreamWriter(filePath))
                {
                    writer.Write(layout);
                }

                return true;
            }
            catch
            {
                throw new Exception("Couldn't write the workspace layout. File directory might be write protected");
            }
        }

        #endregion

        /// <summary>
        /// Loads the needed ResX files and creates the <see cref="ResXResourceManager"/> for the program.
        /// </summary>
        private void LoadAndInitializeResXResources()
        {
            // The UI culture is picked from the cultures that have ResX files on disk. The
            // StimulusUI files build the manager, and the common file for that culture is added to
            // it afterwards.
            List<CultureInfo> AvailableCultureOnDisk = ResXResourceManagerUtility.AvailableCulturesOnDisk(UIUtilities.ResX_Directory);
            CultureInfo desiredCulture = UIUtilities.INI_GetUICulture(AvailableCultureOnDisk);


            resXResource = UIUtilities.CreateResXResourceManager(ResXResourceManagerUtility.GetResXFiles(UIUtilities.ResX_Directory, "Static_StimulusUI*.resx", desiredCulture), true);
            resXResource.AddResXFile(UIUtilities.GetStaticCommonResXFile(AvailableCultureOnDisk.ToArray(), desiredCulture), false);
        }
    }
}

// Stand-in for the docking library's pane: a titled window that a dock site docks, floats or shows as a document tab.
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Divelements.SandDock
{
    public class DockableWindow : Decorator
    {
        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register("Title", typeof(string), typeof(DockableWindow));

        private readonly Button optionsButton = new Button { Content = "\u25BE" };
        private DockSite dockSite;

        internal DockSituation Place = DockSituation.Docked;
        internal WindowGroup Group;
        internal bool Opened;

        /// <summary>The tab that shows this window while it is docked or a document.</summary>
        internal readonly TabItem Tab = new TabItem();

        public DockableWindow()
        {
            Focusable = true;
            TextBlock title = new TextBlock();
            title.SetBinding(TextBlock.TextProperty, new Binding("Title") { Source = this });
            Button closeButton = new Button { Content = "\u00D7" };
            closeButton.Click += (s, e) => Close();
            optionsButton.Click += (s, e) => DockSite.ShowControls(this, optionsButton);
            Tab.Header = new StackPanel { Orientation = Orientation.Horizontal, Children = { title, optionsButton, closeButton } };
            // A right click on the tab asks for the same window menu as the options button.
            Tab.MouseRightButtonUp += (s, e) => DockSite.ShowControls(this, Tab);
            IsKeyboardFocusWithinChanged += (s, e) =>
            {
                if (IsKeyboardFocusWithin)
                {
                    DockSite.Activate(this);
                }
            };
        }

        public event EventHandler DockSituationChanged;

        public event CancelEventHandler Closing;

        public Guid Guid { get; set; } = Guid.NewGuid();

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        /// <summary>The site that shows this window; setting it adds the window to the site.</summary>
        public DockSite DockSite
        {
            get { return dockSite; }
            set
            {
                dockSite = value;
                if (!value.Windows.Contains(this))
                {
                    value.Windows.Add(this);
                }
            }
        }

        public DockSituation DockSituation
        {
            get { return Opened ? Place : DockSituation.None; }
        }

        /// <summary>True while the window is shown: floating, or the selected tab of its tab strip.</summary>
        public bool IsSelected
        {
            get { return Opened && (Place == DockSituation.Floating || (Tab.Parent is TabControl tabs && tabs.SelectedItem == Tab)); }
        }

        public bool IsLastActiveWindow
        {
            get { return DockSite.LastActiveWindow == this; }
        }

        public WindowCloseMethod CloseMethod { get; set; }

        public DockingRules DockingRules { get; set; } = new DockingRules(true, true, true);

        public bool ShowOptionsButton
        {
            get { return optionsButton.Visibility == Visibility.Visible; }
            set { optionsButton.Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
        }

        /// <summary>Opens the window where it was last shown and activates it.</summary>
        public void Open(WindowOpenMethod method)
        {
            Show(Place);
        }

        /// <summary>Opens the window in the same place as the given window.</summary>
        public void OpenWith(DockableWindow window)
        {
            Group = window.Group;
            Show(window.Place);
        }

        public void Dock(WindowOpenMethod method)
        {
            ShowIfAllowed(DockSituation.Docked);
        }

        public void Float(WindowOpenMethod method)
        {
            ShowIfAllowed(DockSituation.Floating);
        }

        public void Document(WindowOpenMethod method)
        {
            ShowIfAllowed(DockSituation.Document);
        }

        /// <summary>Closes the window unless a Closing handler cancels.</summary>
        public void Close()
        {
            if (!Opened)
            {
                return;
            }
            CancelEventArgs e = new CancelEventArgs();
            Closing?.Invoke(this, e);
            if (e.Cancel)
            {
                return;
            }
            Move(Place, false);
            if (CloseMethod == WindowCloseMethod.OnClearText)
            {
                DockSite.Windows.Remove(this);
            }
            if (IsLastActiveWindow)
            {
                DockSite.Activate(DockSite.SelectedDocument);
            }
        }

        /// <summary>Sets where the window is and whether it is open, relays out the site and reports a change.</summary>
        internal void Move(DockSituation place, bool open)
        {
            DockSituation old = DockSituation;
            Place = place;
            Opened = open;
            DockSite.Rebuild();
            // A window that opens comes to the front of its tab strip before its change is reported.
            if (open && old == DockSituation.None && Tab.Parent is TabControl tabs)
            {
                tabs.SelectedItem = Tab;
            }
            if (DockSituation != old)
            {
                DockSituationChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        private void ShowIfAllowed(DockSituation place)
        {
            if (DockingRules.Allows(place))
            {
                Show(place);
            }
        }

        private void Show(DockSituation place)
        {
            if (!Opened || Place != place)
            {
                Move(place, true);
            }
            DockSite.Activate(this);
        }
    }

    /// <summary>A window that starts as a tabbed document.</summary>
    public class DocumentWindow : DockableWindow
    {
        public DocumentWindow()
        {
            Place = DockSituation.Document;
        }
    }
}

// Stand-in for the docking library's dock site: docked panes in tab strips beside a tab strip of documents, floating panes in their own windows.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Markup;

namespace Divelements.SandDock
{
    /// <summary>
    /// Keeps every registered window in one list and lays them out again from scratch in Rebuild
    /// whenever one moves, opens or closes: windows with no WindowGroup share one bottom tab strip,
    /// each WindowGroup gets its own, and these open strips stack in the right-hand panel. Document
    /// windows go in the central tab strip, and floating windows each get their own owned frame.
    /// EndInit registers the windows declared in markup. A window inside a DocumentContainer starts
    /// as a document and any other starts docked, and each window keeps the nearest enclosing
    /// WindowGroup. Layout text is one "Guid,Place,Opened" line per window. Tab selection changes
    /// made during Rebuild do not change the active window.
    /// </summary>
    [ContentProperty("Items")]
    public class DockSite : Decorator
    {
        internal readonly List<DockableWindow> Windows = new List<DockableWindow>();
        private readonly TabControl documentTabs = new TabControl();
        private readonly UniformGrid sidePanel = new UniformGrid { Columns = 1, Width = 280 };
        private readonly Dictionary<object, TabControl> groupTabs = new Dictionary<object, TabControl>();
        private readonly Dictionary<DockableWindow, Window> floats = new Dictionary<DockableWindow, Window>();
        private bool rebuilding;

        public DockSite()
        {
            Focusable = true;
            DockPanel.SetDock(sidePanel, Dock.Right);
            documentTabs.SelectionChanged += OnTabSelectionChanged;
            Child = new DockPanel { Children = { sidePanel, documentTabs } };
        }

        public event EventHandler LastActiveWindowChanged;

        public event EventHandler<ShowWindowControlsEventArgs> ShowWindowControls;

        /// <summary>The containers declared in markup; their windows join the site when it is initialized.</summary>
        public Collection<SplitContainer> Items { get; } = new Collection<SplitContainer>();

        public DockableWindow LastActiveWindow { get; private set; }

        internal DockableWindow SelectedDocument
        {
            get { return (documentTabs.SelectedItem as TabItem)?.Content as DockableWindow; }
        }

        public DockableWindow[] GetAllWindows()
        {
            return Windows.ToArray();
        }

        public DockableWindow FindWindow(Guid guid)
        {
            return Windows.Find(w => w.Guid == guid);
        }

        /// <summary>One line per window: Guid, where it is shown when open, and True or False for open.
        /// Windows dropped on close (WindowCloseMethod.OnClearText) are written only when includeTransient is true.</summary>
        public string GetLayout(bool includeTransient)
        {
            StringBuilder layout = new StringBuilder();
            foreach (DockableWindow window in Windows.Where(w => includeTransient || w.CloseMethod != WindowCloseMethod.OnClearText))
            {
                layout.AppendLine(window.Guid + "," + window.Place + "," + window.Opened);
            }
            return layout.ToString();
        }

        /// <summary>Moves, opens and closes the windows named in a GetLayout text; unknown Guids are skipped.</summary>
        public void SetLayout(string layout)
        {
            foreach (string line in layout.Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            {
                string[] fields = line.Split(',');
                DockableWindow window = FindWindow(Guid.Parse(fields[0]));
                if (window == null)
                {
                    continue;
                }
                DockSituation place = Enum.Parse<DockSituation>(fields[1]);
                place = place == DockSituation.None ? window.Place : place;
                if (bool.Parse(fields[2]))
                {
                    window.Move(place, true);
                }
                else
                {
                    window.Close();
                    window.Place = place;
                }
            }
        }

        public override void EndInit()
        {
            base.EndInit();
            foreach (SplitContainer container in Items)
            {
                Register(container, container is DocumentContainer ? DockSituation.Document : DockSituation.Docked, null);
            }
            Rebuild();
        }

        internal void Activate(DockableWindow window)
        {
            if (window == LastActiveWindow)
            {
                return;
            }
            LastActiveWindow = window;
            if (window?.Tab.Parent is TabControl tabs)
            {
                tabs.SelectedItem = window.Tab;
            }
            if (window != null && floats.TryGetValue(window, out Window frame))
            {
                frame.Activate();
            }
            LastActiveWindowChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Asks the handlers of ShowWindowControls for a menu and opens it under the options button or tab.</summary>
        internal void ShowControls(DockableWindow window, UIElement placementTarget)
        {
            Activate(window);
            ShowWindowControlsEventArgs e = new ShowWindowControlsEventArgs(window);
            ShowWindowControls?.Invoke(this, e);
            if (e.ContextMenu != null)
            {
                e.ContextMenu.PlacementTarget = placementTarget;
                e.ContextMenu.IsOpen = true;
            }
        }

        /// <summary>Puts every open window in its tab strip or floating window again.</summary>
        internal void Rebuild()
        {
            rebuilding = true;
            List<DockableWindow> selected = Windows.Where(w => w.IsSelected).ToList();
            foreach (KeyValuePair<DockableWindow, Window> pair in floats.Where(p => p.Key.DockSituation != DockSituation.Floating).ToList())
            {
                ((DockPanel)pair.Value.Content).Children.Remove(pair.Key);
                floats.Remove(pair.Key);
                pair.Value.Close();
            }
            documentTabs.Items.Clear();
            foreach (TabControl tabs in groupTabs.Values)
            {
                tabs.Items.Clear();
            }
            foreach (DockableWindow window in Windows.Where(w => w.DockSituation != DockSituation.None))
            {
                if (window.DockSituation == DockSituation.Floating)
                {
                    window.Tab.Content = null;
                    Float(window);
                    continue;
                }
                window.Tab.Content = window;
                TabControl tabs = window.DockSituation == DockSituation.Document ? documentTabs : GroupTabs(window.Group);
                tabs.Items.Add(window.Tab);
                if (selected.Contains(window) || tabs.SelectedItem == null)
                {
                    tabs.SelectedItem = window.Tab;
                }
            }
            sidePanel.Children.Clear();
            foreach (TabControl tabs in groupTabs.Values.Where(t => t.HasItems))
            {
                sidePanel.Children.Add(tabs);
            }
            rebuilding = false;
        }

        private void Register(SplitContainer container, DockSituation place, WindowGroup group)
        {
            foreach (object item in container.Items)
            {
                if (item is DockableWindow window)
                {
                    window.DockSite = this;
                    window.Group = group;
                    window.Place = place;
                    window.Opened = true;
                }
                else
                {
                    Register((SplitContainer)item, item is DocumentContainer ? DockSituation.Document : place, (item as WindowGroup) ?? group);
                }
            }
        }

        private TabControl GroupTabs(WindowGroup group)
        {
            object key = (object)group ?? this;
            if (!groupTabs.TryGetValue(key, out TabControl tabs))
            {
                tabs = new TabControl { TabStripPlacement = Dock.Bottom };
                tabs.SelectionChanged += OnTabSelectionChanged;
                groupTabs.Add(key, tabs);
            }
            return tabs;
        }

        /// <summary>Shows a floating window in its own frame, with an options button above it.</summary>
        private void Float(DockableWindow window)
        {
            if (!floats.ContainsKey(window))
            {
                Button optionsButton = new Button { Content = "\u25BE", HorizontalAlignment = HorizontalAlignment.Right };
                optionsButton.Visibility = window.ShowOptionsButton ? Visibility.Visible : Visibility.Collapsed;
                optionsButton.Click += (s, e) => ShowControls(window, optionsButton);
                DockPanel.SetDock(optionsButton, Dock.Top);
                Window frame = new Window { Owner = Window.GetWindow(this), Width = 320, Height = 400, ShowInTaskbar = false };
                // The frame is a tree of its own, so it takes the owner's command bindings: commands and their keys reach them as from a docked window.
                frame.CommandBindings.AddRange(frame.Owner.CommandBindings);
                frame.Content = new DockPanel { Children = { optionsButton, window } };
                frame.SetBinding(Window.TitleProperty, new Binding("Title") { Source = window });
                frame.Activated += (s, e) => Activate(window);
                // The frame cannot be closed from inside its own Closing, so the window's Close runs afterwards.
                frame.Closing += (s, e) =>
                {
                    if (window.DockSituation == DockSituation.Floating)
                    {
                        e.Cancel = true;
                        Dispatcher.BeginInvoke(new Action(window.Close));
                    }
                };
                floats.Add(window, frame);
                frame.Show();
            }
        }

        private void OnTabSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!rebuilding && e.OriginalSource == sender && ((TabControl)sender).SelectedItem is TabItem tab)
            {
                Activate(tab.Content as DockableWindow);
            }
        }
    }
}

// Stand-in for the docking library's enumerations, rules and event arguments.
using System;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.divelements.co.uk/wpf/sanddock", "Divelements.SandDock")]

namespace Divelements.SandDock
{
    /// <summary>Where a window is shown; None while it is closed.</summary>
    public enum DockSituation
    {
        None,
        Docked,
        Floating,
        Document
    }

    /// <summary>How a window is opened: on screen and activated.</summary>
    public enum WindowOpenMethod
    {
        OnScreenActivate
    }

    /// <summary>Hide keeps a closed window in its site to be opened again; OnClearText drops it from the site.</summary>
    public enum WindowCloseMethod
    {
        Hide,
        OnClearText
    }

    /// <summary>Which situations the user may move a window to with Dock, Float and Document.</summary>
    public class DockingRules
    {
        private readonly bool docked;
        private readonly bool floating;
        private readonly bool document;

        public DockingRules(bool docked, bool floating, bool document)
        {
            this.docked = docked;
            this.floating = floating;
            this.document = document;
        }

        internal bool Allows(DockSituation situation)
        {
            return situation == DockSituation.Docked ? docked : situation == DockSituation.Floating ? floating : document;
        }
    }

    /// <summary>Asks the handler for the menu that a window's options button shows.</summary>
    public class ShowWindowControlsEventArgs : EventArgs
    {
        public ShowWindowControlsEventArgs(DockableWindow window)
        {
            Window = window;
        }

        public DockableWindow Window { get; }

        public ContextMenu ContextMenu { get; set; }
    }
}

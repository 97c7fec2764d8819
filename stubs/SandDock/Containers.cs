// Stand-in for the docking library's layout containers, which declare where a dock site's windows start.
using System.Collections.ObjectModel;
using System.Windows.Markup;

namespace Divelements.SandDock
{
    /// <summary>Holds window groups (or windows); its windows start docked.</summary>
    [ContentProperty("Items")]
    public class SplitContainer
    {
        public Collection<object> Items { get; } = new Collection<object>();
    }

    /// <summary>Windows that share one tab strip while docked.</summary>
    public class WindowGroup : SplitContainer
    {
    }

    /// <summary>Its windows start as tabbed documents.</summary>
    public class DocumentContainer : SplitContainer
    {
    }
}

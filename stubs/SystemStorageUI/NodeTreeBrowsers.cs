// Stand-in for the host platform's system definition browser controls: trees of the nodes below a start node.
namespace NationalInstruments.VeriStand.SystemStorageUI
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Controls;
    using NationalInstruments.VeriStand.SystemStorage;

    /// <summary>The kind of browser a display filter is for; both kinds show the nodes the filter accepts.</summary>
    public enum ISystemDefinitionBrowserFilterType
    {
        StimulusProfileBrowser,
        ChannelType
    }

    public delegate void TreeCheckboxChangeHandler(BaseNodeType[] checkedNodes);

    public delegate void ItemsSelectionChangeHandler(BaseNodeType[] selectedItems);

    public delegate void NodeDoubleClickHandler(BaseNodeType item);

    /// <summary>A tree of the visible nodes below StartNode that match, under the branches that hold them.</summary>
    public abstract class NodeTreeBrowser : UserControl
    {
        private BaseNodeType startNode;

        protected readonly TreeView Tree = new TreeView();

        protected NodeTreeBrowser()
        {
            Content = Tree;
        }

        public BaseNodeType StartNode
        {
            get { return startNode; }
            set
            {
                startNode = value;
                Refresh();
            }
        }

        protected abstract bool Matches(BaseNodeType node);

        protected virtual object Header(BaseNodeType node, bool match) => node.Name;

        protected void Refresh()
        {
            Tree.Items.Clear();
            if (startNode != null)
            {
                AddChildren(Tree, startNode);
            }
        }

        private void AddChildren(ItemsControl parent, BaseNodeType node)
        {
            foreach (BaseNodeType child in node.GetNodeChildren(false, TraversalMode.DirectDescendants))
            {
                TreeViewItem item = new TreeViewItem { Tag = child, ToolTip = child.Description.Length > 0 ? child.Description : null };
                AddChildren(item, child);
                bool match = Matches(child);
                if (match || item.Items.Count > 0)
                {
                    item.Header = Header(child, match);
                    parent.Items.Add(item);
                }
            }
        }
    }

    /// <summary>A tree with a check box on each node that the display filter accepts.</summary>
    public class SystemDefinitionBrowser : NodeTreeBrowser
    {
        private readonly List<BaseNodeType> checkedNodes = new List<BaseNodeType>();
        private ITraverseNodeFilter filter;

        public event TreeCheckboxChangeHandler OnTreeCheckboxChange;

        public void SetSystemDefinitionDisplayFilter(ISystemDefinitionBrowserFilterType type, ITraverseNodeFilter filter)
        {
            this.filter = filter;
            Refresh();
        }

        public void SetCheckBoxSelections(BaseNodeType[] nodes)
        {
            checkedNodes.Clear();
            checkedNodes.AddRange(nodes);
            Refresh();
        }

        /// <summary>The checked nodes in the order they were checked; with filtered, only those the filter accepts.</summary>
        public IEnumerable<BaseNodeType> GetCheckBoxSelections(bool filtered)
        {
            return checkedNodes.Where(node => !filtered || Matches(node)).ToArray();
        }

        protected override bool Matches(BaseNodeType node) => filter == null || filter.CheckWithFilter(node);

        protected override object Header(BaseNodeType node, bool match)
        {
            if (!match)
            {
                return node.Name;
            }
            CheckBox box = new CheckBox { Content = node.Name, IsChecked = checkedNodes.Contains(node) };
            box.Click += (sender, e) =>
            {
                checkedNodes.Remove(node);
                if (box.IsChecked == true)
                {
                    checkedNodes.Add(node);
                }
                OnTreeCheckboxChange?.Invoke(checkedNodes.ToArray());
            };
            return box;
        }
    }

    /// <summary>A tree of the channels and aliases; selecting one reports it, double clicking reports any node.</summary>
    public class StorageChannelAndAliasBrowser : NodeTreeBrowser
    {
        public StorageChannelAndAliasBrowser()
        {
            Tree.SelectedItemChanged += (sender, e) =>
            {
                BaseNodeType node = (Tree.SelectedItem as TreeViewItem)?.Tag as BaseNodeType;
                OnItemsSelectionChange?.Invoke(node != null && Matches(node) ? new[] { node } : new BaseNodeType[0]);
            };
            Tree.MouseDoubleClick += (sender, e) =>
            {
                if (Tree.SelectedItem is TreeViewItem item)
                {
                    OnDblClicked?.Invoke((BaseNodeType)item.Tag);
                }
            };
        }

        public event ItemsSelectionChangeHandler OnItemsSelectionChange;

        public event NodeDoubleClickHandler OnDblClicked;

        protected override bool Matches(BaseNodeType node) => node is ChannelType || node is AliasType;
    }
}

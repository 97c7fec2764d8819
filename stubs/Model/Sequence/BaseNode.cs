// Stand-in for the host platform's sequence node tree base class.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;

namespace NationalInstruments.VeriStand.RealTimeSequenceDefinitionApi
{
    public abstract class BaseNode : INotifyPropertyChanged, ICloneable
    {
        private readonly ObservableCollection<BaseNode> children = new ObservableCollection<BaseNode>();
        private string description = string.Empty;

        protected BaseNode()
        {
            Children = new ReadOnlyObservableCollection<BaseNode>(children);
        }

        // Copies the settable simple properties and a deep copy of the children.
        protected BaseNode(BaseNode copy) : this()
        {
            NodeXml.CopyProperties(copy, this);
            foreach (BaseNode child in copy.Children)
            {
                AppendChild((BaseNode)child.Clone());
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public ReadOnlyObservableCollection<BaseNode> Children { get; }

        public BaseNode Parent { get; private set; }

        public RootNode Root => (Parent == null ? this : Parent.Root) as RootNode;

        public int Index => Parent == null ? -1 : Parent.children.IndexOf(this);

        public virtual string Uid => GetType().Name;

        public virtual string ResXKey => null;

        [PropertyUIDisplay("Description"), MultilineString]
        public string Description
        {
            get => description;
            set => Set(ref description, value);
        }

        // A node is removable when its parent holds a free list of its type (fixed children are not).
        public bool IsRemovable => Parent != null && Parent.AcceptsChild(GetType());

        // The child types a node holds in a free list; nodes with fixed children accept none.
        protected virtual bool AcceptsChild(Type childType) => false;

        public bool IsChildTypeInsertableAt(int index, Type childType)
        {
            return index >= 0 && index <= children.Count && AcceptsChild(childType);
        }

        public void AppendChild(BaseNode child) => InsertChild(children.Count, child);

        public void InsertChild(int index, BaseNode child)
        {
            child.Parent?.children.Remove(child);
            child.Parent = this;
            children.Insert(index, child);
        }

        public void ReplaceChild(BaseNode oldChild, BaseNode newChild)
        {
            int index = children.IndexOf(oldChild);
            newChild.Parent?.children.Remove(newChild);
            newChild.Parent = this;
            oldChild.Parent = null;
            children[index] = newChild;
        }

        public void Remove()
        {
            Parent?.children.Remove(this);
            Parent = null;
        }

        internal void ClearChildren()
        {
            foreach (BaseNode child in children)
            {
                child.Parent = null;
            }
            children.Clear();
        }

        // Fixed children live at fixed positions in Children.
        protected T ChildAt<T>(int index) where T : BaseNode => (T)children[index];

        public T Find<T>(Predicate<T> match) where T : BaseNode
        {
            return children.OfType<T>().FirstOrDefault(n => match(n));
        }

        public T FindRecursive<T>(Predicate<T> match) where T : BaseNode
        {
            return Descendants().OfType<T>().FirstOrDefault(n => match(n));
        }

        // Visits every descendant of type T in document order until the callback returns true;
        // returns the nodes visited.
        public List<T> FindAllRecursive<T>(Func<T, bool> stop) where T : BaseNode
        {
            List<T> visited = new List<T>();
            foreach (T node in Descendants().OfType<T>())
            {
                visited.Add(node);
                if (stop(node))
                {
                    break;
                }
            }
            return visited;
        }

        internal IEnumerable<BaseNode> Descendants()
        {
            foreach (BaseNode child in children.ToList())
            {
                yield return child;
                foreach (BaseNode node in child.Descendants())
                {
                    yield return node;
                }
            }
        }

        // The child-index path from the root to this node.
        internal IEnumerable<int> NodePath()
        {
            return Parent == null ? Enumerable.Empty<int>() : Parent.NodePath().Append(Index);
        }

        public virtual object Clone()
        {
            BaseNode clone = NodeXml.Create(GetType());
            NodeXml.CopyProperties(this, clone);
            foreach (BaseNode child in children)
            {
                clone.AppendChild((BaseNode)child.Clone());
            }
            return clone;
        }

        protected void Set<T>(ref T field, T value, [CallerMemberName] string name = null)
        {
            if (!EqualityComparer<T>.Default.Equals(field, value))
            {
                field = value;
                OnPropertyChanged(name);
            }
        }

        protected void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }

    public abstract class RootNode : BaseNode
    {
        protected RootNode()
        {
        }

        protected RootNode(RootNode copy) : base(copy)
        {
            FilePath = copy.FilePath;
        }

        public string FilePath { get; protected internal set; }
    }
}

// Stand-in for the host platform's tree view that reports item mouse-downs with the modifier key held.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace NationalInstruments.VeriStand.CommonUI
{
    public enum TreeViewEnhancedAction
    {
        LeftButtonPressed,
        RightButtonPressed
    }

    public class TreeViewEnhancedChangedEventArgs : EventArgs
    {
        public TreeViewEnhancedAction Action { get; set; }
        public Key SystemKey { get; set; }
        public IList<TreeViewItemEnhanced> Items { get; set; }
        public MouseButtonEventArgs MouseInfo { get; set; }
    }

    public class TreeViewEnhanced : TreeView
    {
        public event EventHandler<TreeViewEnhancedChangedEventArgs> TreeViewItemMouseDown;

        public void MouseDownTreeViewItemEnhanced(TreeViewItemEnhanced item, MouseButtonEventArgs e)
        {
            Key systemKey = Key.None;
            foreach (Key key in new[] { Key.LeftShift, Key.RightShift, Key.LeftCtrl, Key.RightCtrl })
            {
                if (Keyboard.IsKeyDown(key))
                {
                    systemKey = key;
                    break;
                }
            }
            if (TreeViewItemMouseDown != null)
            {
                TreeViewItemMouseDown(this, new TreeViewEnhancedChangedEventArgs
                {
                    Action = e.ChangedButton == MouseButton.Right ? TreeViewEnhancedAction.RightButtonPressed : TreeViewEnhancedAction.LeftButtonPressed,
                    SystemKey = systemKey,
                    Items = new List<TreeViewItemEnhanced> { item },
                    MouseInfo = e
                });
            }
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new TreeViewItemEnhanced();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is TreeViewItemEnhanced;
        }
    }

    public class TreeViewItemEnhanced : TreeViewItem
    {
        public TreeViewEnhanced OwningTreeViewEnhanced
        {
            get { return VisualTreeHelperUtil.FindVisualParent<TreeViewEnhanced>(this); }
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new TreeViewItemEnhanced();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is TreeViewItemEnhanced;
        }

        // Reported after the item takes focus, so a click in a tree that had no focus reaches that tree's listeners.
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            bool handled = e.Handled;
            base.OnMouseLeftButtonDown(e);
            if (!handled && OwningTreeViewEnhanced != null)
            {
                OwningTreeViewEnhanced.MouseDownTreeViewItemEnhanced(this, e);
            }
        }
    }
}

// Stand-in for the host platform's drag-and-drop helpers for trees.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace NationalInstruments.VeriStand.CommonUI
{
    // Copy and Move put a node in as the last child (as Append does); MoveLocationWithin is a place beside the target.
    [Flags]
    public enum DropEffects
    {
        None = 0,
        Append = 1,
        Prepend = 2,
        Replace = 4,
        Copy = Append,
        Move = Append,
        MoveLocationWithin = Prepend | Replace,
        All = Append | Prepend | Replace
    }

    public delegate void DragDataHandler(DependencyObject item, DataObject data, out bool allowMove);
    public delegate bool TestDependencyObjectHandler(DependencyObject item);
    public delegate void DependencyObjectHandler(DependencyObject item);
    public delegate void DoDropHandler(FrameworkElement target, IDataObject data, DropEffects location);
    public delegate DropEffects IsDropAllowedHandler(DependencyObject target, IDataObject data, out DragDropEffects preferredEffect);
    public delegate void InternalMoveHandler(FrameworkElement source, FrameworkElement target, IDataObject data, DropEffects location);

    // Drags the item container under the mouse out of a handled control; drops onto the item container under the mouse:
    // its upper third places before (Prepend), its lower third after (Replace), its middle inside (Append).
    public abstract class BaseDragDropHandler
    {
        private readonly HashSet<ItemsControl> handled = new HashSet<ItemsControl>();
        private DragDataHandler dragData;
        private TestDependencyObjectHandler testDraggable;
        private DependencyObjectHandler moved;
        private DoDropHandler doDrop;
        private IsDropAllowedHandler isDropAllowed;
        private Point start;
        private FrameworkElement pressed;
        private FrameworkElement dragging;
        private bool movedInternally;

        public InternalMoveHandler InternalMoveHandler { get; set; }

        public void SpecifyDrag(DragDataHandler dragDataHandler, TestDependencyObjectHandler testHandler, DependencyObjectHandler movedHandler)
        {
            dragData = dragDataHandler;
            testDraggable = testHandler;
            moved = movedHandler;
        }

        public void SpecifyDrop(DoDropHandler dropHandler, IsDropAllowedHandler allowedHandler)
        {
            doDrop = dropHandler;
            isDropAllowed = allowedHandler;
        }

        public void HandleObject(ItemsControl control)
        {
            if (handled.Add(control))
            {
                control.AllowDrop = true;
                control.PreviewMouseLeftButtonDown += OnMouseDown;
                control.PreviewMouseMove += OnMouseMove;
                control.DragOver += OnDragOver;
                control.Drop += OnDrop;
            }
        }

        public void UnhandleObject(ItemsControl control)
        {
            if (handled.Remove(control))
            {
                control.PreviewMouseLeftButtonDown -= OnMouseDown;
                control.PreviewMouseMove -= OnMouseMove;
                control.DragOver -= OnDragOver;
                control.Drop -= OnDrop;
            }
        }

        protected abstract FrameworkElement FindContainer(DependencyObject source);

        private void OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            start = e.GetPosition(null);
            pressed = FindContainer(e.OriginalSource as DependencyObject);
        }

        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            Vector distance = e.GetPosition(null) - start;
            if (e.LeftButton != MouseButtonState.Pressed || pressed == null || dragData == null
                || (Math.Abs(distance.X) < SystemParameters.MinimumHorizontalDragDistance && Math.Abs(distance.Y) < SystemParameters.MinimumVerticalDragDistance)
                || (testDraggable != null && !testDraggable(pressed)))
            {
                return;
            }
            dragging = pressed;
            pressed = null;
            DataObject data = new DataObject();
            bool allowMove;
            dragData(dragging, data, out allowMove);
            movedInternally = false;
            DragDropEffects result = DragDrop.DoDragDrop(dragging, data, allowMove ? DragDropEffects.Copy | DragDropEffects.Move : DragDropEffects.Copy);
            if (result == DragDropEffects.Move && !movedInternally && moved != null)
            {
                moved(dragging);
            }
            dragging = null;
        }

        private DropEffects Location(DragEventArgs e, out FrameworkElement target, out DragDropEffects preferred)
        {
            preferred = DragDropEffects.None;
            target = FindContainer(e.OriginalSource as DependencyObject);
            if (target == null || isDropAllowed == null)
            {
                return DropEffects.None;
            }
            DropEffects allowed = isDropAllowed(target, e.Data, out preferred);
            Control control = target as Control;
            FrameworkElement header = control != null && control.Template != null ? control.Template.FindName("PART_Header", control) as FrameworkElement : null;
            double y = e.GetPosition(target).Y / Math.Max(1, (header ?? target).ActualHeight);
            DropEffects[] order = y < 1.0 / 3 ? new[] { DropEffects.Prepend, DropEffects.Append, DropEffects.Replace }
                : y > 2.0 / 3 ? new[] { DropEffects.Replace, DropEffects.Append, DropEffects.Prepend }
                : new[] { DropEffects.Append, DropEffects.Replace, DropEffects.Prepend };
            foreach (DropEffects location in order)
            {
                if ((allowed & location) == location)
                {
                    return location;
                }
            }
            return DropEffects.None;
        }

        private void OnDragOver(object sender, DragEventArgs e)
        {
            FrameworkElement target;
            DragDropEffects preferred;
            e.Effects = Location(e, out target, out preferred) == DropEffects.None ? DragDropEffects.None : preferred & e.AllowedEffects;
            e.Handled = true;
        }

        private void OnDrop(object sender, DragEventArgs e)
        {
            FrameworkElement target;
            DragDropEffects preferred;
            DropEffects location = Location(e, out target, out preferred);
            e.Handled = true;
            e.Effects = location == DropEffects.None || target == dragging ? DragDropEffects.None : preferred & e.AllowedEffects;
            if (e.Effects == DragDropEffects.None)
            {
                return;
            }
            if (dragging != null && e.Effects == DragDropEffects.Move && InternalMoveHandler != null)
            {
                movedInternally = true;
                InternalMoveHandler(dragging, target, e.Data, location);
            }
            else if (doDrop != null)
            {
                doDrop(target, e.Data, location);
            }
        }
    }

    public class TreeViewDragDropHandler : BaseDragDropHandler
    {
        public TreeViewDragDropHandler(object owner)
        {
        }

        protected override FrameworkElement FindContainer(DependencyObject source)
        {
            return VisualTreeHelperUtil.FindVisualParent<TreeViewItem>(source);
        }
    }
}

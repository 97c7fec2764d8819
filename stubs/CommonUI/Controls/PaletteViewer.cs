// Stand-in for the host platform's palette tree: shows a palette root, drags and double-clicks its items.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace NationalInstruments.VeriStand.CommonUI
{
    public delegate void PaletteItemHandler(object item);

    public class PaletteViewer : UserControl
    {
        private readonly TreeView tree = new TreeView();
        private PaletteRoot paletteRoot;
        private Point start;

        public PaletteViewer()
        {
            FrameworkElementFactory panel = new FrameworkElementFactory(typeof(StackPanel));
            panel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            FrameworkElementFactory glyph = new FrameworkElementFactory(typeof(Image));
            glyph.SetBinding(Image.SourceProperty, new Binding("Glyph"));
            glyph.SetValue(Image.MaxHeightProperty, 16.0);
            FrameworkElementFactory name = new FrameworkElementFactory(typeof(TextBlock));
            name.SetBinding(TextBlock.TextProperty, new Binding("DisplayName"));
            name.SetValue(TextBlock.MarginProperty, new Thickness(3, 0, 0, 0));
            panel.AppendChild(glyph);
            panel.AppendChild(name);
            tree.ItemTemplate = new HierarchicalDataTemplate { ItemsSource = new Binding("Children"), VisualTree = panel };
            tree.PreviewMouseLeftButtonDown += (sender, e) => start = e.GetPosition(null);
            tree.PreviewMouseMove += OnMouseMove;
            tree.MouseDoubleClick += OnDoubleClick;
            tree.KeyDown += OnKeyDown;
            Content = tree;
        }

        public event PaletteItemHandler ItemDoubleClicked;

        // Fills the drag data from the dragged item's Item.
        public Action<DataObject, object> AddDragDataHandler { get; set; }

        // When true, Delete removes the selected entry.
        public bool Editable { get; set; }

        public PaletteRoot PaletteRoot
        {
            get { return paletteRoot; }
            set
            {
                paletteRoot = value;
                tree.ItemsSource = value == null ? null : value.Children;
            }
        }

        private AbstractPaletteBase EntryAt(object source)
        {
            TreeViewItem container = VisualTreeHelperUtil.FindVisualParent<TreeViewItem>(source as DependencyObject);
            return container == null ? null : container.DataContext as AbstractPaletteBase;
        }

        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            Vector distance = e.GetPosition(null) - start;
            AbstractPaletteBase entry = EntryAt(e.OriginalSource);
            if (e.LeftButton == MouseButtonState.Pressed && entry is PaletteItem && AddDragDataHandler != null
                && (Math.Abs(distance.X) >= SystemParameters.MinimumHorizontalDragDistance || Math.Abs(distance.Y) >= SystemParameters.MinimumVerticalDragDistance))
            {
                DataObject data = new DataObject();
                AddDragDataHandler(data, entry.Item);
                DragDrop.DoDragDrop(tree, data, DragDropEffects.Copy);
            }
        }

        private void OnDoubleClick(object sender, MouseButtonEventArgs e)
        {
            AbstractPaletteBase entry = EntryAt(e.OriginalSource);
            if (entry is PaletteItem && ItemDoubleClicked != null)
            {
                ItemDoubleClicked(entry.Item);
                e.Handled = true;
            }
        }

        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            AbstractPaletteBase entry = tree.SelectedItem as AbstractPaletteBase;
            if (Editable && e.Key == Key.Delete && entry != null)
            {
                entry.Remove();
                e.Handled = true;
            }
        }
    }
}

// Stand-in for the host platform's view helpers: converter base, sorting and grouping, tree walks, placeholder brushes.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;

namespace NationalInstruments.VeriStand.CommonUI
{
    // Lets a converter be written in XAML as a markup extension.
    public abstract class BaseValueConverter : MarkupExtension
    {
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }

    // The source type that the error converters name in their value conversion attribute.
    public class Error
    {
    }

    // Keeps group and sort descriptions (one per property) and applies them to whatever view is set.
    public class SortingGrouping
    {
        private readonly List<string> groups = new List<string>();
        private readonly List<string> sorts = new List<string>();
        private ICollectionView view;

        public ListSortDirection SortAscDesc { get; set; }

        public ICollectionView View
        {
            get { return view; }
            set { view = value; Apply(); }
        }

        public void CreateGroupDescription(string propertyName, int index = -1)
        {
            Insert(groups, propertyName, index);
        }

        public void CreateSortDescription(string propertyName, int index)
        {
            Insert(sorts, propertyName, index);
        }

        private void Insert(List<string> list, string propertyName, int index)
        {
            list.Remove(propertyName);
            list.Insert(index < 0 || index > list.Count ? list.Count : index, propertyName);
            Apply();
        }

        private void Apply()
        {
            if (view == null)
            {
                return;
            }
            using (view.DeferRefresh())
            {
                if (view.GroupDescriptions != null)
                {
                    view.GroupDescriptions.Clear();
                    groups.ForEach(name => view.GroupDescriptions.Add(new PropertyGroupDescription(name)));
                }
                view.SortDescriptions.Clear();
                sorts.ForEach(name => view.SortDescriptions.Add(new SortDescription(name, SortAscDesc)));
            }
        }
    }

    public static class VisualTreeHelperUtil
    {
        private static DependencyObject GetParent(DependencyObject element)
        {
            return element is Visual || element is System.Windows.Media.Media3D.Visual3D ? VisualTreeHelper.GetParent(element) : LogicalTreeHelper.GetParent(element);
        }

        // The element itself or its nearest ancestor of the type.
        public static T FindVisualParent<T>(DependencyObject element) where T : DependencyObject
        {
            while (element != null && !(element is T))
            {
                element = GetParent(element);
            }
            return element as T;
        }

        // The first descendant of the type, depth first.
        public static T FindVisualChild<T>(DependencyObject element) where T : DependencyObject
        {
            for (int i = 0; element != null && i < VisualTreeHelper.GetChildrenCount(element); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(element, i);
                T found = child as T ?? FindVisualChild<T>(child);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        // The element or the data of the element, or of its nearest ancestor, that is of the type.
        public static void IdentifyObjectOfSpecificType<T>(DependencyObject element, ref T found) where T : class
        {
            for (; element != null; element = GetParent(element))
            {
                FrameworkElement frameworkElement = element as FrameworkElement;
                found = element as T ?? (frameworkElement != null ? frameworkElement.DataContext as T : null);
                if (found != null)
                {
                    return;
                }
            }
        }
    }

    // Backgrounds that say why a list is empty.
    public static class VisualBrushUtilities
    {
        public static VisualBrush NoDocumentSelected { get { return Text("No document selected"); } }
        public static VisualBrush NoErrorsOrWarnings { get { return Text("No errors or warnings"); } }
        public static VisualBrush NoErrorsOrWarningsNotCompiledYet { get { return Text("Not compiled yet"); } }
        public static VisualBrush HasNoProperties { get { return Text("No properties"); } }
        public static VisualBrush MultipleItemsSelected { get { return Text("Multiple items selected"); } }
        public static VisualBrush NoItemMatchesSearch { get { return Text("No item matches the search"); } }
        public static VisualBrush NoItemSelected { get { return Text("No item selected"); } }

        private static VisualBrush Text(string text)
        {
            return new VisualBrush(new TextBlock { Text = text, Foreground = Brushes.Gray, Margin = new Thickness(8) })
            {
                Stretch = Stretch.None,
                AlignmentX = AlignmentX.Center,
                AlignmentY = AlignmentY.Center
            };
        }
    }
}

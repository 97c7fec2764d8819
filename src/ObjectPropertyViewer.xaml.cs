/*
 * Shows a set of ObjectPropertyItems in two grouped, sorted list boxes: items in the Parameters
 * group in one list and all others in the main list. Assigning PropertyItems splits the items,
 * gives each list its own collection view, reapplies the current search filter and refreshes the
 * background hint brush. The search box filters both views by a case-insensitive substring of the
 * item name. The hint brush shows why no rows appear: no document, no properties, multiple
 * selection or no search match. Browse buttons in path editors open file or folder dialogs and
 * write the chosen path back to the item.
 */
using NationalInstruments.VeriStand.CommonUI;
using NationalInstruments.VeriStand.Internal;
using Microsoft.Win32;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace NationalInstruments.VeriStand.StimulusEditor
{

    public partial class ObjectPropertyViewer : UserControl, IContextHelp
    {
        /// <summary>
        /// Changing Document only refreshes the hint brush; it does not change the listed items.
        /// </summary>
        public static readonly DependencyProperty DocumentProperty = DependencyProperty.Register("Document", typeof(DocumentViewModel), typeof(ObjectPropertyViewer), new UIPropertyMetadata(null, DocumentChanged));
        public static readonly DependencyProperty ObjectTypeLabelProperty = DependencyProperty.Register("ObjectTypeLabel", typeof(string), typeof(ObjectPropertyViewer), new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public static readonly DependencyProperty ObjectTypeProperty = DependencyProperty.Register("ObjectType", typeof(string), typeof(ObjectPropertyViewer), new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        /// <summary>
        /// The default is an empty list, which InitializeListBoxView wraps in a view before any
        /// items are assigned. Every later assignment runs PropertyItemsValueChanged.
        /// </summary>
        public static readonly DependencyProperty PropertyItemsProperty = DependencyProperty.Register("PropertyItems", typeof(IEnumerable<ObjectPropertyItem>), typeof(ObjectPropertyViewer), new UIPropertyMetadata(new List<ObjectPropertyItem>(), PropertyItemsValueChanged));
        public static readonly DependencyProperty VSenseSequenceDataItemsProperty = DependencyProperty.Register("VSenseSequenceDataItems", typeof(IEnumerable<VSenseData>), typeof(ObjectPropertyViewer), new FrameworkPropertyMetadata(new List<VSenseData>(), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public static readonly DependencyProperty ReadOnlyModeProperty = DependencyProperty.Register("ReadOnlyMode", typeof(bool), typeof(ObjectPropertyViewer), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        private ContextHelp contextHelp;
        /// <summary>
        /// View, grouping and sorting for the main list. Its View must be set before
        /// ResetKeywordFilter, AddKeywordFilter or UpdateVisualBrush run, because they read it
        /// without a null check.
        /// </summary>
        private SortingGrouping sortingGrouping = new SortingGrouping();
        /// <summary>
        /// View for the parameter list. Its View is null whenever the current items hold no
        /// parameters, so every use checks for null.
        /// </summary>
        private SortingGrouping parameterGrouping = new SortingGrouping();
        /// <summary>
        /// Stays null until the first search input, which keeps AddKeywordFilter from installing a
        /// filter before anything has been typed.
        /// </summary>
        private string lowerCaseSearchText;
        private List<UIElement> elements = new List<UIElement>();

        public ObjectPropertyViewer()
        {
            // Runs before InitializeComponent so the main view and its grouping and sorting exist
            // before the XAML is loaded. ResetKeywordFilter in InitializeDefaultValues also
            // depends on that view.
            InitializeListBoxView();
            InitializeComponent();
            InitializeDefaultValues();
            // Points these two controls at this viewer, so their bindings resolve against its
            // ObjectType and ObjectTypeLabel properties.
            UI_TextBox_NodeType.DataContext = this;
            UI_Label_NodeType.DataContext = this;
            // Document starts as null and DocumentChanged has not fired yet, so the no-document
            // hint is set here directly.
            UI_ListBoxGrid.Background = VisualBrushUtilities.NoDocumentSelected;
        }

        public ContextHelp ContextHelpReference
        {
            set
            {
                contextHelp = value;
            }
        }

        public IEnumerable<ObjectPropertyItem> PropertyItems
        {
            get { return (IEnumerable<ObjectPropertyItem>)GetValue(PropertyItemsProperty); }
            set { SetValue(PropertyItemsProperty, value); }
        }

        public IEnumerable<VSenseData> VSenseSequenceDataItems
        {
            get { return (IEnumerable<VSenseData>)GetValue(VSenseSequenceDataItemsProperty); }
            set { SetValue(VSenseSequenceDataItemsProperty, value); }
        }

        public bool ReadOnlyMode
        {
            get { return (bool)GetValue(ReadOnlyModeProperty); }
            set { SetValue(ReadOnlyModeProperty, value); }
        }

        public string ObjectType
        {
            get { return (string)GetValue(ObjectTypeProperty); }
            set { SetValue(ObjectTypeProperty, value); }
        }

        public string ObjectTypeLabel
        {
            get { return (string)GetValue(ObjectTypeLabelProperty); }
            set { SetValue(ObjectTypeLabelProperty, value); }
        }

        public DocumentViewModel Document
        {
            get
            {
                return (DocumentViewModel)GetValue(DocumentProperty);
            }
            set
            {
                SetValue(DocumentProperty, value);
            }
        }

        private static void DocumentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ObjectPropertyViewer).UpdateVisualBrush();
        }

        private static void PropertyItemsValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var viewer = (ObjectPropertyViewer)d;
            var newItems = e.NewValue as IEnumerable<ObjectPropertyItem>;

            // Both queries are deferred, so the list boxes and views enumerate newItems again on
            // each refresh. Only items whose Group is exactly "Parameters" go to the parameter
            // list.
            var nonParameterItems = newItems == null ? null : newItems.Where(o => o.Group != "Parameters");
            var parameterItems = newItems == null ? Enumerable.Empty<ObjectPropertyItem>() : newItems.Where(o => o.Group == "Parameters");

            if (nonParameterItems != null)
            {
                viewer.UI_OPV_ListBox.ItemsSource = nonParameterItems;
                viewer.sortingGrouping.View = CollectionViewSource.GetDefaultView(nonParameterItems);
            }
            else
            {
                viewer.UI_OPV_ListBox.ItemsSource = null;
            }

            // Null items count as items without parameters, so the parameter list is cleared and
            // hidden with the main list.
            if (parameterItems != null)
            {
                // An empty parameter set clears and collapses the parameter list and its header.
                // It also nulls the view, so the later filter and brush code skip it.
                if (parameterItems.Any())
                {
                    viewer.UI_Parameters_ListBox.ItemsSource = parameterItems;
                    viewer.parameterGrouping.View = CollectionViewSource.GetDefaultView(parameterItems);
                    viewer.UI_Parameters_ListBox.Visibility = Visibility.Visible;
                    viewer.ParameterHeader.Visibility = Visibility.Visible;
                }
                else
                {
                    viewer.UI_Parameters_ListBox.ItemsSource = null;
                    viewer.parameterGrouping.View = null;
                    viewer.UI_Parameters_ListBox.Visibility = Visibility.Collapsed;
                    viewer.ParameterHeader.Visibility = Visibility.Collapsed;
                }
            }

            // Reapplies the current search filter once both new views are in place, and refreshes
            // the hint brush.
            viewer.AddKeywordFilter();
        }

        /// <summary>
        /// The checks run in priority order and the first match wins. The order is: no document; a
        /// GenericViewModel as the single selected node; an empty PropertyItems; every row removed
        /// by the search; and finally a null PropertyItems.
        /// </summary>
        private void UpdateVisualBrush()
        {
            VisualBrush visualBrush = null;

            if (Document == null)
            {
                visualBrush = VisualBrushUtilities.NoDocumentSelected;
            }
            else if (Document != null && Document.SingleSelectedNode is GenericViewModel)
            {
                visualBrush = VisualBrushUtilities.HasNoProperties;
            }
            else if (Document != null && PropertyItems != null)
            {
                IEnumerator e = PropertyItems.GetEnumerator();

                // An empty PropertyItems shows the multiple-selection hint, not the failed-search
                // hint.
                if (e != null && !e.MoveNext())
                {
                    visualBrush = VisualBrushUtilities.MultipleItemsSelected;
                }
                else
                {
                    // For example, searching "xyz" when no name contains it empties both views and
                    // gives NoItemMatchesSearch. Otherwise the background is cleared so the rows
                    // show.
                    if (sortingGrouping.View.IsEmpty && (parameterGrouping.View == null || parameterGrouping.View.IsEmpty))
                    {
                        visualBrush = VisualBrushUtilities.NoItemMatchesSearch;
                    }
                    else
                    {
                        visualBrush = null;
                    }
                }
            }
            else
            {
                visualBrush = VisualBrushUtilities.NoItemSelected;
            }

            UI_ListBoxGrid.Background = visualBrush;
        }

        /// <summary>
        /// Rows act as editors only and never stay selected: any selection is undone at once.
        /// Resetting SelectedIndex raises this handler again, which then sees -1 and stops.
        /// </summary>
        private void UI_OPV_ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            e.Handled = true;

            if (UI_OPV_ListBox.SelectedIndex != -1)
            {
                UI_OPV_ListBox.SelectedIndex = -1;
            }
        }

        /// <summary>
        /// Its values are turned into strings by EnumUtils.StringValueOf for the grouping and
        /// sorting setup in InitializeListBoxView.
        /// </summary>
        private enum PropertySorting
        {
            [System.ComponentModel.Description("Name")]
            Name,

            [System.ComponentModel.Description("Group")]
            Group,

            [System.ComponentModel.Description("Priority")]
            Priority
        };

        private void UI_SearchInput_SearchTextHasChanged(object sender, TextInputChangedEventArgs e)
        {
            // Lowercasing both here and in VisualFilterListKeyword makes the match
            // case-insensitive.
            this.lowerCaseSearchText = e.NewValue.ToLower();
            AddKeywordFilter();
        }

        /// <summary>
        /// Setting a view's Filter makes it re-run over the items. The visible rows and the
        /// emptiness test in UpdateVisualBrush then reflect the new text. Before the first search,
        /// the filters are left as they are.
        /// </summary>
        private void AddKeywordFilter()
        {
            if (this.lowerCaseSearchText != null)
            {
                this.sortingGrouping.View.Filter = this.VisualFilterListKeyword;
                if (this.parameterGrouping.View != null)
                {
                    this.parameterGrouping.View.Filter = this.VisualFilterListKeyword;
                }
            }
            UpdateVisualBrush();
        }

        private bool VisualFilterListKeyword(object node)
        {
            // An empty search text matches every name, because IndexOf of an empty string returns
            // 0. For example, "Port" becomes "port" and matches "ProxyPort". Each node must be an
            // ObjectPropertyItem with a non-null Name, or this throws.
            return (node as ObjectPropertyItem).Name.ToLower().IndexOf(this.lowerCaseSearchText) != -1;
        }

        /// <summary>
        /// Removes the search filter from both views, so every row shows again.
        /// </summary>
        private void ResetKeywordFilter()
        {
            this.sortingGrouping.View.Filter = null;
            if (this.parameterGrouping.View != null && this.parameterGrouping.View.Filter != null)
            {
                this.parameterGrouping.View.Filter = null;
            }
        }

        /// <summary>
        /// The path editors' browse button: its Tag names the dialog (Open, Save or Folder), and a
        /// chosen path becomes the item's value.
        /// </summary>
        private void BrowsePath(object sender, RoutedEventArgs e)
        {
            Button button = (Button)sender;
            ObjectPropertyItem item = (ObjectPropertyItem)button.DataContext;
            // Any Tag other than "Folder" or "Save" opens a file-open dialog.
            if ((string)button.Tag == "Folder")
            {
                OpenFolderDialog folderDialog = new OpenFolderDialog();
                // ShowDialog gives false or null when cancelled, so the item keeps its value
                // unless the user confirms.
                if (folderDialog.ShowDialog() == true)
                {
                    item.Value = folderDialog.FolderName;
                }
                return;
            }
            FileDialog fileDialog = (string)button.Tag == "Save" ? (FileDialog)new SaveFileDialog() : new OpenFileDialog();
            fileDialog.DefaultExt = item.DotFileExtension;
            // For example, with DotFileExtension ".csv" and FileTypename "CSV files", the filter
            // becomes "CSV files|*.csv" and the default extension is ".csv".
            fileDialog.Filter = item.FileTypename + "|*" + item.DotFileExtension;
            if (fileDialog.ShowDialog() == true)
            {
                item.Value = fileDialog.FileName;
            }
        }

        private void InitializeDefaultValues()
        {
            ResetKeywordFilter();
        }

        private void InitializeListBoxView()
        {
            this.sortingGrouping.SortAscDesc = ListSortDirection.Ascending;
            this.sortingGrouping.View = CollectionViewSource.GetDefaultView(PropertyItems);
            // Sets grouping from PropertySorting.Group and ascending sorting from
            // PropertySorting.Priority.
            this.sortingGrouping.CreateGroupDescription(EnumUtils.StringValueOf(PropertySorting.Group), -1);
            this.sortingGrouping.CreateSortDescription(EnumUtils.StringValueOf(PropertySorting.Priority), 0);
        }
    }
}

/*
 * Shows the compilation events bound to it as a list grouped by source file. A double-click on an
 * entry is reported to the host through ErrorDisplayRequestChanged. It listens to the document
 * lists of both the stimulus and stimulus profile caches. When a document closes, it drops the
 * events that belong to it or to no open document. When a document's display name changes, it
 * rewrites the source file of that document's events. Both updates mutate the bound collection in
 * place and then rerun the change callback by hand, so the view is regrouped and the background is
 * reset.
 */
using NationalInstruments.VeriStand.CommonUI;
using NationalInstruments.VeriStand.RealTimeSequenceDefinitionApi;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;

namespace NationalInstruments.VeriStand.StimulusEditor
{
    /// <summary>
    /// Interaction logic for ErrorsWarningsView.xaml
    /// </summary>
    public partial class ErrorsWarningsView : UserControl, INotifyPropertyChanged
    {

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Holds the collection view that the change callback replaces and regroups by
        /// CompilationEvent.SourceFile.
        /// </summary>
        SortingGrouping sortingGrouping;

        public event EventHandler ForceRecompileRequested;

        public delegate void ErrorDisplayRequest(object sender, ErrorWarningsEventArgs d);

        public event ErrorDisplayRequest ErrorDisplayRequestChanged;

        public static readonly DependencyProperty CompilationEventsProperty =
           DependencyProperty.Register("CompilationEvents", typeof(IEnumerable<CompilationEventPlusNode>),
           typeof(ErrorsWarningsView), new UIPropertyMetadata(null, CompilationEventsChanged));

        public static readonly DependencyProperty BusyShowProperty =
           DependencyProperty.Register("BusyShow", typeof(bool),
           typeof(ErrorsWarningsView), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>
        /// Defaults to 100 ms. Like BusyShow, it binds two-way unless a binding says otherwise.
        /// </summary>
        public static readonly DependencyProperty BusyDelayProperty =
           DependencyProperty.Register("BusyDelay", typeof(int),
           typeof(ErrorsWarningsView), new FrameworkPropertyMetadata(100, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));



        /// <summary>
        /// Show a busy widget
        /// </summary>
        public bool BusyShow
        {
            get { return (bool)GetValue(BusyShowProperty); }
            set { SetValue(BusyShowProperty, value); }
        }

        /// <summary>
        /// The collection of compilation events
        /// </summary>
        public IEnumerable<CompilationEventPlusNode> CompilationEvents
        {
            get { return (IEnumerable<CompilationEventPlusNode>)GetValue(CompilationEventsProperty); }
            set { SetValue(CompilationEventsProperty, value); }
        }

        /// <summary>
        /// time in milliseconds before busy widget is displayed
        /// </summary>
        public int BusyDelay
        {
            get { return (int)GetValue(BusyDelayProperty); }
            set { SetValue(BusyDelayProperty, value); }
        }


        /// <summary>
        /// Runs when the property is set and when UpdateErrorWarnings calls it directly after
        /// editing the list. A non-empty collection clears the background and an empty one shows
        /// the no-errors brush. A null collection leaves the background as it was, which at first
        /// is the not-compiled-yet brush.
        /// </summary>
        private static void CompilationEventsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ErrorsWarningsView view = d as ErrorsWarningsView;
            if (view != null)
            {
                view.sortingGrouping.View = System.Windows.Data.CollectionViewSource.GetDefaultView(e.NewValue);
                view.sortingGrouping.CreateGroupDescription("CompilationEvent.SourceFile");
                if (view.CompilationEvents != null)
                {

                    IEnumerator enumerator = view.CompilationEvents.GetEnumerator();
                    if (enumerator != null && enumerator.MoveNext())
                    {
                        view.UI_WarningsErrorsList.Background = null;
                        return;
                    }

                   view.UI_WarningsErrorsList.Background = VisualBrushUtilities.NoErrorsOrWarnings;
                }
            }
        }


        public ErrorsWarningsView()
        {
            InitializeComponent();
            // sortingGrouping must exist before any binding sets CompilationEvents, because the
            // change callback uses it without a null check.
            sortingGrouping = new SortingGrouping();
            UI_Grid.DataContext = this;

            Caches.Instance.Stimulus.DocumentsChanged += DocumentsChanged;
            Caches.Instance.StimulusProfile.DocumentsChanged += DocumentsChanged;

            UI_WarningsErrorsList.Background = VisualBrushUtilities.NoErrorsOrWarningsNotCompiledYet;
        }

        private void OnForceRecompileRequested(EventArgs e)
        {
            if (ForceRecompileRequested != null)
            {
                this.ForceRecompileRequested.Invoke(this, e);
            }          
        }

        private void OnErrorSelectionChanged(ErrorWarningsEventArgs e)
        {
            if (this.ErrorDisplayRequestChanged != null)
            {
                this.ErrorDisplayRequestChanged(this, e);
            }
        }

        private void UI_WarningsErrorsList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            CompilationEventPlusNode compilationDetails = UI_WarningsErrorsList.SelectedItem as CompilationEventPlusNode;
            if (compilationDetails != null)
            {
                OnErrorSelectionChanged(new ErrorWarningsEventArgs(compilationDetails));
            }
        }

        /// <summary>
        /// New documents get a PropertyChanged handler so renames can be tracked. Removed documents
        /// first have their events purged and then lose the handler.
        /// </summary>
        private void DocumentsChanged(object sender, CollectionChangeEventArgs e, ObservableCollection<DocumentViewModel> openDocuments)
        {
            switch (e.Action)
            {
                case CollectionChangeAction.Add:

                    DocumentViewModel addedDocument = e.Element as DocumentViewModel;

                    if (addedDocument != null)
                    {
                        addedDocument.PropertyChanged += model_PropertyChanged;
                    }

                    break;

                case CollectionChangeAction.Remove:

                    DocumentViewModel removedDocument = e.Element as DocumentViewModel;

                    UpdateErrorWarnings(removedDocument, UpdateAction.Remove, openDocuments);

                    if (removedDocument != null)
                    {

                        removedDocument.PropertyChanged -= model_PropertyChanged;
                    }

                    break;

            }
        }

        void model_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {


            // The name is lower-cased first, so "DisplayName" matches in any casing.
            if (e.PropertyName.ToLower() == "displayname")
            {
                UpdateErrorWarnings(sender as DocumentViewModel, UpdateAction.UpdateName, null);
            }
        }

        /// <summary>
        /// The work runs synchronously on the UI thread through Dispatcher.Invoke, because the
        /// events can come from elsewhere while the list is bound to the view. Nothing happens when
        /// the model or the collection is null.
        /// </summary>
        private void UpdateErrorWarnings(DocumentViewModel model, UpdateAction action, ObservableCollection<DocumentViewModel> openDocuments)
        {
            this.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)(() =>
                {
                    if (model != null && CompilationEvents != null)
                    {
                        string documentPath = FindDocumentName(model);
                        switch (action)
                        {
                            case UpdateAction.Remove:
                                {
                                    var collection = new List<CompilationEventPlusNode>();
                                    foreach (CompilationEventPlusNode node in CompilationEvents)
                                    {
                                        if (node.CompilationEvent.SourceFile == documentPath)
                                        {
                                            collection.Add(node);
                                        }
                                        else if (openDocuments != null)
                                        {
                                            // An event is also dropped when its source file
                                            // matches no open document. For example, with only
                                            // B.nivsstim open, closing A also removes leftover
                                            // events for C.
                                            if (!openDocuments.Any(viewModel => FindDocumentName(viewModel).Equals(node.CompilationEvent.SourceFile)) || openDocuments.Count == 0)
                                            {
                                                collection.Add(node);
                                            }
                                        }
                                    }

                                    foreach (CompilationEventPlusNode eventPlusNode in collection)
                                    {
                                        (CompilationEvents as List<CompilationEventPlusNode>).Remove(eventPlusNode);
                                    }
                                    // The list was changed in place, so the dependency property
                                    // does not report a change. Calling the callback rebuilds the
                                    // grouped view and updates the background.
                                    CompilationEventsChanged(this, new DependencyPropertyChangedEventArgs(ErrorsWarningsView.CompilationEventsProperty, null, CompilationEvents));
                                }
                                break;
                            case UpdateAction.UpdateName:
                                foreach (CompilationEventPlusNode node in CompilationEvents)
                                {
                                    // Events are matched to the renamed document by shared root
                                    // node rather than by the old name, which the rename has
                                    // already replaced.
                                    if (node.Node.OwnedBaseNode.Root == model.OwnedBaseNode.Root)
                                    {
                                        node.CompilationEvent.SetSourceFile(documentPath);
                                    }
                                }
                                CompilationEventsChanged(this, new DependencyPropertyChangedEventArgs(ErrorsWarningsView.CompilationEventsProperty, null, CompilationEvents));
                                break;
                        }
                    }
                }));
        }

        /// <summary>
        /// Unsaved documents have no file path, so their display name is used as the source file
        /// key. Once the file is saved, its path is used instead.
        /// </summary>
        private static string FindDocumentName(DocumentViewModel model)
        {
            return string.IsNullOrEmpty(model.DocumentFilePath) ? model.DisplayName : model.DocumentFilePath; 
        }

        private void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
    }
}

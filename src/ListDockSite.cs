/*
 * SandDock dock site that mirrors a bound Documents collection as one ListDocumentWindow per
 * document, each held in documentWindows at the same index as its document. Replacing Documents
 * rebuilds every window and moves the collection-changed subscription to the new collection; later
 * changes are applied by index. LastActiveDocumentObject stays in step with the active window both
 * ways: activating a window writes its content to the property, and setting the property to a
 * document opens that document's window. Closing a tracked window is cancelled and reported
 * through DocumentCloseRequested, so a window goes away only when its document leaves the
 * collection.
 */
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using Divelements.SandDock;

namespace NationalInstruments.VeriStand.StimulusEditor
{
    public class ListDockSite : DockSite, INotifyPropertyChanged
    {
        #region Dependency Properties

        /// <summary>
        /// The changed handler runs on every replacement of the whole collection.
        /// </summary>
        public static readonly DependencyProperty DocumentsProperty =
            DependencyProperty.Register("Documents", typeof(IEnumerable), typeof(ListDockSite),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None,
                DocumentCollectionReplacedHandler));

        /// <summary>
        /// Two-way by default, so a binding source receives the document the user activates.
        /// </summary>
        public static readonly DependencyProperty LastActiveDocumentObjectProperty =
            DependencyProperty.Register("LastActiveDocumentObject", typeof(object), typeof(ListDockSite),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                LastActiveDocumentObjectValueSetHandler));

        #endregion

        #region Private members

        /// <summary>
        /// Written through LastActiveDocumentWindow: set on activation and cleared when its window
        /// is removed.
        /// </summary>
        private DocumentWindow lastActiveDocumentWindow;
        /// <summary>
        /// Parallel to the documents: index i holds the window for the i-th document, and every
        /// handler maps indices through this rule.
        /// </summary>
        ObservableCollection<ListDocumentWindow> documentWindows;
        /// <summary>
        /// Copy of the last Documents value, kept so the old collection can still be unsubscribed
        /// after the dependency property already holds the new one.
        /// </summary>
        IEnumerable documents;
        #endregion

        public ListDockSite()
        {
            documentWindows = new ObservableCollection<ListDocumentWindow>();
            LastActiveWindowChanged += ActiveWindowChangedHandler;
        }

        #region Events

        /// <summary>
        /// Raised, when the close button of a document is pressed
        /// </summary>
        public event EventHandler DocumentCloseRequested;

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the list of documents
        /// </summary>
        public IEnumerable Documents
        {
            get { return (IEnumerable)GetValue(DocumentsProperty); }
            set { SetValue(DocumentsProperty, value); }
        }

        public object LastActiveDocumentObject
        {
            get { return GetValue(LastActiveDocumentObjectProperty); }
            set { SetValue(LastActiveDocumentObjectProperty, value); }
        }

        /// <summary>
        /// Gets the actual <see cref="DocumentWindow"/> that is displaying the last
        /// active document.
        /// </summary>
        /// <remarks>
        /// Use with care.  Manipulating the dock state may unexpectedly interact
        /// with the binding mechanisms for <see cref="Documents"/> and 
        /// <see cref="LastActiveDocumentObject"/>/
        /// </remarks>
        public DocumentWindow LastActiveDocumentWindow
        {
            get { return lastActiveDocumentWindow; }
            set
            {
                if (lastActiveDocumentWindow != value)
                {
                    lastActiveDocumentWindow = value;
                    NotifyPropertyChanged("LastActiveDocumentWindow");
                }
            }
        }

        #endregion

        private static void LastActiveDocumentObjectValueSetHandler(
            DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            // Only set the new active window in the control
            // when the content is valid and was not the last
            // one, to prevent endless loops.
            if (e.NewValue != null)
            {
                // Linear search by reference for the document's index, then the same index into
                // documentWindows; with documents [A,B,C] and new value B, i is 1 and window 1 is
                // opened.
                ListDockSite listDockSite = d as ListDockSite;
                int i = 0;
                bool found = false;
                foreach (Object o in listDockSite.Documents)
                {
                    if (o == e.NewValue)
                    {
                        found = true;
                        break;
                    }
                    i++;
                }

                if (found)
                {
                    ListDocumentWindow newlyActiveWindow = listDockSite.documentWindows[i];
                    // Opening is skipped when the window is already the last active one, as when
                    // ActiveWindowChangedHandler itself set the property.
                    if (!newlyActiveWindow.IsLastActiveWindow)
                    {
                        newlyActiveWindow.Open(WindowOpenMethod.OnScreenActivate);
                    }
                }
                else
                {
                    // document not found, reset to old one
                    listDockSite.LastActiveDocumentObject = e.OldValue;
                }
            }
        }

        /// <summary>
        /// Raised when the entire Documents collection is replaced
        /// with another collection.
        /// </summary>
        private static void DocumentCollectionReplacedHandler(
            DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            ListDockSite ctl = d as ListDockSite;
            if (ctl != null)
            {
                // disconnect from old collection
                INotifyCollectionChanged coll = ctl.documents as INotifyCollectionChanged;
                if (coll != null)
                {
                    coll.CollectionChanged -= ctl.DocumentCollectionChangedHandler;
                }
                // Order matters: unsubscribe from the old collection, swap, rebuild all windows,
                // then subscribe to the new one.
                ctl.documents = (IEnumerable)e.NewValue;
                ctl.RefillCollection();
                // connect to new collection
                coll = ctl.documents as INotifyCollectionChanged;
                if (coll != null)
                {
                    coll.CollectionChanged += ctl.DocumentCollectionChangedHandler;
                }
            }
        }

        /// <summary>
        /// Raised when the collection has changed .
        /// </summary>
        void DocumentCollectionChangedHandler(
            object sender,
            NotifyCollectionChangedEventArgs e)
        {
            int index;
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    // New windows are inserted at consecutive positions from NewStartingIndex to
                    // keep the parallel order; adding two at 1 to [A,B] puts them at 1 and 2.
                    index = e.NewStartingIndex;
                    foreach (IDocumentTitle o in e.NewItems)
                    {
                        AddDocument(o, index);
                        index++;
                    }
                    break;
                case NotifyCollectionChangedAction.Move:
                    int count = e.NewItems.Count;
                    // Moving earlier, item i goes from old+i to new+i: [A,B,C,D,E] with old 3, new
                    // 0 and count 2 becomes [D,A,B,C,E], then [D,E,A,B,C]. Moving later, each pass
                    // takes whatever now sits at the old index: old 0, new 3 and count 2 gives
                    // [B,C,D,E,A], then [C,D,E,A,B].
                    if (e.NewStartingIndex < e.OldStartingIndex)
                    {
                        for (int i = 0; i < count; i++)
                        {
                            documentWindows.Move(e.OldStartingIndex + i, e.NewStartingIndex + i);
                        }
                    }
                    else
                    {
                        for (int i = 0; i < count; i++)
                        {
                            documentWindows.Move(e.OldStartingIndex, e.NewStartingIndex + count - 1);
                        }
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    // Every pass removes at the same index because RemoveWindow shifts later
                    // windows down; removing two at 1 from [A,B,C,D] removes B, then C.
                    index = e.OldStartingIndex;
                    foreach (Object o in e.OldItems)
                    {
                        RemoveWindow(documentWindows[index]);
                    }
                    break;
                case NotifyCollectionChangedAction.Replace:
                    // Replace keeps the window objects and swaps their Content, which also resets
                    // each window's DataContext.
                    index = e.NewStartingIndex;
                    foreach (IDocumentTitle document in e.NewItems)
                    {
                        documentWindows[index].Content = document;
                        index++;
                    }
                    break;
                case NotifyCollectionChangedAction.Reset:
                    // Reset rebuilds everything from the stored documents field.
                    RefillCollection();
                    break;
            }
        }

        /// <summary>
        /// The SandDock Document Window attempts to close
        /// itself.
        /// </summary>
        void DocumentWindowClosingHandler(object sender, CancelEventArgs e)
        {
            // Windows no longer tracked close normally; RemoveWindow also unsubscribes before
            // closing its window.
            ListDocumentWindow documentWindow = (ListDocumentWindow)sender;
            if (documentWindows.Contains(documentWindow))
            {
                if (DocumentCloseRequested != null)
                {
                    // The sender passed on is the document, not the dock site or the window.
                    DocumentCloseRequested(documentWindow.Content, new EventArgs());
                }
                // A tracked window always stays open here; it is closed later by RemoveWindow once
                // the owner removes its document.
                e.Cancel = true;
            }
        }

        void ActiveWindowChangedHandler(object sender, EventArgs e)
        {
            // Active windows that are not DocumentWindows leave both properties unchanged; a
            // document window not tracked by this site sets the object to null.
            DocumentWindow window = LastActiveWindow as DocumentWindow;
            if (window != null)
            {
                LastActiveDocumentWindow = window;
                ListDocumentWindow listDocWindow = window as ListDocumentWindow;
                if (listDocWindow != null &&
                    documentWindows.Contains(listDocWindow))
                {
                    LastActiveDocumentObject = listDocWindow.Content;
                }
                else
                {
                    LastActiveDocumentObject = null;
                }
            }
        }

        /// <summary>
        /// Helper function to refill the collection
        /// </summary>
        void RefillCollection()
        {
            // The snapshot is needed because RemoveWindow changes documentWindows during the loop.
            foreach (ListDocumentWindow window in documentWindows.ToArray())
            {
                RemoveWindow(window);
            }
            // Each document is appended in collection order. A null collection leaves no windows.
            if (documents != null)
            {
                foreach (IDocumentTitle doc in documents)
                {
                    // Position -1 makes AddDocument append.
                    AddDocument(doc, -1);
                }
            }
        }

        /// <summary>
        /// Helper function to remove a window from the
        /// </summary>
        void RemoveWindow(ListDocumentWindow window)
        {
            // Unsubscribing first keeps the closing handler from cancelling this close.
            window.Closing -= DocumentWindowClosingHandler;
            documentWindows.Remove(window);
            window.Close();
            // Setting null runs the value-set handler, which ignores null.
            if (window.Content == LastActiveDocumentObject)
            {
                LastActiveDocumentObject = null;
            }
            if (window == LastActiveDocumentWindow)
            {
                LastActiveDocumentWindow = null;
            }
        }

        /// <summary>
        /// Helper function to add a window to the dock site
        /// </summary>
        ListDocumentWindow AddDocument(IDocumentTitle document, int position)
        {
            ListDocumentWindow window = new ListDocumentWindow(this, document);
            if (position >= 0)
            {
                // Insert throws if position is greater than the current window count.
                documentWindows.Insert(position, window);
            }
            else
            {
                documentWindows.Add(window);
            }

            // Ensure no more than 1 document window is open at a time.
            if (LastActiveDocumentWindow != null)
            {
                try
                {
                    // OpenWith opens the new window alongside the last active one; any failure
                    // there falls back to a plain open.
                    window.OpenWith(LastActiveDocumentWindow);
                    window.Open(WindowOpenMethod.OnScreenActivate);
                }
                catch 
                {
                    window.Open(WindowOpenMethod.OnScreenActivate);
                }
            }
            else
            {
                window.Open(WindowOpenMethod.OnScreenActivate);
            }
            // Subscribed only after opening, so closing is intercepted from then on.
            window.Closing += DocumentWindowClosingHandler;

            return window;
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

using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Collections.Generic;
using System.Linq;

namespace NationalInstruments.VeriStand.StimulusEditor
{
    /// <summary>
    /// Cache for document view models.
    /// </summary>
    /// <typeparam name="T">Type of the cache.</typeparam>
    internal class DocumentCache<T> where T : DocumentViewModel
    {
        #region Members

        private Func<string, T> openDocument;

        #endregion Members

        #region Events

        /// <summary>
        /// The event handler delegate for collection changed events.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The collection change event args.</param>
        /// <param name="documents">The list of open documents.</param>
        public delegate void CollectionChangeActionHandler(object sender, CollectionChangeEventArgs e, ObservableCollection<DocumentViewModel> documents);
        
        /// <summary>
        /// Called when the collection of documents has changed.
        /// </summary>
        public event CollectionChangeActionHandler DocumentsChanged;

        #endregion

        #region Constructors

        /// <summary>
        /// Base constructor for the Document Cache.  This is the function to use when opening documents.
        /// </summary>
        /// <param name="openDocumentDelegate">The open document item delegate.</param>
        public DocumentCache(Func<string, T> openDocumentDelegate)
        {
            openDocument = openDocumentDelegate;
        }

        #endregion


        private List<DocumentCacheItem> documents = new List<DocumentCacheItem>();

        /// <summary>
        /// Returns a new list on each call, so changing it does not change the cache.
        /// </summary>
        internal List<DocumentViewModel> Documents
        {
            get
            {
                List<DocumentViewModel> returnDocument = new List<DocumentViewModel>();
                foreach (DocumentCacheItem document in documents)
                {
                    returnDocument.Add(document.Document);
                }
                return returnDocument;
            }
        }

        /// <summary>
        /// Gets the document model at the specified index.
        /// </summary>
        /// <param name="identifier">Identifier of the document to open.  This either represents a document
        /// shorthand DisplayName, or the complete name to the document on disk</param>
        /// <returns>The document view model at the specified index.  If the set index doesn't exist on the cache, 
        /// it opens the document on disk and adds it to the cache.
        /// </returns>
        public T GetDocument(string identifier)
        {
            try
            {
                // Looks up by file path first, then by display name, and a hit adds one to the
                // reference count. A miss leaves foundItem null, so reading Document throws and
                // the catch block opens the file.
                DocumentCacheItem foundItem = documents.Find((DocumentCacheItem docitem) => docitem.Document.DocumentFilePath == identifier);
                if (foundItem == null)
                    foundItem = documents.Find((DocumentCacheItem docitem) => docitem.Document.DisplayName == identifier);
                if (foundItem != null)
                    foundItem.Count += 1;
                return foundItem.Document;
            }
            catch
            {
                // Only an existing file is opened, and the new document enters with a count of
                // one; otherwise null is returned. An exception from openDocument propagates to
                // the caller.
                if (File.Exists(identifier))
                {
                    T document = this.openDocument(identifier);
                    this.AddDocument(document);
                    return document;
                }
                return default(T);
            }
        }

        /// <summary>
        /// Adds a document to the cache.
        /// </summary>
        /// <param name="document">Document to be added to the cache.</param>
        public void AddDocument(T document)
        {
            DocumentCacheItem newItem = new DocumentCacheItem(document);
            this.documents.Add(newItem);
            // No open-documents list is passed when adding, so handlers receive null.
            this.OnDocumentsChanged(new CollectionChangeEventArgs(CollectionChangeAction.Add, newItem.Document), null);
        }

        /// <summary>
        /// Releases the document from the cache.
        /// </summary>
        /// <param name="document">Document to be released from the cache</param>
        /// <remarks>This may not actually remove the document from the cache.  If the
        /// reference count of the document is high, it will not be removed from the cache<br />
        /// Note that this calls createdocuments on interface <see cref="IDocumentController"/>
        /// before firing the change event.</remarks>
        public void ReleaseDocument(DocumentViewModel document)
        {
            this.ReleaseDocument(document, false, null);
        }

        /// <summary>
        /// Releases the document from the cache.
        /// </summary>
        /// <param name="document">Document to be released from the cache</param>
        /// <param name="allInstances">True to remove document regardless of count</param>
        /// <param name="openDocuments">The current list of open documents.</param>
        /// <remarks>This may not actually remove the document from the cache.  If the
        /// reference count of the document is high, it will not be removed from the cache unless <paramref name="allInstances"/> is true.<br />
        /// Note that this calls createdocuments on interface <see cref="IDocumentController"/>
        /// before firing the change event.</remarks>
        public void ReleaseDocument(DocumentViewModel document, bool allInstances, ObservableCollection<DocumentViewModel> openDocuments)
        {
            // Lookup is by instance, not by path. Each release takes one from the count, and the
            // document is removed at zero or below, or at once when allInstances is true. For
            // example, a document fetched twice (count 2) stays cached after one release and is
            // removed after the second.
            DocumentCacheItem foundItem = documents.Find((DocumentCacheItem docitem) => docitem.Document == document);
            if (foundItem != null)
            {
                foundItem.Count -= 1;
                if (foundItem.Count <= 0 || allInstances)
                {
                    this.documents.Remove(foundItem);
                    // Listeners are notified before Dispose, so they still see a live document.
                    this.OnDocumentsChanged(new CollectionChangeEventArgs(CollectionChangeAction.Remove, foundItem.Document), openDocuments);
                    foundItem.Document.Dispose();
                }
            }
        }

        /// <summary>
        /// Checks to see if a document is in the cache.
        /// </summary>
        /// <param name="identifier">The path to the document to check.</param>
        /// <returns>Return true if the document is in the cache.</returns>
        public bool IsDocumentLoaded(string identifier)
        {
            // Uses the same path-then-display-name match as GetDocument, but leaves the count
            // untouched.
            try
            {
                DocumentCacheItem foundItem = documents.Find((DocumentCacheItem docitem) => docitem.Document.DocumentFilePath == identifier);
                if(foundItem == null)
                     foundItem = documents.Find((DocumentCacheItem docitem) => docitem.Document.DisplayName == identifier);

                return foundItem != null;
            }
            catch
            {
                // Any exception during the lookup counts as not loaded.
                return false;
            }
        }

        /// <summary>
        /// Checks to see if this particular view model is already in the cache.
        /// </summary>
        /// <param name="model">The document model to look for.</param>
        /// <returns>Return true if the document is in the cache.</returns>
        public bool IsDocumentLoaded(DocumentViewModel model)
        {
            try
            {
                if (documents.Find((DocumentCacheItem docitem) => docitem.Document == model) != null)
                {
                    return true;
                }
                return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Raises the DocumentsChanged event.
        /// </summary>
        /// <param name="e">A System.ComponentModel.CollectionChangeEventArgs that contains the event data.</param>
        /// <param name="openDocuments">The list of open documents.</param>
        protected virtual void OnDocumentsChanged(CollectionChangeEventArgs e, ObservableCollection<DocumentViewModel> openDocuments)
        {
            if (DocumentsChanged != null)
            {
                DocumentsChanged(this, e, openDocuments);
            }
        }

        private class DocumentCacheItem
        {
            #region Construction/Finalization

            public DocumentCacheItem(T document)
            {
                this.Document = document;
                // A new entry starts at one reference, covering the caller that added it.
                this.Count = 1;
            }

            #endregion

            #region Properties

            public T Document
            {
                get;
                private set;
            }

            public int Count
            {
                get;
                set;
            }

            #endregion
        }

    }
}

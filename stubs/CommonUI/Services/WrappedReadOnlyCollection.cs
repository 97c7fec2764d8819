// Stand-in for the host platform's wrapping collection: a read-only view of wrappers that follows a model collection.
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;

namespace NationalInstruments.VeriStand.CommonUI
{
    public class WrappedReadOnlyCollection<TWrapper, TModel> : ReadOnlyObservableCollection<TWrapper>, IDisposable
    {
        private readonly ReadOnlyObservableCollection<TModel> source;
        private readonly Func<TModel, TWrapper> wrap;
        private readonly ObservableCollection<TWrapper> wrappers;

        private WrappedReadOnlyCollection(ReadOnlyObservableCollection<TModel> source, Func<TModel, TWrapper> wrap, ObservableCollection<TWrapper> wrappers)
            : base(wrappers)
        {
            this.source = source;
            this.wrap = wrap;
            this.wrappers = wrappers;
            ((INotifyCollectionChanged)source).CollectionChanged += SourceChanged;
        }

        public static WrappedReadOnlyCollection<TWrapper, TModel> CreateInstance(ReadOnlyObservableCollection<TModel> source, Func<TModel, TWrapper> wrap)
        {
            return new WrappedReadOnlyCollection<TWrapper, TModel>(source, wrap, new ObservableCollection<TWrapper>(source.Select(wrap)));
        }

        /// <summary>Stops following the model and disposes the wrappers.</summary>
        public void Dispose()
        {
            ((INotifyCollectionChanged)source).CollectionChanged -= SourceChanged;
            foreach (TWrapper wrapper in wrappers)
            {
                (wrapper as IDisposable)?.Dispose();
            }
            wrappers.Clear();
        }

        // Wrappers that leave are not disposed: callers keep using a removed node's wrapper (to move it elsewhere).
        private void SourceChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Move:
                    wrappers.Move(e.OldStartingIndex, e.NewStartingIndex);
                    break;
                case NotifyCollectionChangedAction.Reset:
                    wrappers.Clear();
                    foreach (TModel item in source)
                    {
                        wrappers.Add(wrap(item));
                    }
                    break;
                default:
                    if (e.OldItems != null)
                    {
                        for (int i = 0; i < e.OldItems.Count; i++)
                        {
                            wrappers.RemoveAt(e.OldStartingIndex);
                        }
                    }
                    if (e.NewItems != null)
                    {
                        for (int i = 0; i < e.NewItems.Count; i++)
                        {
                            wrappers.Insert(e.NewStartingIndex + i, wrap((TModel)e.NewItems[i]));
                        }
                    }
                    break;
            }
        }
    }
}

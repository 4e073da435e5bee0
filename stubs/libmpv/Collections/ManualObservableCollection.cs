// Stand-in for the outside mpv wrapper library: its observable collection that is filled in one go.
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Threading;

namespace libmpv.Collections
{
    /// <summary>
    /// Changes made from another thread are run on the context the collection was made on, so a
    /// view bound to it only ever sees changes on its own thread.
    /// </summary>
    public class ManualObservableCollection<T> : ObservableCollection<T>
    {
        private readonly SynchronizationContext context = SynchronizationContext.Current;
        private readonly int threadId = Environment.CurrentManagedThreadId;

        public ManualObservableCollection() { }

        public ManualObservableCollection(IEnumerable items)
        {
            if (items != null)
                foreach (T item in items)
                    Items.Add(item);
        }

        /// <summary>Replaces the contents with items and raises a single Reset.</summary>
        public void ReplaceRange(IEnumerable items, CancellationToken token)
        {
            Run(() =>
            {
                CheckReentrancy();
                Items.Clear();
                foreach (T item in items)
                {
                    if (token.IsCancellationRequested) break;
                    Items.Add(item);
                }
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Count)));
                OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            });
        }

        protected override void InsertItem(int index, T item) => Run(() => base.InsertItem(index, item));

        protected override void RemoveItem(int index) => Run(() => base.RemoveItem(index));

        protected override void SetItem(int index, T item) => Run(() => base.SetItem(index, item));

        protected override void ClearItems() => Run(base.ClearItems);

        protected override void MoveItem(int oldIndex, int newIndex) => Run(() => base.MoveItem(oldIndex, newIndex));

        private void Run(Action action)
        {
            if (context == null || Environment.CurrentManagedThreadId == threadId)
                action();
            else
                context.Send(_ => action(), null);
        }
    }
}

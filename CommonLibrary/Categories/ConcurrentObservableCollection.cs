/*
 * ObservableCollection whose insert, remove, replace, clear and bulk-add operations each run under
 * one private lock, so two writers cannot interleave inside a change. The base Collection<T>
 * routes Add, Insert, Remove and Clear through these overrides, so the lock covers them too. The
 * CollectionChanged events the base raises fire while that lock is held.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace CommonLibrary.Categories
{
    /// <summary> 可在任意线程修改的 ObservableCollection：每次修改加锁 </summary>
    public class ConcurrentObservableCollection<T> : ObservableCollection<T>
    {
        private readonly object _lock = new object();

        protected override void ClearItems()
        {
            lock (_lock) base.ClearItems();
        }

        protected override void InsertItem(int index, T item)
        {
            lock (_lock) base.InsertItem(index, item);
        }

        protected override void RemoveItem(int index)
        {
            lock (_lock) base.RemoveItem(index);
        }

        protected override void SetItem(int index, T item)
        {
            lock (_lock) base.SetItem(index, item);
        }

        public void AddRange(IEnumerable<T> items)
        {
            lock (_lock)
            {
                foreach (T item in items)
                {
                    // Inserting at Count appends, and each item raises its own Add notification
                    // rather than one batch.
                    base.InsertItem(Count, item);
                }
            }
        }
    }
}

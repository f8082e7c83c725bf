using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace Syretro.Common.Collections
{
    /// <summary>
    /// A list that reports each change: Add and Remove with the item's index, Replace for a set
    /// through the indexer, and Reset for Clear.
    /// </summary>
    public class ObservableList<T> : IList<T>, INotifyCollectionChanged
    {
        /// <summary>
        /// Changing _items directly skips the change events, so every mutation goes through the
        /// members below.
        /// </summary>
        private readonly List<T> _items = new List<T>();

        public ObservableList()
        {
        }

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public T this[int index]
        {
            get { return _items[index]; }
            set
            {
                // The old item is read first so the Replace event carries both. An out-of-range
                // index throws before anything changes.
                var oldItem = _items[index];
                _items[index] = value;
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, value, oldItem, index));
            }
        }

        public int Count
        {
            get { return _items.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public void Add(T item)
        {
            // Adding to a list of three items reports an Add at index 3.
            Insert(_items.Count, item);
        }

        public void Insert(int index, T item)
        {
            _items.Insert(index, item);
            // The event fires after the insert, so handlers already see the new item at that
            // index.
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, index));
        }

        public bool Remove(T item)
        {
            // Only the first equal item is removed. A missing item returns false and raises no
            // event.
            var index = _items.IndexOf(item);
            if (index < 0)
                return false;

            RemoveAt(index);
            return true;
        }

        public void RemoveAt(int index)
        {
            var item = _items[index];
            _items.RemoveAt(index);
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, item, index));
        }

        public void Clear()
        {
            _items.Clear();
            // Reset carries no items, and it is raised even when the list was already empty.
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        public int IndexOf(T item)
        {
            return _items.IndexOf(item);
        }

        public bool Contains(T item)
        {
            return _items.Contains(item);
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            _items.CopyTo(array, arrayIndex);
        }

        public IEnumerator<T> GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        protected virtual void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            var handler = CollectionChanged;
            if (handler != null)
                handler(this, e);
        }
    }
}

using System;
using System.Collections;
using System.Collections.Generic;

namespace sessioninterfaces.Collection
{
    /// <summary>
    /// List that raises AddEvent for every added element and RemoveEvent for every removed one,
    /// Clear included, so a manager can follow what changed since the last load.
    /// </summary>
    public class Collection<T> : ICollection<T>
    {
        private List<T> items = new List<T>();

        public event EventHandler<CollectionChangedEventArgs<T>> AddEvent;
        public event EventHandler<CollectionChangedEventArgs<T>> RemoveEvent;

        public T this[int index]
        {
            get { return items[index]; }
        }

        public int Count
        {
            get { return items.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public void Add(T item)
        {
            items.Add(item);
            if (AddEvent != null)
                AddEvent(this, new CollectionChangedEventArgs<T>(item));
        }

        public bool Remove(T item)
        {
            bool removed = items.Remove(item);
            if (removed && RemoveEvent != null)
                RemoveEvent(this, new CollectionChangedEventArgs<T>(item));
            return removed;
        }

        public void RemoveAt(int index)
        {
            T item = items[index];
            items.RemoveAt(index);
            if (RemoveEvent != null)
                RemoveEvent(this, new CollectionChangedEventArgs<T>(item));
        }

        public void Clear()
        {
            List<T> removed = items;
            items = new List<T>();
            if (RemoveEvent != null)
            {
                foreach (T item in removed)
                    RemoveEvent(this, new CollectionChangedEventArgs<T>(item));
            }
        }

        public bool Contains(T item)
        {
            return items.Contains(item);
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            items.CopyTo(array, arrayIndex);
        }

        public IEnumerator<T> GetEnumerator()
        {
            return items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return items.GetEnumerator();
        }
    }
}

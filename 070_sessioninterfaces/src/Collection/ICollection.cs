using System.Collections;
using System.Collections.Generic;
using System;

namespace sessioninterfaces.Collection
{
    public enum State
    {
        /// <summary>
        /// A collection item's state compared with its last load.
        /// </summary>
        Loaded,
        Changed,
        Removed,
        Added
    }

    public interface ICollectionItem<T>
    {

        void Load();
        void Save();
        void Delete();
        T Item { get; }
    }

    public interface ICollectionManager<T>
    {
        void Load();
        void Save();
        T Collection { get; }
    }

    /// <summary>
    /// Adds events for additions and removals on top of the standard collection contract.
    /// </summary>
    public interface ICollection<T> : System.Collections.Generic.ICollection<T>, IEnumerable<T>, IEnumerable
    {
        event System.EventHandler<CollectionChangedEventArgs<T>> AddEvent;
        event System.EventHandler<CollectionChangedEventArgs<T>> RemoveEvent;
    }
}

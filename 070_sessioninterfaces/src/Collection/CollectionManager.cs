using System;
using System.Collections.Generic;

namespace sessioninterfaces.Collection
{
    /// <summary>
    /// Keeps a collection and a shadow map of the state of each element since the last load, so
    /// that Save can delete the removed elements and write the added ones.
    /// </summary>
    public class CollectionManager<T> : CollectionManagerBase<T, Collection<T>>, ICollectionManager<Collection<T>>
    {
        protected Dictionary<T, State> shadow = new Dictionary<T, State>();

        protected CollectionManager()
        {
            Collection.AddEvent += new EventHandler<CollectionChangedEventArgs<T>>(ItemAdded);
            Collection.RemoveEvent += new EventHandler<CollectionChangedEventArgs<T>>(ItemRemoved);
        }

        /// <summary>
        /// Starts over with an empty collection; a manager that keeps its elements somewhere
        /// provides its own Load.
        /// </summary>
        public override void Load()
        {
            Collection.Clear();
            shadow.Clear();
        }

        /// <summary>
        /// Forgets the marks; a manager that keeps its elements somewhere provides its own Save.
        /// </summary>
        public override void Save()
        {
            shadow.Clear();
        }

        private void ItemAdded(object sender, CollectionChangedEventArgs<T> e)
        {
            shadow[e.Element] = State.Added;
        }

        private void ItemRemoved(object sender, CollectionChangedEventArgs<T> e)
        {
            shadow[e.Element] = State.Removed;
        }
    }
}

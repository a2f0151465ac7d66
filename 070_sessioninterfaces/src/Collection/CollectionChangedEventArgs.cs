/*
 * Event data carrying the single element that a collection change concerned, set once in the
 * constructor and read-only.
 */
using System;

namespace sessioninterfaces.Collection
{
    public class CollectionChangedEventArgs<T> : EventArgs
    {
        private T element;

        public CollectionChangedEventArgs(T element)
        {
            this.element = element;
        }

        public T Element
        {
            get
            {
                return this.element;
            }
        }
    }
}

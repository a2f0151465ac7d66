using System.Collections.Generic;

namespace SCMLib.EventAnalysis.Streams
{
    /// <summary>
    /// Output conveyer that adds each item to a collection.
    /// </summary>
    public class CollectionOutput<T> : OutputConveyer<T>
    {
        private readonly ICollection<T> collection;

        public CollectionOutput(ICollection<T> collection)
        {
            this.collection = collection;
        }

        public void Write(T t)
        {
            collection.Add(t);
        }

        public void Flush()
        {
        }

        public void Reset()
        {
            collection.Clear();
        }
    }
}

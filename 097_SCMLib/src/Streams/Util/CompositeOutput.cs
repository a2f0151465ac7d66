using System;
using System.Collections.Generic;

namespace SCMLib.Streams.Util
{
    /// <summary>
    /// Writes each item to every output of the list, in the list's order; with a copier, each
    /// output gets its own copy of the item.
    /// </summary>
    public class CompositeOutput<T> : IOutputConveyer<T>
    {
        private readonly List<IOutputConveyer<T>> outputs;
        private readonly Func<T, T> copier;

        public CompositeOutput(IEnumerable<IOutputConveyer<T>> outputs)
            : this(outputs, null)
        {
        }

        public CompositeOutput(IEnumerable<IOutputConveyer<T>> outputs, Func<T, T> copier)
        {
            this.outputs = new List<IOutputConveyer<T>>(outputs);
            this.copier = copier;
        }

        public void Write(T obj)
        {
            foreach (var output in outputs)
                output.Write(copier == null ? obj : copier(obj));
        }

        public void Flush()
        {
            foreach (var output in outputs)
                output.Flush();
        }
    }
}

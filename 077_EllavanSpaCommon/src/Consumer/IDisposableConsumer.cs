namespace Ellavan.Spa.Common.Consumer
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Takes instances one by one or in batches; disposing it finishes what was put.
    /// </summary>
    public interface IDisposableConsumer<in T> : IDisposable
    {
        void Put(T instance);

        void Put(IEnumerable<T> instances);
    }
}

using System;

namespace SCMLib.Streams.Util
{
    /// <summary>
    /// The reading end of a stream of items; Read gives the next item, or the default value at the end.
    /// </summary>
    public interface IDisposableInputConveyer<T> : IDisposable
    {
        T Read();
    }
}

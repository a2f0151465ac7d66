using System;
using System.Collections.Generic;
using System.IO;

namespace SCMLib.Streams.Util
{
    /// <summary>
    /// Reads the items of a stream one by one.
    /// </summary>
    public interface IBinarySerializer2<T>
    {
        IDisposableInputConveyer<T> GetInputConveyer(Stream stream);
    }
}

using System;
using System.Collections.Generic;
using System.Collections.Generic;
using System.IO;

namespace SCMLib.Streams.Util
{
    /// <summary>
    /// Stores items as bytes and reads back the items a stream holds.
    /// </summary>
    public interface IBinarySerializer<T> : IBinaryProvider<T>
    {
        byte[] ToByteArray(T obj);
        IEnumerable<T> ReadFromStream(Stream stream);
    }
}

using System;
using System.Collections.Generic;

namespace SCMLib.Streams.Util.Readers
{
    public class ZipReader<T>
    {
    }
}

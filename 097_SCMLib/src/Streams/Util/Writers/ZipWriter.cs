using System;
using System.Collections.Generic;

namespace SCMLib.Streams.Util.Writers
{
    public class ZipWriter<T>
    {
    }
}

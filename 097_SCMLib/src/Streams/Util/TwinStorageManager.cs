using System;
using System.Collections.Generic;

namespace SCMLib.Streams.Util
{
    public class TwinStorageManager
    {
    }
}

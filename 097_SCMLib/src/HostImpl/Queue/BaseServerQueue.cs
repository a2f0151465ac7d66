using System;
using System.Collections.Generic;

namespace SCMLib.HostImpl.Queue
{
    public class BaseServerQueue<T>
    {
    }
}

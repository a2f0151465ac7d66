using System;
using System.Collections.Generic;

namespace SCMLib.Agent.Impl
{
    public class DiskSpaceWatcher
    {
    }
}

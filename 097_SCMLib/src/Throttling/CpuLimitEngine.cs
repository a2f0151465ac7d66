using System;
using System.Collections.Generic;

namespace SCMLib.Throttling
{
    public class CpuLimitEngine
    {
    }
}

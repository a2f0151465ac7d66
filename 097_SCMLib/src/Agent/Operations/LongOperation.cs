using System;
using System.Collections.Generic;

namespace SCMLib.Agent.Operations
{
    public class LongOperation<T1, T2>
    {
    }
}

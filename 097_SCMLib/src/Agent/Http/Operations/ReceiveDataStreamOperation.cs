using System;
using System.Collections.Generic;

namespace SCMLib.Agent.Http.Operations
{
    public class ReceiveDataStreamOperation<T1, T2>
    {
    }
}

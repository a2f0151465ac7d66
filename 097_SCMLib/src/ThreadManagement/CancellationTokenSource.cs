using System;
using System.Collections.Generic;

namespace SCMLib.ThreadManagement
{
    public class CancellationTokenSource
    {
    }
}

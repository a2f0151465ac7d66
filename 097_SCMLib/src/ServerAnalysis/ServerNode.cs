using System;
using System.Collections.Generic;

namespace SCMLib.ServerAnalysis
{
    public class ServerNode
    {
    }
}

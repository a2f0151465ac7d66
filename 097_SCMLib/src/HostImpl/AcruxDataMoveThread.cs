using System;
using System.Collections.Generic;

namespace SCMLib.HostImpl
{
    public class AcruxDataMoveThread
    {
    }
}

using System;
using System.Collections.Generic;

namespace SCMLib.ServerSessions
{
    public interface IBasePlanState
    {
    }
}

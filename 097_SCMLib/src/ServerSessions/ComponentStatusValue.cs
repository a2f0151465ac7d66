using System;
using System.Collections.Generic;

namespace SCMLib.ServerSessions
{
    public class ComponentStatusValue
    {
    }
}

using System;
using System.Collections.Generic;

namespace SCMLib.Agent.Http.Impl
{
    public interface IAgentTokenMap
    {
    }
}

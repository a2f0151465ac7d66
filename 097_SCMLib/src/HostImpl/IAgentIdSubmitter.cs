using System;
using System.Collections.Generic;

namespace SCMLib.HostImpl
{
    public interface IAgentIdSubmitter
    {
        void Submit(string agentId);
    }
}

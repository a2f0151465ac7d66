using System;
using System.Collections.Generic;

namespace SCMLib.ConfServer.DataCollection
{
    public interface IAgentPlanState
    {
    }
}

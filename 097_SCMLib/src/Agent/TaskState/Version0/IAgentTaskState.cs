using System;
using System.Collections.Generic;

namespace SCMLib.Agent.TaskState.Version0
{
    public interface IAgentTaskState
    {
    }
}

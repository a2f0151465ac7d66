using System;
using SCMLib.ServerSessions.TaskState.Version0;

namespace SCMLib.Agent.TaskState.Version0
{
    public interface IAgentTaskState : IServerTaskState
    {
        Guid TaskId { get; set; }
    }
}

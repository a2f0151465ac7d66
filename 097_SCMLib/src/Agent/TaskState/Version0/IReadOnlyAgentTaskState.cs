using System;
using SCMLib.ServerSessions.TaskState.Version0;

namespace SCMLib.Agent.TaskState.Version0
{
    public interface IReadOnlyAgentTaskState : IReadOnlyServerTaskState
    {
        Guid TaskId { get; }
        bool HasTaskId { get; }
    }
}

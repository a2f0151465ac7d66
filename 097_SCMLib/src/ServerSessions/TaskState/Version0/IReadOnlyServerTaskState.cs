namespace SCMLib.ServerSessions.TaskState.Version0
{
    public interface IReadOnlyServerTaskState : IReadOnlyBaseTaskState
    {
    }
}

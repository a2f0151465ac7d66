namespace SCMLib.ServerSessions.TaskState.Version0
{
    public interface IServerTaskState : IBaseTaskState
    {
    }
}

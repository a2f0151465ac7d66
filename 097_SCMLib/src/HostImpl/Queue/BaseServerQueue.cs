using SCMLib.ServerSessions;

namespace SCMLib.HostImpl.Queue
{
    /// <summary>
    /// The queue of a plan's servers by their task state, the one whose audit data was saved
    /// longest ago first.
    /// </summary>
    internal class BaseServerQueue<T> : ServerQueue<T> where T : IReadOnlyBaseTaskState
    {
        public BaseServerQueue(string queueName)
            : base(queueName, new PlanServerComparer(), new ServerStateByTimeComparer<T>())
        {
        }
    }
}

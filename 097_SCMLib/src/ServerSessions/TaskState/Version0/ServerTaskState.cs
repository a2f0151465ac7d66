using System;

namespace SCMLib.ServerSessions.TaskState.Version0
{
    /// <summary>
    /// The kept state of one server of a plan (stored with the plan's other task states).
    /// </summary>
    [Serializable]
    public class ServerTaskState : IServerTaskState, IReadOnlyServerTaskState
    {
        public ServerTaskState()
        {
        }

        public ServerTaskState(string mpId, string serverName)
        {
            MonitoringPlanId = mpId;
            ServerName = serverName;
        }

        public string MonitoringPlanId { get; set; }

        public string ServerName { get; set; }

        public DateTime LastSavedAuditData { get; set; }

        public DateTime LastSavedSitData { get; set; }

        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}

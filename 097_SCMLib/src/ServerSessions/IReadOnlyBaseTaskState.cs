using System;

namespace SCMLib.ServerSessions
{
    /// <summary>
    /// What is known of one server of a plan between runs, read-only: when its audit and
    /// state-in-time data were last saved.
    /// </summary>
    public interface IReadOnlyBaseTaskState : ICloneable
    {
        string MonitoringPlanId { get; }
        string ServerName { get; }
        DateTime LastSavedAuditData { get; }
        DateTime LastSavedSitData { get; }
    }
}

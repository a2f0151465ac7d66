using System;

namespace SCMLib.ServerSessions
{
    /// <summary>
    /// The state every task keeps: when its audit data and its state-in-time data were last saved.
    /// The task state serializers know it as an extra type.
    /// </summary>
    [Serializable]
    public class BaseTaskState : IBaseTaskState
    {
        public DateTime LastSavedAuditData { get; set; }

        public DateTime LastSavedSitData { get; set; }
    }
}

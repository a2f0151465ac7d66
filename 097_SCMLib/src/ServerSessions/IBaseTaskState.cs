using System;

namespace SCMLib.ServerSessions
{
    /// <summary>
    /// The state of one server of a plan between runs, as the processing updates it.
    /// </summary>
    public interface IBaseTaskState
    {
        DateTime LastSavedAuditData { get; set; }
        DateTime LastSavedSitData { get; set; }
    }
}

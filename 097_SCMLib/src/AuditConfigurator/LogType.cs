namespace SCMLib.AuditConfigurator
{
    /// <summary>
    /// Kind of event log: a classic log (Application, Security, System...) or an event tracing
    /// channel (Microsoft-Windows-.../Operational).
    /// </summary>
    public enum LogType
    {
        Classic,
        Etw
    }
}

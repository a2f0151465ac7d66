namespace SCMLib.ServerSessions.Task.Version3
{
    /// <summary>
    /// The kinds of monitoring session a server's events are collected through.
    /// </summary>
    public enum MonitoringSessionType
    {
        EventTrace
    }
}

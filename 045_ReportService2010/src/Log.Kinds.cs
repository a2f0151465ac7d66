internal static partial class Log
{
    public enum LogLevel
    {
        Info,
        Warning,
        Error,
        Debug
    }

    /// <summary>
    /// The fields of an entry's prefix.
    /// </summary>
    public enum LogField
    {
        ModuleName,
        Timestamp,
        ProcessId,
        ThreadId,
        Level
    }
}

internal static partial class EventLogWriter
{
    public enum EventCategory
    {
        General = 1
    }

    public enum EventId
    {
        ReportDeploymentFailed = 1
    }
}

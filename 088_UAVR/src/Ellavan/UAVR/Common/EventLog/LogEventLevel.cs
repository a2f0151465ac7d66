namespace Ellavan.UAVR.Common.EventLog
{
    /// <summary>
    /// Ordered by increasing severity.
    /// </summary>
    public enum LogEventLevel
    {
        Trace,
        Debug,
        Info,
        Warn,
        Error,
        Fatal
    }
}

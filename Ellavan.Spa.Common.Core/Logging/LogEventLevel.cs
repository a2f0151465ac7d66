namespace Ellavan.Spa.Common.Core.Logging
{
    /// <summary>
    /// A health-log entry's severity. The numbers are those of the services' LogEventLevel, which
    /// TypeConverter maps by number; Warning and Critical are this side's names.
    /// </summary>
    public enum LogEventLevel
    {
        None,
        Trace,
        Debug,
        Info,
        Warning,
        Error,
        Fatal,
        Critical = Fatal,
        Exception = 7,
        UnreachableService = 8
    }
}

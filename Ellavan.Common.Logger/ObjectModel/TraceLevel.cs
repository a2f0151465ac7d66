namespace Ellavan.Common.Logger.ObjectModel
{
    /// <summary>
    /// How much the shared logger writes, lowest first; read from the "traceSource_defaultLevel"
    /// setting by the callers.
    /// </summary>
    public enum TraceLevel
    {
        Off,
        Error,
        Warning,
        Info,
        Debug,
        Verbose
    }
}

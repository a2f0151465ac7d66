namespace SCMLib.StateInTime.Library.EllavanLogging
{
    /// <summary>
    /// Names under which the state-in-time loggers are kept for a thread.
    /// </summary>
    public static class LoggerConstants
    {
        /// <summary>The thread data slot that holds the thread's ITraceLogger.</summary>
        public const string TraceLoggerName = "TraceLogger";
    }
}

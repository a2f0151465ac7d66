/*
 * Filters extra-detailed messages by a process-wide RichTraceLevel before writing them with
 * Trace.TraceInformation. The level starts at Debug and is set by
 * ReopenableTraceManager.UpdateTraceParams.
 */
using System.Diagnostics;

namespace EllaVan.CommonHelper.Tracing
{
    public static class TraceHelper
    {
        private static RichTraceLevel _traceLevel = RichTraceLevel.Debug;

        public static RichTraceLevel TraceLevel
        {
            get { return _traceLevel; }
            set { _traceLevel = value; }
        }

        public static void TraceVerbose(string message)
        {
            TraceFormatted(RichTraceLevel.Verbose, message);
        }

        public static void TraceDebug(string message)
        {
            TraceFormatted(RichTraceLevel.Debug, message);
        }

        private static void TraceFormatted(RichTraceLevel LogLevel, string message)
        {
            // A message is written only when the configured level's numeric value is at least the
            // message's level, so the enum's declaration order decides what passes.
            if (_traceLevel >= LogLevel)
                Trace.TraceInformation(message);
        }

        public static void TraceVerbose(string format, params object[] args)
        {
            TraceFormatted(RichTraceLevel.Verbose, format, args);
        }

        public static void TraceDebug(string format, params object[] args)
        {
            TraceFormatted(RichTraceLevel.Debug, format, args);
        }

        private static void TraceFormatted(RichTraceLevel LogLevel, string format, object[] args)
        {
            if (_traceLevel >= LogLevel)
                Trace.TraceInformation(format, args);
        }
    }
}

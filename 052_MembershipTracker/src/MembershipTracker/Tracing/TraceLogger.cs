/*
 * Forwards informational, warning and error messages to System.Diagnostics.Trace, so output
 * reaches whatever trace listeners the host configures. Trace methods are conditional on the TRACE
 * symbol, so whether these calls emit depends on how this assembly is compiled, not how the caller
 * is compiled.
 */
using System.Diagnostics;

namespace MembershipTracker.Tracing
{
    public static class TraceLogger
    {
        public static void TraceInformation(string message)
        {
            Trace.TraceInformation(message);
        }

        public static void TraceInformation(string format, params object[] args)
        {
            Trace.TraceInformation(format, args);
        }

        public static void TraceWarning(string message)
        {
            Trace.TraceWarning(message);
        }

        public static void TraceWarning(string format, params object[] args)
        {
            Trace.TraceWarning(format, args);
        }

        public static void TraceError(string message)
        {
            Trace.TraceError(message);
        }

        public static void TraceError(string format, params object[] args)
        {
            Trace.TraceError(format, args);
        }
    }
}

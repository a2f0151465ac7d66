using System;
using System.Diagnostics;
using Ellavan.SQLA.Common.ScopeProvider;

namespace Ellavan.SQLA.Common.ErrorReporting
{
    /// <summary>
    /// Reports the errors and warnings of a collection against the target (server) they concern.
    /// </summary>
    public class EventWriter
    {
        public void WriteTargetErrorEvent(IServer server, string message, Exception error)
        {
            WriteTargetErrorEvent(server?.Name, message, error);
        }

        public void WriteTargetErrorEvent(string target, string message, Exception error)
        {
            Trace.TraceError(FormatEvent(target, message, error));
        }

        public void WriteTargetWarningEvent(IServer server, string message, Exception error)
        {
            WriteTargetWarningEvent(server?.Name, message, error);
        }

        public void WriteTargetWarningEvent(string target, string message, Exception error)
        {
            Trace.TraceWarning(FormatEvent(target, message, error));
        }

        private static string FormatEvent(string target, string message, Exception error)
        {
            return error == null
                ? string.Format("[{0}] {1}", target, message)
                : string.Format("[{0}] {1} {2}", target, message, error);
        }
    }
}

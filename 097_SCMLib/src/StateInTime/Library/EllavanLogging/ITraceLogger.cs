/*
 * Trace logging at error, warning, information and verbose levels, each taking either a plain
 * message or a format string with params arguments.
 */
namespace SCMLib.StateInTime.Library.EllavanLogging
{
    public interface ITraceLogger
    {
        void TraceError(string message);
        void TraceError(string format, params object[] arguments);
        void TraceWarning(string message);
        void TraceWarning(string format, params object[] arguments);
        void TraceInformation(string message);
        void TraceInformation(string format, params object[] arguments);
        void TraceVerbose(string message);
        void TraceVerbose(string format, params object[] arguments);
    }
}

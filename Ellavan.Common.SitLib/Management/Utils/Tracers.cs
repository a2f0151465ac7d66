using System;

namespace Ellavan.Common.SitLib.Management.Utils
{
    /// <summary>
    /// Verbose messages of the SIT processing; the program decides where they go.
    /// </summary>
    public static class VerboseTracer
    {
        public static event Action<string> OnMessageLogged;

        public static void Log(string message)
        {
            OnMessageLogged?.Invoke(message);
        }
    }

    /// <summary>
    /// Failures the health log is to show: the collection, its name, the kind and the message
    /// arguments; the program formats and records them.
    /// </summary>
    public static class HealthLogTracer
    {
        public enum ErrorCode
        {
            SyncFailed = 1,
            SessionFailed = 2
        }

        public static event Action<string, string, ErrorCode, string[]> OnTrace;

        public static void Trace(string category, string source, ErrorCode errorCode, params string[] arguments)
        {
            OnTrace?.Invoke(category, source, errorCode, arguments);
        }
    }
}

/*
 * Times a using block: the stopwatch starts on construction, and Dispose stops it and traces the
 * elapsed seconds with the optional message.
 */
using System;
using System.Diagnostics;

namespace EllaVan.CommonHelper
{
    public class TimeDiagnostic : IDisposable
    {
        readonly string FinishMessage;
        private Stopwatch _stopWatch;

        public TimeDiagnostic(string finishMessage = null)
        {
            // With "Load" the trace reads "Load: Time : 1.5 s"; with null it reads ": 1.5 s".
            FinishMessage = finishMessage == null ? string.Empty : finishMessage + @": Time ";
            StopWatchHelper = Stopwatch.StartNew();
        }

        private Stopwatch StopWatchHelper
        {
            get => _stopWatch;
            set => _stopWatch = value;
        }

        public void Dispose()
        {
            StopWatchHelper.Stop();
            const string trace_message = @"{0}: {1} s";
            var message = string.Format(string.Format(trace_message, FinishMessage, StopWatchHelper.Elapsed.TotalSeconds));

            Trace.TraceInformation(message);
        }
    }
}

using System;
using SCMLib.ServerSessions;
using SCMLib.ServerSessions.Listeners;

namespace SCMLib.HostImpl
{
    /// <summary>
    /// Reports the errors of a plan's local queue storage (open and read failures) to the plan's
    /// error listener, as errors of this computer.
    /// </summary>
    internal class ActivitySummaryQueueErrorHandler : StorageErrorHandler
    {
        private readonly IErrorListener listener;

        public ActivitySummaryQueueErrorHandler(IErrorListener listener)
            : base(listener)
        {
            this.listener = listener;
        }

        public override void HandleOpenStorageError(Exception exception)
        {
            Report(exception);
        }

        public override void HandleReadError(Exception exception)
        {
            Report(exception);
        }

        private void Report(Exception exception)
        {
            Tracer.TraceFormatInfo("Queue storage error: {0}", exception);
            listener?.Add(new Error(SeverityLevel.Error, Environment.MachineName, exception.Message, DateTime.UtcNow));
        }
    }
}

using System;

namespace SCMLib.HostImpl
{
    /// <summary>
    /// Represents handler for writing errors to the AuditArchive queue.
    /// </summary>
    internal class AuditArchiveQueueErrorHandler : ActivitySummaryQueueErrorHandler
    {
        /// <summary>
        /// Handles the FileStorageOutput open error.
        /// </summary>
        public AuditArchiveQueueErrorHandler(SCMLib.ServerSessions.Listeners.IErrorListener listener)
            : base(listener)
        {
        }

        public override void HandleOpenStorageError(Exception exception)
        {
            // Open failures are only traced here; nothing is rethrown.
            Tracer.TraceFormatInfo("Could not open AuditArchive storage: {0}", exception);
        }
    }
}

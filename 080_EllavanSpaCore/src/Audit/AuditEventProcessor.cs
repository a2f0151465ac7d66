/*
 * Receives each event from the batch base class through ProcessEventCore, keeps only events whose
 * audit operation is in the farm-level monitored configuration, and appends those to the writer.
 * The tracked list is read once, through the configuration's ExecuteWithLock, on first use, and is
 * then cached for the processor's lifetime. The writer is disposed here only when the constructor
 * was told the processor owns it.
 */
namespace Ellavan.Spa.Core.Audit
{
    using System.Globalization;

    using Ellavan.Spa.Common;
    using Ellavan.Spa.Common.Data;
    using Ellavan.Spa.Core.Configurations;
    using Ellavan.SharePoint.Audit.Services.Interfaces;

    using global::Common.Logging;

    /// <summary>
    /// Filter bad audit events from good ones.
    /// </summary>
    public sealed class AuditEventProcessor : BatchEventProcessor
    {
        public AuditEventProcessor(IManagedObjectConfiguration config, IDataSetWriter<Event> writer, bool ownsWriter)
        {
            this.config = config;
            this.ownsWriter = ownsWriter;
            this.writer = writer;
        }

        protected override void ProcessEventCore(Event source)
        {
            // Events that do not match are dropped without being written or logged.
            if (!EventProcessorHelper.ContainsAuditOperation(source, this.TrackedOperations)) {
                return;
            }

            this.Log(source);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) {
                // A writer shared with other code is left open for its owner to dispose.
                if (this.ownsWriter) {
                    this.writer.Dispose();
                }
            }

            base.Dispose(disposing);
        }

        private static readonly ILog log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Stores successfully processed records.
        /// </summary>
        private void Log(Event x)
        {
            log.DebugFormat(CultureInfo.InvariantCulture, "Add to tracked events: '{0}'.", x.Url);
            this.writer.AppendRecord(x);
        }

        private AuditConfigurationList TrackedOperations
        {
            get {
                // The first call fills the cache, and later calls reuse it, so configuration
                // changes made after that first read are not picked up.
                var result = this.trackedOperations;
                if (result == null) {
                    this.trackedOperations = result = this.GetTrackedOperations();
                }

                return result;
            }
        }

        private AuditConfigurationList GetTrackedOperations()
        {
            return this.config.ExecuteWithLock(this.ExtractTrackedOperations);
        }

        private AuditConfigurationList ExtractTrackedOperations()
        {
            return this.config.AuditConfiguration.MonitoredConfiguration.Farm.ToList();
        }

        private AuditConfigurationList trackedOperations;

        private readonly IManagedObjectConfiguration config;

        private readonly bool ownsWriter;

        private readonly IDataSetWriter<Event> writer;
    }
}

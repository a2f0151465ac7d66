/*
 * Create gets a new snapshot from the manager, fills it with a SnapshotBuilder reading the data
 * service, and hands the collected log events to the caller. Move compresses a snapshot with the
 * default manager before moving it into the default snapshot together with the attach manager.
 */
using System;
using System.Collections.Generic;
using Ellavan.Spa.Common;
using Ellavan.Spa.Core.Reports;
using Ellavan.SharePoint.Audit.Services.Interfaces;
using Ellavan.Spa.Common.Core.Logging;

namespace Ellavan.Spa.Core.Audit.Snapshot
{
    internal static class SnapshotUtils
    {
        public static SPSnapshot Create(AuditDataManager auditDataManager, ISharePointDataService dataService, DateTime creationDateTime, ICollection<LogEventInfo> logEvents, CancellationToken cancellationToken)
        {
            SPSnapshot snapshot = auditDataManager.CreateSnapshot(creationDateTime);

            using (var collection = new LogEventsCollection())
            using (var builder = new SnapshotBuilder(snapshot, collection, 200u, cancellationToken))
            {
                builder.MakeSnapshot(dataService);
                // The events are copied inside the using blocks, before the collection and builder
                // are disposed.
                logEvents.Assign(collection.Items);
            }
            return snapshot;
        }

        public static void Move(AuditDataManager attachAuditDataManager, AuditDataManager defaultAuditDataManager, SPSnapshot snapshot)
        {
            var compressedSnapshot = defaultAuditDataManager.CompressSnapshot(snapshot);
            defaultAuditDataManager.MoveToDefaultSnapshot(compressedSnapshot, attachAuditDataManager);
        }
    }
}

/*
 * Lists a container's audit database sessions as DateTime values and deletes or uploads one
 * session by its time, with events for uploads and deletions; it also reports whether a zero
 * session exists and when it is.
 */
using SCMLib.StateInTime.Library.Common.Configuration;
using SCMLib.StaticReports;

using System;
using System.Collections.Generic;

using Ellavan.WSA.Common;

namespace SCMLib.StateInTime.Library.SnapshotSync
{
    public interface IAuditDatabaseSnapshotReader
    {
        bool ZeroSessionExists { get; }
        DateTime ZeroSessionDateTime { get; }

        event EventHandler<DatabaseSessionEventArgs> DatabaseSessionUploaded;
        event EventHandler<DatabaseSessionEventArgs> DatabaseSessionDeleted;

        IEnumerable<DateTime> ReadItemDatabaseSessions(IContainerConfiguration configuration);

        void DeleteContainerDatabaseSession(IContainerConfiguration configuration, DateTime sessionDateTime);

        /// <summary>
        /// Besides the session time, an upload takes a long-term archive snapshot reader, a bulk
        /// initiator and a cancellation token.
        /// </summary>
        void UploadContainerDatabaseSession(IContainerConfiguration configuration, ILongTermArchiveSnapshotReader ltaSnapshotReader, 
            DateTime sessionDateTime, IBulkInitiator bulkInitiator, ICancellationToken cancellationToken);
    }
}

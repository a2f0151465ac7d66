using System;
using System.Collections.Generic;
using System.Linq;
using MembershipTracker.Interfaces.Data;
using Ellavan.SharePoint.Audit.Services.Interfaces;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Common.Core.Logging;
using Ellavan.Spa.Common.Data;
using Ellavan.Spa.Common.Data.Audit;
using Ellavan.Spa.Common.Data.Snapshot;
using Ellavan.Spa.Core.Audit;
using Ellavan.Spa.Core.Logging;
using Ellavan.Spa.Core.Membership;

namespace Ellavan.Spa.Core.AuditArchive
{
    /// <summary>
    /// The readers of a report's records as archive changes: the authors of all events and
    /// snapshot changes are looked up in the membership store first, so each change carries its
    /// author's membership; the report's own database changes are read as they are.
    /// </summary>
    public partial class AuditArchiveChangeReadersFactory
    {
        public IEnumerable<KeyValuePair<string, INavigableDataSetReader<DatabaseChange, long>>> Create()
        {
            var source = this.sourceDatabaseReportValue;
            var changeFactory = new AuditChangeFactory(this.formatProvider, VisibilityMasks.Visible);

            var authors = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            authors.UnionWith(GetAuditTypes<Event>(source.GetAuditEvents().Select(x => (IDataSetAccessor<Event>)x.DataSetAccessor), changeFactory, logWriter));
            authors.UnionWith(GetAuditTypes<SecurityEvent>(source.GetSecurityEvents().Select(x => (IDataSetAccessor<SecurityEvent>)x.DataSetAccessor), changeFactory, logWriter));
            authors.UnionWith(GetAuditTypes<ViewEvent>(source.GetViewEvents().Select(x => (IDataSetAccessor<ViewEvent>)x.DataSetAccessor), changeFactory, logWriter));

            IDictionary<string, IUserMembership> memberships = this.membershipProvider != null
                ? this.membershipProvider.CollectMemberships(authors)
                : new Dictionary<string, IUserMembership>(StringComparer.OrdinalIgnoreCase);

            var policy = new DatabaseChangeCreationPolicy(changeFactory, memberships);

            return GetDatabaseReaders<Event, string, long>(source.GetAuditEvents(), policy, logWriter)
                .Concat(GetDatabaseReaders<SecurityEvent, string, long>(source.GetSecurityEvents(), policy, logWriter))
                .Concat(GetDatabaseReaders<ViewEvent, string, long>(source.GetViewEvents(), policy, logWriter))
                .Concat(GetDatabaseReaders<SnapshotChange, string, long>(source.GetSnapshotChanges(), policy, logWriter))
                .Concat(GetDatabaseReaders(source.GetDatabaseChanges(), logWriter))
                .ToList();
        }
    }
}

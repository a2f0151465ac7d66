/*
 * Builds navigable readers that present stored audit records as DatabaseChange items, each keyed
 * by its storage item's key. A reader is opened for each storage item, and items whose reader
 * cannot be opened are skipped. For typed records (events, security events, view events, snapshot
 * changes), each reader is wrapped in an adapter that converts every record through
 * DatabaseChangeCreationPolicy. That policy first builds an AuditChange, then attaches the
 * membership GUID found for the change's Who name. A separate path reads records through the read
 * strategy and collects the distinct auditor names.
 */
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
using Ellavan.Spa.Core.Reports;

namespace Ellavan.Spa.Core.AuditArchive
{
    public partial class AuditArchiveChangeReadersFactory : ICreationPolicy<IEnumerable<KeyValuePair<string, INavigableDataSetReader<DatabaseChange, long>>>>
    {
        private readonly IDatabaseReportData<string, long> sourceDatabaseReportValue;
        private readonly IMembershipProvider membershipProvider;
        private readonly IDataSetWriter<LogEventInfo> logWriter;
        private readonly IDataSetAccessorReadStrategy dataSetsReadStrategy;
        private readonly IFormatProvider formatProvider;

        /// <summary>
        /// Only stores its dependencies; no argument is checked for null here.
        /// </summary>
        public AuditArchiveChangeReadersFactory(IDatabaseReportData<string, long> source, IMembershipProvider membershipProvider, IDataSetWriter<LogEventInfo> logWriter, IDataSetAccessorReadStrategy dataSetsReadStrategy, IFormatProvider formatProvider)
        {
            this.sourceDatabaseReportValue = source;
            this.membershipProvider = membershipProvider;
            this.logWriter = logWriter;
            this.dataSetsReadStrategy = dataSetsReadStrategy;
            this.formatProvider = formatProvider;
        }

        /// <summary>
        /// Static logger shared by all instances; only the typed GetDatabaseReaders writes to it.
        /// </summary>
        private static readonly global::Common.Logging.ILog log = global::Common.Logging.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// This is an iterator, so no reader is opened until the result is enumerated. Enumerating
        /// it again opens fresh readers. The count is logged only when enumeration runs to the end.
        /// Any failure to open is reported only through whatever TryOpenNavigableReader writes to
        /// logWriter.
        /// </summary>
        private static IEnumerable<KeyValuePair<TKey, INavigableDataSetReader<DatabaseChange, TPos>>> GetDatabaseReaders<T, TKey, TPos>(IEnumerable<DataStorageItem<TKey, T, TPos>> x, IContextCreationPolicy<DatabaseChange, T> y, IDataSetWriter<LogEventInfo> logWriter) where T : class
        {
            var customReader = new DataSetCustomReader(new LogEventFactory());
            var openedReadersCount = 0;
            foreach (var item in x)
            {
                var reader = customReader.TryOpenNavigableReader<T, TPos>(item.DataSetAccessor, logWriter);
                if (reader == null)
                    continue;

                openedReadersCount++;
                // The raw reader is wrapped as a resource and put inside an adapter. The adapter
                // converts each T record into a DatabaseChange through y.
                yield return new KeyValuePair<TKey, INavigableDataSetReader<DatabaseChange, TPos>>(item.Key, new NavigableDataSetReaderAdapter<DatabaseChange, T, TPos>(WrappersHelper.CreateResourceWrapper(reader), y));
            }

            var recordType = typeof(T);
            // Logging needs at least one opened reader and one of the three event types, so
            // SnapshotChange readers are never logged. The format puts the count in {1} and the
            // type in {0}.
            if (openedReadersCount > 0 && (recordType == typeof(Event) || recordType == typeof(SecurityEvent) || recordType == typeof(ViewEvent)))
                log.Info(string.Format("Opened {1} data set reader(s) of type {0}", recordType, openedReadersCount));
        }

        /// <summary>
        /// Overload for storage that already holds DatabaseChange records, so readers are returned
        /// without any conversion adapter. The query is deferred: readers open on enumeration, and
        /// enumerating again calls TryOpenNavigableReader again.
        /// </summary>
        private static IEnumerable<KeyValuePair<TKey, INavigableDataSetReader<DatabaseChange, TPos>>> GetDatabaseReaders<TKey, TPos>(IEnumerable<DataStorageItem<TKey, DatabaseChange, TPos>> x, IDataSetWriter<LogEventInfo> logWriter)
        {
            var customReader = new DataSetCustomReader(new LogEventFactory());
            return
                from j in x
                select
                    new
                    {
                        i = j.Key,
                        reader = customReader.TryOpenNavigableReader<DatabaseChange, TPos>(j.DataSetAccessor, logWriter)
                    }
                into k
                    where k.reader != null
                    select
                        new KeyValuePair<TKey, INavigableDataSetReader<DatabaseChange, TPos>>(k.i, k.reader);
        }

        /// <summary>
        /// Reads every record from all accessors through the strategy and converts each one to an
        /// AuditChange. Only the set of auditor names is kept.
        /// </summary>
        private HashSet<string> GetAuditTypes<T>(IEnumerable<IDataSetAccessor<T>> x, IContextCreationPolicy<AuditChange, T> y, IDataSetWriter<LogEventInfo> logWriter) where T : class
        {
            return GetAuditorTypes(this.dataSetsReadStrategy.GetRecords(x, logWriter).Select(y.Create));
        }

        private static HashSet<string> GetAuditorTypes(IEnumerable<AuditChange> x)
        {
            return new HashSet<string>(from j in x select j.Who into k where !string.IsNullOrEmpty(k) select k, StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Returns null when the name is null or has no membership entry. Matching of names follows
        /// the dictionary's own comparer, not the case rule of GetAuditorTypes.
        /// </summary>
        private static Guid? GetAuditorMembershipGuid(IDictionary<string, IUserMembership> x, string y)
        {
            if (y == null)
                return null;

            var id = x.TryGetValue(y, (IUserMembership)null);
            if (id == null)
                return null;

            return id.UserMembershipGuid;
        }

        /// <summary>
        /// A single instance can convert all four record types, sharing one change factory and one
        /// membership map.
        /// </summary>
        private sealed class DatabaseChangeCreationPolicy :
            IContextCreationPolicy<DatabaseChange, Event>,
            IContextCreationPolicy<DatabaseChange, SecurityEvent>,
            IContextCreationPolicy<DatabaseChange, ViewEvent>,
            IContextCreationPolicy<DatabaseChange, SnapshotChange>
        {
            private readonly AuditChangeFactory changeFactory;
            private readonly IDictionary<string, IUserMembership> memberships;

            public DatabaseChangeCreationPolicy(AuditChangeFactory changeFactory, IDictionary<string, IUserMembership> memberships)
            {
                this.changeFactory = changeFactory;
                this.memberships = memberships;
            }

            public DatabaseChange Create(Event x)
            {
                return CreateDatabaseChange(this.changeFactory.Create(x));
            }

            public DatabaseChange Create(SecurityEvent x)
            {
                return CreateDatabaseChange(this.changeFactory.Create(x));
            }

            public DatabaseChange Create(ViewEvent x)
            {
                return CreateDatabaseChange(this.changeFactory.Create(x));
            }

            public DatabaseChange Create(SnapshotChange x)
            {
                return CreateDatabaseChange(this.changeFactory.Create(x));
            }

            private DatabaseChange CreateDatabaseChange(AuditChange x)
            {
                // Every change is produced even without a match; its GUID is then null.
                return new DatabaseChange(x, GetAuditorMembershipGuid(this.memberships, x.Who));
            }
        }
    }

}

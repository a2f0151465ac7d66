/*
 * Builds a report-data object that exposes five event and change sequences from a database report
 * holder. Create reads audit, security and view events, snapshot changes and database changes in
 * that order, and wraps them in the private ArchiveReportData holder. Each audit, security or view
 * writer that a caller has set is closed right after its matching sequence is fetched and before
 * the next fetch. With lazyLoad off, each sequence is copied into a list at that point; with it
 * on, the sequences stay unevaluated and are read only when a consumer enumerates them, which is
 * after those writers have been closed. The class also acts as a creation policy for the position
 * log holder, returning the instance it was given.
 */
using System.Collections.Generic;
using System.Linq;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Data;
using Ellavan.Spa.Common.Core.Reports;
using Ellavan.SharePoint.Audit.Services.Interfaces;
using Ellavan.Spa.Common.Data.Audit;
using Ellavan.Spa.Common.Data.Snapshot;
using Ellavan.Spa.Core.Reports;

namespace Ellavan.Spa.Core.AuditArchive
{
    /// <summary>
    /// Two creation policies share one object; the log-holder one is implemented explicitly, so the
    /// public Create returns report data.
    /// </summary>
    public class AuditArchiveDataFactory : ICreationPolicy<IDatabaseReportData<string, long>>, ICreationPolicy<ILogDataHolder<string, string>>      
    {
        /// <summary>
        /// Only touched through the private DatabaseData property and assigned only in the
        /// constructor.
        /// </summary>
        private IDatabaseReportData<string, long> databaseData;
        private readonly IFileStorage reportStorage;
        public IFileStorage ReportStorage
        {
            get { return reportStorage; }
        }
        private readonly ILogDataHolder<string, string> positionDataHolder;

        /// <summary>
        /// When false, Create materializes every sequence with ToList; when true it passes them
        /// through as returned.
        /// </summary>
        private readonly bool lazyLoad;
        /// <summary>
        /// 005's form: the report holder also takes the files (it is the report's storage), and
        /// the events are read when the data is made.
        /// </summary>
        public AuditArchiveDataFactory(IDatabaseReportData<string, long> reportHolder, ILogDataHolder<string, string> positionDataHolder)
            : this(reportHolder, positionDataHolder, reportHolder as IFileStorage, false)
        {
        }

        /// <summary>
        /// The report storage is kept separately from the report holder; through the shorter
        /// constructor it is the holder cast with as, so it is null when the holder does not
        /// implement IFileStorage.
        /// </summary>
        public AuditArchiveDataFactory(IDatabaseReportData<string, long> reportHolder, ILogDataHolder<string, string> positionDataHolder,
                                       IFileStorage reportStorage, bool lazyLoad)
        {
            DatabaseData = reportHolder;
            this.reportStorage = reportStorage;
            this.positionDataHolder = positionDataHolder;
            this.lazyLoad = lazyLoad;
        }
        
        private IDatabaseReportData<string, long> DatabaseData
        {
            get { return databaseData; }
            set { databaseData = value; }
        }


        public IDatabaseReportData<string, long> Create()
        {
            // For example, with lazyLoad false and a holder returning three audit items, the list
            // built here holds those three items even if the source changes afterwards.
            IEnumerable<DataStorageItem<string, Event, long>> events = lazyLoad ? DatabaseData.GetAuditEvents(): DatabaseData.GetAuditEvents().ToList();


            // Writers left null are skipped; a set writer is closed on every Create call, not just
            // the first.
            if (CurrentAuditEventWriter != null)
            {
                CurrentAuditEventWriter.Close();
            }


            IEnumerable<DataStorageItem<string, SecurityEvent, long>> securityEvents = lazyLoad ? DatabaseData.GetSecurityEvents() : DatabaseData.GetSecurityEvents().ToList();
            if (CurrentSecurityEventWriter != null)
            {
                CurrentSecurityEventWriter.Close();
            }

            IEnumerable<DataStorageItem<string, ViewEvent, long>> viewEvents = lazyLoad ? DatabaseData.GetViewEvents() : DatabaseData.GetViewEvents().ToList();
            if (CurrentViewEventWriter != null)
            {
                CurrentViewEventWriter.Close();
            }

            // Snapshot and database changes have no writer property, so nothing is closed after
            // them.
            IEnumerable<DataStorageItem<string, SnapshotChange, long>> snapshotChanges = lazyLoad ? DatabaseData.GetSnapshotChanges() : DatabaseData.GetSnapshotChanges().ToList();

            IEnumerable<DataStorageItem<string, DatabaseChange, long>> databaseChanges = lazyLoad ? DatabaseData.GetDatabaseChanges() : DatabaseData.GetDatabaseChanges().ToList();

            // The holder stores the five references as given and never copies or filters them.
            return new ArchiveReportData<string, long>(events, securityEvents, viewEvents, snapshotChanges, databaseChanges);
        }

        /// <summary>
        /// Returns the same instance as the explicit ICreationPolicy Create below, never a new one.
        /// </summary>
        public ILogDataHolder<string, string> GetPositionLogHolder()
        {
            return positionDataHolder;
        }

        ILogDataHolder<string, string> ICreationPolicy<ILogDataHolder<string, string>>.Create()
        {
            return positionDataHolder;
        }

        /// <summary>
        /// Set by callers and never assigned inside this class; Create only reads them to close
        /// them.
        /// </summary>
        public IFileDataSetWriter<Event> CurrentAuditEventWriter { get; set;}
        public IFileDataSetWriter<SecurityEvent> CurrentSecurityEventWriter { get; set;}
        public IFileDataSetWriter<ViewEvent> CurrentViewEventWriter { get; set; }

        /// <summary>
        /// Read-only holder whose getters return the stored sequence objects as they are, so lazy
        /// sequences stay lazy.
        /// </summary>
        private sealed class ArchiveReportData<TKey, TPosition> : IDatabaseReportData<TKey, TPosition>, IReportData<TKey, TPosition>
        {
            private readonly IEnumerable<DataStorageItem<TKey, Event, TPosition>> auditEvents;
            private readonly IEnumerable<DataStorageItem<TKey, SecurityEvent, TPosition>> securityEvents;
            private readonly IEnumerable<DataStorageItem<TKey, ViewEvent, TPosition>> viewEvents;
            private readonly IEnumerable<DataStorageItem<TKey, SnapshotChange, TPosition>> snapshotChanges;
            private readonly IEnumerable<DataStorageItem<TKey, DatabaseChange, TPosition>> databaseChanges;

            public ArchiveReportData(IEnumerable<DataStorageItem<TKey, Event, TPosition>> auditEvents,
                                     IEnumerable<DataStorageItem<TKey, SecurityEvent, TPosition>> securityEvents,
                                     IEnumerable<DataStorageItem<TKey, ViewEvent, TPosition>> viewEvents,
                                     IEnumerable<DataStorageItem<TKey, SnapshotChange, TPosition>> snapshotChanges,
                                     IEnumerable<DataStorageItem<TKey, DatabaseChange, TPosition>> databaseChanges)
            {
                this.auditEvents = auditEvents;
                this.securityEvents = securityEvents;
                this.viewEvents = viewEvents;
                this.snapshotChanges = snapshotChanges;
                this.databaseChanges = databaseChanges;
            }

            public IEnumerable<DataStorageItem<TKey, Event, TPosition>> GetAuditEvents()
            {
                return auditEvents;
            }

            public IEnumerable<DataStorageItem<TKey, SecurityEvent, TPosition>> GetSecurityEvents()
            {
                return securityEvents;
            }

            public IEnumerable<DataStorageItem<TKey, ViewEvent, TPosition>> GetViewEvents()
            {
                return viewEvents;
            }

            public IEnumerable<DataStorageItem<TKey, SnapshotChange, TPosition>> GetSnapshotChanges()
            {
                return snapshotChanges;
            }

            public IEnumerable<DataStorageItem<TKey, DatabaseChange, TPosition>> GetDatabaseChanges()
            {
                return databaseChanges;
            }
        }
    }
}

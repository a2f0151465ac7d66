/*
 * Moves audit report data into an archive. MoveToArchive holds the reports lock for the whole run
 * and takes the database lock only while fetching the report data and position logs. It then
 * copies every change stream through a bulk copier and, when DeleteDataAfterCopy is set, deletes
 * the source data sets of each processed key. The set of processed keys is the state shared
 * between copying and deleting; keys handled by the save-error handler after a failed bulk copy
 * count as processed too. File additions go through the database lock only, so they can run while
 * an archive run is copying.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Common.Logging;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Common.Core.AuditArchive;
using Ellavan.Spa.Common.Core.Logging;
using Ellavan.Spa.Common.Core.Reports;
using Ellavan.Spa.Common.Data;
using Ellavan.Spa.Common.Data.Audit;
using Ellavan.Spa.Common.Data.Snapshot;
using Ellavan.Spa.Core.Logging;
using Ellavan.Spa.Core.Membership;
using Ellavan.Spa.Core.Reports;
using Ellavan.SharePoint.Audit.Services.Interfaces;


namespace Ellavan.Spa.Core.AuditArchive
{
    public sealed class AuditArchiveManager : IAuditArchiveManager, IDisposable
    {
        private static readonly ILog _log = LogManager.GetCurrentClassLogger();

        private readonly AuditArchiveManagerParams _auditArchiveManagerParams;
        /// <summary>
        /// Serializes whole archive runs; MoveToArchive holds it from start to end.
        /// </summary>
        private readonly ILockPolicy _lockReports;
        /// <summary>
        /// Guards the data factory's storage, both for creating report data and for adding files.
        /// </summary>
        private readonly ILockPolicy _lockDatabase;

        private bool _deleteDataAfterCopy;

        public AuditArchiveManager(AuditArchiveManagerParams auditArchiveManagerParams)
        {
            _auditArchiveManagerParams = auditArchiveManagerParams;
            _lockReports = auditArchiveManagerParams.ThreadingModel.CreateLockObject();
            _lockDatabase = auditArchiveManagerParams.ThreadingModel.CreateLockObject();
            // Archiving deletes the copied source data unless a caller turns this off before
            // calling MoveToArchive.
            DeleteDataAfterCopy = true;
        }

        public bool DeleteDataAfterCopy
        {
            get { return _deleteDataAfterCopy; }
            set { _deleteDataAfterCopy = value; }
        }

        public void MoveToArchive(
            ICreationPolicy<IMembershipProvider> membershipProviderFactory,
            CancellationToken cancellationToken)
        {
            // The reports lock is outer and the database lock inner. The database lock is released
            // once the report data exists, so the copy below does not block AddFileToQueue.
            using (AutoLock _ = new AutoLock(_lockReports))
            {
                (IDatabaseReportData<string, long> ReportData, ILogDataHolder<string, string> PositionLogData) data = Utils.ExecuteWithLock(_lockDatabase, this.CreateReportData);
                // Errors from creating the membership provider, copying or deleting are logged and
                // rethrown by CopyAndDelete. A bulk-copy failure is passed to the save-error
                // handler inside CopyToArchive instead.
                this.CopyAndDelete(data.ReportData, data.PositionLogData, membershipProviderFactory, DeleteDataAfterCopy, cancellationToken);
            }
        }

        /// <summary>
        /// For each of the five event categories, deletes the data set of every entry whose key is
        /// in processedKeys, together with that key's position log data set. Entries whose keys are
        /// not in the set keep their data.
        /// </summary>
        private void DeleteProcessedData(IDatabaseReportData<string, long> reportData, ILogDataHolder<string, string> positionLogHolder, HashSet<string> processedKeys, CancellationToken cancellationToken)
        {
            reportData.GetAuditEvents().Where(x => processedKeys.Contains(x.Key)).ForEach(x =>
            {
                this.DeleteDataSet(x.DataSetAccessor, cancellationToken);
                // The position log is looked up by the same key as the event stream, so a stream
                // and its read position are removed together.
                this.DeleteDataSet(positionLogHolder.GetPositionLog(x.Key).DataSetAccessor, cancellationToken);
            });

            reportData.GetSecurityEvents().Where(x => processedKeys.Contains(x.Key)).ForEach(x =>
            {
                this.DeleteDataSet(x.DataSetAccessor, cancellationToken);
                this.DeleteDataSet(positionLogHolder.GetPositionLog(x.Key).DataSetAccessor, cancellationToken);
            });

            reportData.GetViewEvents().Where(x => processedKeys.Contains(x.Key)).ForEach(x =>
            {
                this.DeleteDataSet(x.DataSetAccessor, cancellationToken);
                this.DeleteDataSet(positionLogHolder.GetPositionLog(x.Key).DataSetAccessor, cancellationToken);
            });

            reportData.GetSnapshotChanges().Where(x => processedKeys.Contains(x.Key)).ForEach(x =>
            {
                this.DeleteDataSet(x.DataSetAccessor, cancellationToken);
                this.DeleteDataSet(positionLogHolder.GetPositionLog(x.Key).DataSetAccessor, cancellationToken);
            });

            reportData.GetDatabaseChanges().Where(x => processedKeys.Contains(x.Key)).ForEach(x =>
            {
                this.DeleteDataSet(x.DataSetAccessor, cancellationToken);
                this.DeleteDataSet(positionLogHolder.GetPositionLog(x.Key).DataSetAccessor, cancellationToken);
            });
        }

        public void AddFileToQueue(string fileName, bool move)
        {
            // Takes only the database lock, so it is not blocked by a running MoveToArchive once
            // that run has created its report data.
            Utils.ExecuteWithLock(_lockDatabase, () =>
            {
                _auditArchiveManagerParams.DataFactory.ReportStorage.AddFile(fileName, move);
            });
        }

        private void DeleteDataSet<T>(IDataSetAccessor<T> accessor, CancellationToken cancellationToken)
        {
            // Checked before each delete, so a cancelled token would stop the sweep between data
            // sets. DeleteProcessedData passes CancellationToken.None, which cannot be cancelled.
            cancellationToken.ThrowIfCancellationRequested();

            try
            {
                // Missing data sets are skipped. A delete failure is logged and reported as an
                // event but not rethrown, so one failing file does not stop deletion of the rest.
                if (accessor.Exists)
                    accessor.Delete();
            }
            catch (Exception e)
            {
                _log.Error("Exception has occurred during deleting AuditArchive's file", e);
                LogUtils.LogEvent(_auditArchiveManagerParams.LogWriter, EventsHelper.CannotDeleteAuditArchiveFileEvent(e.Message));
            }
        }

        private void CopyAndDelete(
            IDatabaseReportData<string, long> reportData,
            ILogDataHolder<string, string> positionLogHolder,
            ICreationPolicy<IMembershipProvider> membershipProviderFactory,
            bool deleteDataAfterCopy,
            CancellationToken cancellationToken)
        {
            try
            {
                // The provider is disposed when copying and deletion end, including on error.
                using (IMembershipProvider membershipProvider = membershipProviderFactory.Create())
                {
                    // CopyToArchive fills this with keys that were saved or handed to the error
                    // handler, and the delete step reads it.
                    HashSet<string> processedKeys = new HashSet<string>();
                    
                    this.CopyToArchive(reportData, positionLogHolder, membershipProvider, processedKeys, cancellationToken);

                    if (deleteDataAfterCopy)
                    {
                        // Deletion ignores the caller's token, so a cancellation arriving after
                        // copying cannot stop deletion partway through data already archived.
                        this.DeleteProcessedData(reportData, positionLogHolder, processedKeys, CancellationToken.None);
                    }
                }
            }
            catch (Exception e)
            {
                _log.Error("Exception has occurred in AuditArchiveManager.MoveToArchive!", e);
                // Rethrown after logging so the caller sees the failure. If CopyToArchive throws,
                // nothing is deleted.
                throw;
            }
        }

        private void CopyToArchive(IDatabaseReportData<string, long> reportData, ILogDataHolder<string, string> positionLogHolder, IMembershipProvider membershipProvider, HashSet<string> processedKeys, CancellationToken cancellationToken)
        {
            // Caches membership lookups for this run. The cache is disposed in the finally block,
            // and the wrapped provider is disposed separately by CopyAndDelete's using block.
            CacheMembershipProvider cacheMembershipProvider = new CacheMembershipProvider(
                    WrappersHelper.CreateResourceWrapper(membershipProvider, false));

            try
            {
                AuditArchiveChangeReadersFactory factory = new AuditArchiveChangeReadersFactory(
                    reportData,
                    cacheMembershipProvider,
                    _auditArchiveManagerParams.LogWriter,
                    _auditArchiveManagerParams.DataSetAccessorReadStrategy,
                    _auditArchiveManagerParams.FormatProvider);

                // Yields one reader per report key. SaveChanges consumes it, and on failure the
                // error handler receives it again, filtered to the keys not yet processed.
                IEnumerable<KeyValuePair<string, INavigableDataSetReader<DatabaseChange, long>>> databaseChanges =
                    factory.Create();

                ISaveArchiveDataErrorHandler saveErrorHandler = _auditArchiveManagerParams.SaveErrorHandlerFactory.Create();

                int bulkNodeCount = _auditArchiveManagerParams.BulkNodeCount;
                bool savedSuccessfully = false;

                try
                {
                    this.SaveChanges(databaseChanges, positionLogHolder, cacheMembershipProvider, processedKeys, bulkNodeCount, cancellationToken);

                    savedSuccessfully = true;
                }
                catch (Exception e)
                {
                    _log.Error("Exception in BulkCopy", e);

                    EommFileStorage fileStorage = new EommFileStorage(_auditArchiveManagerParams.DataFactory, _lockDatabase);

                    // Only unprocessed streams are handed over. For example, if keys A and B were
                    // saved before C failed, the handler receives C and any later keys. It may
                    // write files through fileStorage, which takes the database lock.
                    IEnumerable<string> saveDataError = saveErrorHandler.OnSaveError(
                        databaseChanges.Where(pair => !processedKeys.Contains(pair.Key)), positionLogHolder,
                        e, fileStorage);

                    // Keys the handler returns are treated as processed, so their source data is
                    // deleted as well when deletion is enabled.
                    processedKeys.AddRange(saveDataError);
                }

                // Unlike SaveChanges, a failure from the error handler is not caught here. It
                // propagates to CopyAndDelete, which logs and rethrows it.
                if (savedSuccessfully)
                {
                    // Clear membership.
                    // But only if process was successful and we can be sure all changes were processed without exceptions.
                    cacheMembershipProvider.ClearMembershipHistory();
                }
            }
            finally
            {
                cacheMembershipProvider.Dispose();
            }
        }

        /// <summary>
        /// Creates a fresh copier for each call and sets its batch size and membership provider.
        /// WriterWrapper then streams every reader into the copier. processedKeys goes to
        /// WriterWrapper.Save, and CopyToArchive afterwards treats its contents as the keys already
        /// saved.
        /// </summary>
        private void SaveChanges(
            IEnumerable<KeyValuePair<string, INavigableDataSetReader<DatabaseChange, long>>> databaseChanges,
            ILogDataHolder<string, string> positionLogHolder, 
            IMembershipProvider membershipProvider,
            ICollection<string> processedKeys, int bulkNodeCount,
            CancellationToken cancellationToken)
        {
            IAuditArchiveDataCopier copier = _auditArchiveManagerParams.AuditArchiveDataCopierFactory.Create();
            copier.BulkNodeCount = bulkNodeCount;
            copier.MembershipProvider = membershipProvider;

            WriterWrapper<DatabaseChange> writerWrapper = new WriterWrapper<DatabaseChange>(
                copier,
                _auditArchiveManagerParams.LogWriter,
                new LogEventFactory(),
                cancellationToken);

            _log.InfoFormat(CultureInfo.InvariantCulture, "AuditArchiveManager. BulkCopy NodeCount: {0}.", copier.BulkNodeCount);

            writerWrapper.Save(databaseChanges, positionLogHolder, processedKeys);
        }

        public void Dispose()
        {
            // Releases both lock objects made by the threading model, the database lock first.
            Utils.DisposeManagedResourceIfNeeded(_lockDatabase, true);
            Utils.DisposeManagedResourceIfNeeded(_lockReports, true);
        }

        /// <summary>
        /// Runs under the database lock and returns the report data and its position-log holder as
        /// a pair from the same data factory.
        /// </summary>
        private (IDatabaseReportData<string, long> ReportData, ILogDataHolder<string, string> PositionLogData) CreateReportData()
        {
            IDatabaseReportData<string, long> reportData = _auditArchiveManagerParams.DataFactory.Create();
            ILogDataHolder<string, string> positionLogData = _auditArchiveManagerParams.DataFactory.GetPositionLogHolder();
            return (reportData, positionLogData);
        }

        /// <summary>
        /// Lets the save-error handler add files to report storage under the same database lock
        /// that AddFileToQueue uses.
        /// </summary>
        private sealed class EommFileStorage : IFileStorage
        {
            private readonly AuditArchiveDataFactory _dataFactory;
            private readonly ILockPolicy _lockDatabase;

            public EommFileStorage(AuditArchiveDataFactory dataFactory, ILockPolicy lockDatabase)
            {
                _dataFactory = dataFactory;
                _lockDatabase = lockDatabase;
            }

            public void AddFile(string fileName, bool move)
            {
                Utils.ExecuteWithLock(_lockDatabase, () => _dataFactory.ReportStorage.AddFile(fileName, true));
            }
        }
    }
}

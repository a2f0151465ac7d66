/*
 * Builds change summary reports for a repository. BuildReport checks that the report folder for
 * the requested time exists, optionally collects a new farm snapshot and compares it with the
 * repository's default snapshot, attaches unreported event files, prunes unused archive files, and
 * returns the report wrapped so it can be deleted on disposal. BuildSnapshotReport and
 * CreateSnapshot both hold createSnapshotLockPolicy for their whole run. The comparison is written
 * to a change summary file, announced through SnapshotChangesGenerated, added to the report and
 * then removed from disk. One cancellation token, fixed at construction, is checked throughout.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using Common.Logging;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Common.Core.Configurations;
using Ellavan.Spa.Common.Core.Logging;
using Ellavan.Spa.Common.Core.Reports;
using Ellavan.Spa.Common.Data;
using Ellavan.Spa.Common.Data.Snapshot;
using Ellavan.Spa.Core.Audit;
using Ellavan.Spa.Core.Audit.Snapshot;
using Ellavan.Spa.Core.Logging;
using Ellavan.Spa.Core.Properties;
using Ellavan.Spa.Services.Interfaces;
using Ellavan.SharePoint.Audit.Services.Interfaces;

namespace Ellavan.Spa.Core.Reports
{
    public sealed partial class RepositoryReportBuilder
    {
        private static readonly ILog log = LogManager.GetCurrentClassLogger();

        private readonly IConsoleConfiguration configuration;
        private readonly IDataSetWriter<LogEventInfo> logWriter;
        /// <summary>
        /// Readonly and set once, so every snapshot, compare and event-file step this instance runs
        /// shares it.
        /// </summary>
        private readonly CancellationToken cancellationToken;
        /// <summary>
        /// Locked at the start of BuildSnapshotReport and CreateSnapshot and unlocked in their
        /// finally blocks, so both methods use one critical section when they share this policy.
        /// </summary>
        private readonly ILockPolicy createSnapshotLockPolicy;
        private readonly ILogEventFactory logEventFactory;

        /// <summary>
        /// Private backing delegate: the public event only adds and removes handlers, and
        /// OnSnapshotChangesGenerated is the only place that raises it.
        /// </summary>
        private event EventHandler<FileEventArgs> SnapshotChangesGeneratedHandler;

        public event EventHandler<FileEventArgs> SnapshotChangesGenerated
        {
            add { SnapshotChangesGeneratedHandler += value; }
            remove { SnapshotChangesGeneratedHandler -= value; }
        }

        public RepositoryReportBuilder(
            IConsoleConfiguration configuration,
            IDataSetWriter<LogEventInfo> logWriter,
            CancellationToken cancellationToken,
            ILockPolicy createSnapshotLockPolicy,
            ILogEventFactory logEventFactory)
        {
            this.configuration = configuration;
            this.logWriter = logWriter;
            this.cancellationToken = cancellationToken;
            this.createSnapshotLockPolicy = createSnapshotLockPolicy;
            this.logEventFactory = logEventFactory;
        }

        public CustomResourceWrapper<IReportData<string, long>> BuildReport(
            ISharePointDataService dataService,
            IEnumerable<IFileEventWriter> eventWriters,
            string centralAdministrationUrl,
            ChangeSummaryReportParameters parameters,
            bool collectSnapshot,
            bool autoDelete = false)
        {
            // Repository manager whose default snapshot is the comparison baseline; its folder
            // path is read from configuration through Utils.ExecuteWithLock.
            var auditDataManager = new AuditDataManager(
                Utils.ExecuteWithLock(configuration, GetAuditDataFolder));

            // Separate manager over the caller's data path; it holds this run's report and its
            // temporary snapshots and change files.
            var tempManager = new AuditDataManager(parameters.DataPath);

            var time = parameters.ReportTime;
            var tempReport = tempManager.GetReport(time);
            // Nothing here creates the report folder, so a missing folder stops the build before
            // any snapshot work.
            if (!tempReport.Exists)
            {
                throw new InvalidOperationException(String.Format(CultureInfo.CurrentCulture, Resources.FolderForReportNotExistsForTimeStampErrorMessage, time, tempReport.GetFolder()));
            }

            // Snapshot failures inside BuildSnapshotReport are logged rather than thrown, so apart
            // from cancellation the report is still assembled, just without a change summary.
            if (collectSnapshot)
            {
                BuildSnapshotReport(dataService, eventWriters, centralAdministrationUrl, time, auditDataManager, tempManager, tempReport);
            }

            // Returns the names of event files added to the report, or null; each added file is
            // deleted from its original location afterwards.
            var reportedFiles = AddUnreportedEventsFile(tempManager, tempReport, eventWriters);

            if (reportedFiles != null)
            {
                reportedFiles.ForEach(DeleteEventFile);
            }

            RemoveUnusedArchiveFiles(tempManager);

            // When autoDelete is set, disposing the wrapper can delete the report through
            // tempManager; otherwise Utils.NoDisposeStrategy is used.
            return GetReport(tempReport, tempManager, logWriter, logEventFactory, autoDelete);
        }

        /// <summary>
        /// Runs entirely under createSnapshotLockPolicy, which the finally block always releases.
        /// Creation, comparison and move failures are logged and reported as events instead of
        /// thrown, except operation cancellation, which propagates.
        /// </summary>
        /// <summary>
        /// Takes a snapshot of the farm and makes it the repository's baseline, without a report
        /// (005's event task); collection errors go to the log writer where asked.
        /// </summary>
        public void CreateSnapshot(ISharePointDataService dataService, bool logCollectErrors)
        {
            try
            {
                // Unlike BuildSnapshotReport, the snapshot is created directly in the repository
                // manager at the current time and moved within that same manager, with no
                // temporary area and no comparison.
                createSnapshotLockPolicy.Lock();
                var manager = new AuditDataManager(Utils.ExecuteWithLock(configuration, GetAuditDataFolder));
                var errorMessages = new List<LogEventInfo>();
                SPSnapshot snapshot = SnapshotUtils.Create(manager, dataService, DateTime.Now, errorMessages, cancellationToken);
                // Collection errors are logged even when creation returned null, but only when the
                // caller asks.
                if (logCollectErrors)
                {
                    errorMessages.ForEach(e => LogUtils.LogEvent(logWriter, e));
                }
                // A null result skips the move, so the repository's snapshots stay as they were.
                if (snapshot != null)
                {
                    SnapshotUtils.Move(manager, manager, snapshot);
                }
            }
            finally
            {
                createSnapshotLockPolicy.Unlock();
            }
        }

        public void BuildSnapshotReport(ISharePointDataService dataService, IEnumerable<IFileEventWriter> eventWriters, string centralAdministrationUrl, DateTime time, AuditDataManager manager, AuditDataManager tempManager, DirectoryReportDataHolder tempReport)
        {
            // Declared outside the try so the finally block can delete the temporary snapshot
            // whether or not the later steps succeeded.
            SPSnapshot tempSnapshot = null;

            try
            {
                createSnapshotLockPolicy.Lock();

                log.Info("Creating Snapshot");

                // Clears snapshots and unused change files left in the temporary area before a new
                // snapshot is collected.
                RemoveSnapshots(tempManager);
                RemoveUnusedChangesFiles(tempManager);

                var errorMessages = new List<LogEventInfo>();

                // A creation failure leaves tempSnapshot null, which skips the comparison and the
                // move while BuildReport still continues.
                ActionHelper.ExecuteNoThrowAction(() =>
                {
                    tempSnapshot = SnapshotUtils.Create(tempManager, dataService, time, errorMessages, cancellationToken);
                }, ex =>
                {
                    ExceptionHelper.LogException(log, ex, "Failed to create Snapshot.");
                    LogUtils.LogEvent(logWriter, EventsHelper.CannotCollectSnapshotEvent(ex.Message));
                },
                ExceptionHelper.OperationCanceledExceptionType);

                // True only when the comparison finished without an exception; it gates both the
                // move and the logging of comparison errors.
                bool successfullyCreated = false;

                var errorMessagesCompare = new List<LogEventInfo>();
                if (tempSnapshot != null)
                {
                    successfullyCreated = ActionHelper.ExecuteNoThrowAction(
                        () =>
                        {
                            CompareSnapshots(
                                manager.GetDefaultSnapshot(),
                                tempSnapshot,
                                tempReport,
                                tempManager,
                                time,
                                centralAdministrationUrl,
                                errorMessagesCompare);
                        }, ex =>
                        {
                            ExceptionHelper.LogException(log, ex, "Failed to compare Snapshots.");
                            LogUtils.LogEvent(logWriter, EventsHelper.CannotCompareSnapshotChangesEvent(ex.Message));
                        },
                        ExceptionHelper.OperationCanceledExceptionType);

                    if (successfullyCreated && tempSnapshot != null)
                    {
                        // The move runs only after a successful comparison, so a failed comparison
                        // leaves the repository's snapshots untouched.
                        if (ActionHelper.ExecuteNoThrowAction(
                            () =>
                            {
                                SnapshotUtils.Move(manager, tempManager, tempSnapshot);
                            }, ex =>
                            {
                                ExceptionHelper.LogException(log, ex, "Failed to move Snapshot to Repository.");
                                LogUtils.LogEvent(logWriter, EventsHelper.GetMoveSnapshotToRepositoryUnexpectedError(ex.Message));
                            }))
                        {
                            // Collection errors are logged only when creation, comparison and move
                            // all succeeded; in any other case they are dropped.
                            LogEvents(errorMessages);
                        }
                    }

                    if (successfullyCreated)
                    {
                        log.Info("End creating Snapshot");

                        // Comparison errors, such as a missing or invalid base snapshot or
                        // per-item failures, are logged once the comparison finished, whether or
                        // not the move worked.
                        LogEvents(errorMessagesCompare);
                    }
                }
                
            }
            finally
            {
                // Deletion failures go to HandleDeleteRepositoryTemporaryDataError instead of
                // escaping the finally block, so the lock is still released.
                if (tempSnapshot != null)
                {
                    ActionHelper.ExecuteNoThrowAction(() =>
                    {
                        tempManager.DeleteSnapshot(tempSnapshot);
                    }, ex =>
                    {
                        HandleDeleteRepositoryTemporaryDataError(ex, Resources.CannotDeleteTemporarySnapshotErrorMessage);
                    });
                }
                log.Info("End creating Snapshot");
                createSnapshotLockPolicy.Unlock();
            }
        }

        /// <summary>
        /// Opens the report at ReportTime under DataPath without checking that it exists and
        /// without collecting a snapshot or adding event files.
        /// </summary>
        public static CustomResourceWrapper<IReportData<string, long>> GetReport(ChangeSummaryReportParameters changeSummaryParameters, IDataSetWriter<LogEventInfo> logWriter, IDeleteRepoTempLogEventFactory logEventFactory, bool autoDelete = false)
        {
            var manager = new AuditDataManager(changeSummaryParameters.DataPath);
            return GetReport(manager.GetReport(changeSummaryParameters.ReportTime), manager, logWriter, logEventFactory, autoDelete);
        }

        private void OnSnapshotChangesGenerated(FileEventArgs e)
        {
            // The delegate is read into a local once, so a handler removed on another thread
            // between the null check and the call can't cause a null invocation.
            var handler = SnapshotChangesGeneratedHandler;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        private HashSet<string> AddUnreportedEventsFile(AuditDataManager manager, IFileStorage storage, IEnumerable<IFileEventWriter> eventWriters)
        {
            // The returned set may be null, which BuildReport checks before deleting the listed
            // files.
            return ReportUtils.AddUnreportedEventsFileNoThrow(manager.GetUnreportedEventsFile, storage, eventWriters, logWriter, logEventFactory, cancellationToken);
        }

        private void DeleteEventFile(string filename)
        {
            ReportUtils.DeleteEventFile(filename, logWriter, logEventFactory);
        }

        private void RemoveSnapshots(AuditDataManager manager)
        {
            // Deletes every snapshot the manager lists, not only unused ones.
            foreach (var snapshot in manager.GetSnapshots())
            {
                snapshot.Delete();
            }
        }

        private void RemoveUnusedChangesFiles(AuditDataManager manager)
        {
            ReportUtils.RemoveUnusedSnapshotChangesFiles(manager.GetUnusedSnapshotChangesFiles());
        }

        private void RemoveReports(AuditDataManager manager)
        {
            foreach (var report in manager.GetReports())
            {
                report.Delete();
            }
        }

        private void RemoveUnusedArchiveFiles(AuditDataManager manager)
        {
            ReportUtils.RemoveUnusedArchiveFiles(manager.GetUnusedArchiveFiles());
        }

        private static CustomResourceWrapper<IReportData<string, long>> GetReport(IReportData<string, long> report, IAuditDataManager manager, IDataSetWriter<LogEventInfo> logWriter, IDeleteRepoTempLogEventFactory logEventFactory, bool autoDelete)
        {
            // The callback deletes the report only when its boolean argument is true and the
            // report is a ReportDataHolder; other report types are left alone.
            if (autoDelete)
            {
                return new CustomResourceWrapper<IReportData<string, long>>(report, (r, b) =>
                {
                    if (b)
                    {
                        var holder = r as ReportDataHolder;
                        if (holder != null)
                        {
                            ReportUtils.DeleteReportNoThrow(() => manager.DeleteReport(holder), logWriter, logEventFactory);
                        }
                    }
                });
            }
            else
            {
                return new CustomResourceWrapper<IReportData<string, long>>(report, Utils.NoDisposeStrategy);
            }
        }

        private void CompareSnapshots(ISnapshotAccessor defaultSnapshot, ISnapshotAccessor tempSnapshot, ReportDataHolder tempReport, IContextCreationPolicy<IFileDataSetWriter<SnapshotChange>, DateTime> manager, DateTime time, string centralAdministrationUrl, ICollection<LogEventInfo> errorMessages)
        {
            log.Debug("Starting compare snapshots.");
            log.Debug("Getting SPSnapshotChanges");
            // A missing or invalid base snapshot yields empty changes plus an error event, and a
            // change summary file is still written.
            SPSnapshotChanges changes = GetSnapshotChanges(defaultSnapshot, tempSnapshot, errorMessages, cancellationToken);
            log.Debug("Get " + GetChangesCount(changes) + " SPSnapshotChanges");

            List<SnapshotChange> logRecordsList = GetSnapshotChanges(changes, time, centralAdministrationUrl, errorMessages).ToList();
            log.Debug("Get " + logRecordsList.Count + " SnapshotChanges");

            // Written through the temporary manager's writer factory for the report time; the file
            // is on disk once this returns.
            string changeSummaryFileName = CreateChangeSummaryFileName(logRecordsList, manager, time, cancellationToken);
            // Checked before raising the event and again before adding the file to the report, so
            // a cancelled run stops before either side effect.
            cancellationToken.ThrowIfCancellationRequested();

            // This is the only point where subscribers see the standalone change summary file;
            // once it has been added to the report, it is deleted.
            OnSnapshotChangesGenerated(new FileEventArgs(changeSummaryFileName));
            cancellationToken.ThrowIfCancellationRequested();

            AddChangeSummaryFileToReport(changeSummaryFileName, tempReport);
        }

        /// <summary>
        /// Sums the four change lists and treats a null list as empty: for example, 2 farm changes,
        /// no server list, 3 site changes and 1 web application change give 6.
        /// </summary>
        private static int GetChangesCount(SPSnapshotChanges changes)
        {
            int count = 0;

            if (changes.FarmChanges != null)
                count += changes.FarmChanges.Count;

            if (changes.ServersChanges != null)
                count += changes.ServersChanges.Count;

            if (changes.SitesChanges != null)
                count += changes.SitesChanges.Count;

            if (changes.WebAppChanges != null)
                count += changes.WebAppChanges.Count;

            return count;
        }

        private static void AddChangeSummaryFileToReport(string changeSummaryFileName, ReportDataHolder tempReport)
        {
            bool added = false;
            try
            {
                // The standalone file is deleted only after it was added. On failure it stays on
                // disk, and the error is logged and rethrown up to BuildSnapshotReport, which
                // reports a comparison failure.
                tempReport.AddFileToReport(changeSummaryFileName, true);
                added = true;
            }
            catch (Exception ex)
            {
                var errorMessage = string.Format(CultureInfo.CurrentCulture, Resources.CannotAddFileToReportErrorTemplate, changeSummaryFileName);
                ExceptionHelper.LogException(log, ex, errorMessage);
                throw;
            }
            finally
            {
                if (added)
                {
                    FileUtils.DeleteFile(changeSummaryFileName, true);
                }
            }
        }

        private static SPSnapshotChanges GetSnapshotChanges(ISnapshotAccessor snapshot1, ISnapshotAccessor snapshot2, ICollection<LogEventInfo> errorMessages, CancellationToken cancellationToken)
        {
            var changes = new SPSnapshotChanges();

            // A missing or invalid base produces no comparison at all, not a diff that treats
            // every item as new; the caller gets an empty SPSnapshotChanges.
            if (snapshot1.Exists)
            {
                if (snapshot1.Validate())
                {
                    changes = SnapshotComparer.CompareSnapshots(snapshot1, snapshot2, cancellationToken);
                }
                else
                {
                    log.Error("Base snapshot for change summary creation is invalid");
                    errorMessages.Add(EventsHelper.InvalidSnapshotEvent());
                }
            }
            else
            {
                log.Error("Base snapshot for change summary creation is missing");
                errorMessages.Add(EventsHelper.InvalidSnapshotEvent());
            }

            return changes;
        }

        private static string CreateChangeSummaryFileName(IEnumerable<SnapshotChange> changesList, IContextCreationPolicy<IFileDataSetWriter<SnapshotChange>, DateTime> factory, DateTime time, CancellationToken cancellationToken)
        {
            string changeSummaryFileName = null;
            try
            {
                // The file name is captured before any record is written so the catch block can
                // delete a partially written file.
                using (var writer = factory.Create(time))
                {
                    changeSummaryFileName = writer.GetFileName();
                    changesList.ForEach(change =>
                    {
                        // Checked for each record, so a long comparison can stop mid-file; the
                        // catch block below then removes the partial file.
                        cancellationToken.ThrowIfCancellationRequested();
                        writer.AppendRecord(change);
                    });
                    // Returning inside the using block disposes the writer before the name reaches
                    // the caller.
                    return changeSummaryFileName;
                }
            }
            catch
            {
                if (!string.IsNullOrEmpty(changeSummaryFileName))
                {
                    FileUtils.DeleteFile(changeSummaryFileName, true);
                }
                throw;
            }
        }

        private static IEnumerable<SnapshotChange> GetSnapshotChanges(SPSnapshotChanges changes, DateTime time, string centralAdministrationUrl, ICollection<LogEventInfo> errorMessages)
        {
            IEnumerable<SnapshotChange> logRecords;
            // Per-item build errors are routed through eventsCollection into errorMessages, which
            // BuildSnapshotReport logs after a successful comparison.
            using (var eventsCollection = new LogEventsCollection(errorMessages))
            {
                var errorHandler = new CompareSnapshotItemErrorHandler(eventsCollection);
                var builder = new SnapshotChangesBuilder(time, centralAdministrationUrl, errorHandler);
                logRecords = builder.GetChanges(changes);
            }
            return logRecords;
        }

        private void HandleDeleteRepositoryTemporaryDataError(Exception ex, string errorMessage)
        {
            ReportUtils.HandleDeleteRepositoryTemporaryDataError(ex, errorMessage, logWriter, logEventFactory);
        }

        /// <summary>
        /// Passed as a delegate to Utils.ExecuteWithLock, so the path is read inside that call.
        /// </summary>
        private string GetAuditDataFolder()
        {
            return configuration.DataPath;
        }
    }
}

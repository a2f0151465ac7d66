/*
 * Runs a background loop that, about once a minute or whenever WakeUp is called, refreshes the
 * state-in-time configuration and rebuilds the local and remote session providers. It then checks
 * each active container's audit database, schedules optimization when due, synchronizes the active
 * containers and cleans up data of containers no longer configured. Shared state such as database
 * check results, remote storage availability and last optimization times is rebuilt on each
 * refresh and read by the other methods. The class also reads, deletes and uploads per-container
 * database sessions for callers of the snapshot reader interface. Every step clears or reports its
 * status in the health logger per status component and container.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using Ellavan.WSA.Common;
using SCMLib.ConfigurationManagement;
using SCMLib.RiskAssessment;
using SCMLib.ServerSessions;
using SCMLib.ServerSessions.Version4;
using SCMLib.StateInTime.Helpers;
using SCMLib.StateInTime.Library.Common;
using SCMLib.StateInTime.Library.Common.ConfigurationProvider;
using SCMLib.StateInTime.Library.Common.Configuration;
using SCMLib.StateInTime.Library.Common.ContextTaskExecutor;
using SCMLib.StateInTime.Library.Common.SitTaskExecutor;
using SCMLib.StateInTime.Library.EllavanLogging;
using SCMLib.StateInTime.Library.SnapshotSync;
using SCMLib.StateInTime.SessionProvider;
using SCMLib.StateInTime.StorageAuditConfiguration;
using SCMLib.StaticReports;
using SCMLib.StaticReports.DataBase;
using SCMLib.ThreadManagement;
using SCMLib.UsageStatistics;

namespace SCMLib.StateInTime.ProviderManager
{
    using Properties;

    public partial class StateInTimeProviderManager : ThreadWrapper, IServerSessionConsumer, IAuditDatabaseSnapshotReader
    {
        /// <summary>
        /// Maps each status component to the action name that ReportError puts into the error
        /// heading; a component that is not a key here makes the dictionary lookup in ReportError
        /// throw.
        /// </summary>
        private static Dictionary<StatusComponent, string> statusComponentToActionNameMap = new Dictionary<StatusComponent, string>
        {
            { StatusComponent.SitManagerAccessAuditDb, StateInTimeResources.AccessDbActionName },
            { StatusComponent.SitManagerAddServerSession, StateInTimeResources.AddServerSessionActionName },
            { StatusComponent.SitManagerCreateSessionForLts, StateInTimeResources.UploadSessionToLtsActionName },
            { StatusComponent.SitManagerDeleteContainerSession, StateInTimeResources.DeleteContainerSessionActionName },
            { StatusComponent.SitManagerDeleteExpiredSessions, StateInTimeResources.DeleteExpiredSessionActionName },
            { StatusComponent.SitManagerDeleteInactiveContainers, StateInTimeResources.DeleteInactiveMonitoringPlansActionName },
            { StatusComponent.SitManagerDeleteZeroInstanceSession, StateInTimeResources.DeleteServerSessionActionName },
            { StatusComponent.SitManagerRefreshConfiguration, StateInTimeResources.RefreshConfigurationActionName },
            { StatusComponent.SitManagerRefreshLocalSessionProvider, StateInTimeResources.AccessSTSActionName },
            { StatusComponent.SitManagerRefreshRemoteSessionProvider, StateInTimeResources.AccessLTSActionName },
            { StatusComponent.SitManagerSynchronizeActiveMps, StateInTimeResources.SynchronizeActiveMonitoringPlansActionName },
            { StatusComponent.SitManagerSynchronizeZeroSession, StateInTimeResources.SynchronizeZeroSessionActionName },
            { StatusComponent.SitManagerUploadSessionsToLts, StateInTimeResources.UploadSessionToLtsActionName },
            { StatusComponent.SitManagerDeleteSitSession, StateInTimeResources.DeleteSessionActionName },
            { StatusComponent.SitManagerUploadSitSessionToLts, StateInTimeResources.UploadSessionToLtsActionName },
            { StatusComponent.SitManagerUploadZeroSessionToDb, StateInTimeResources.UploadZeroSessionToDatabaseActionName }
        };

        /// <summary>
        /// Matches providers by server and item name only, ignoring case, end time and container;
        /// used with Except so that risk assessment results leave out pairs that still have a
        /// counterpart in the other list.
        /// </summary>
        private static IEqualityComparer<IServerSessionProvider> _serverSessionNameComparer = new ServerSessionProviderNameComparer();

        private readonly ConfigurationManager _configurationManager;
        private readonly TimeSpan _wakeUpInterval;
        private readonly AutoResetEvent _wakeUpEvent;
        private readonly ICancellationToken _cancellationToken;
        private readonly ICancellationTokenSource _cancellationTokenSource;
        private readonly IBulkStateManagerProvider _bulkStateManagerProvider;
        /// <summary>
        /// Full identity comparer: end time, item, server and container must all agree, so a newer
        /// session for the same item and server counts as a different provider.
        /// </summary>
        private readonly IEqualityComparer<IServerSessionProvider> _serverSessionComparer;
        private readonly Func<string, IAuditedSystemSitSessionsProvider> _localSitSessionProviderFactory;
        private readonly Func<IAuditArchiveSettings, IAuditedSystemSitSessionsProvider> _remoteSitSessionProviderFactory;
        /// <summary>
        /// Per-container lists of server session files in use. The Zero list is filled while server
        /// sessions are being deleted from the Zero session and is cleared afterwards;
        /// SynchronizeZeroSession and DeleteZeroSessionIfUnused hold back work while a list is not
        /// empty.
        /// </summary>
        private readonly UsingServerSessions _zeroSessionUsingFiles;
        private readonly UsingServerSessions _ltsSessionUsingFiles;
        private readonly UsingServerSessions _databaseSessionUsingFiles;
        /// <summary>
        /// Per-task-context counter shared by uploads and deletions: uploads raise it above zero,
        /// deletions push it below zero, and each guard checks its sign before it starts.
        /// </summary>
        private readonly UploadingSessionsCounter _uploadingSessionsCounter;
        private readonly IRefrashableConfigurationProvider _configurationProvider;
        private readonly IContextTaskScheduler<SitTaskContext> _taskScheduler;
        private readonly ITraceLogger _trace;
        private readonly IHealthLogger _globalLogger;
        private readonly ISmartHealthLogger _logger;
        private readonly RiskAssessmentManager _riskAssessmentManager;
        /// <summary>
        /// Read when a zero-session upload starts, to decide whether a risk assessment manager is
        /// used; only ProcessLicenseChange updates it after construction.
        /// </summary>
        private bool _isRiskAssessmentLicensed;
        /// <summary>
        /// Set by RefreshRemoteSessionProvider on every refresh; while it is false,
        /// EnsureRemoteStorageAvailable rethrows the last refresh failure.
        /// </summary>
        private bool _isRemoteStorageAvailable;
        /// <summary>
        /// Kept so that a repeated failure with the same message is only traced instead of being
        /// reported again.
        /// </summary>
        private Exception _remoteStorageException;
        /// <summary>
        /// Container id mapped to the time its last database optimization was scheduled; rebuilt on
        /// each refresh, so containers that are no longer active drop out.
        /// </summary>
        private IDictionary<string, DateTime> _lastOptimizationTimes;
        /// <summary>
        /// Container id mapped to the latest database version check; rebuilt on each refresh and
        /// read by IsDatabaseAvailable and EnsureDatabaseAvailable.
        /// </summary>
        private IDictionary<string, CheckResult> _databaseCheckResults;
        private IAuditedSystemSitSessionsProvider _remoteSitSessionsProvider;
        private IAuditedSystemSitSessionsProvider _localSitSessionsProvider;
        
        /// <summary>
        /// The chained constructors run first, so the cancellation token, wake-up event, counters
        /// and task scheduler already exist when this body hands the token to the risk assessment
        /// manager and subscribes to license changes.
        /// </summary>
        public StateInTimeProviderManager(
            ConfigurationManager configurationManager,
            IRefrashableConfigurationProvider configurationProvider,
            IBulkStateManagerProvider bulkStateManagerProvider,
            IHealthLogger globalLogger,
            ISmartHealthLogger logger,
            ITraceLogger trace,
            Func<string, IAuditedSystemSitSessionsProvider> localSitSessionProviderFactory,
            Func<IAuditArchiveSettings, IAuditedSystemSitSessionsProvider> remoteSitSessionProviderFactory,
            RiskAssessmentManager riskAssesmentManager,
            UsageStatisticUpdater usageStatisticsUpdater = null
            ) : this(
                trace,
                globalLogger,
                usageStatisticsUpdater
                )
        {
            _trace = trace ?? throw new ArgumentNullException("trace");
            _logger = logger ?? throw new ArgumentNullException("logger");
            _globalLogger = globalLogger ?? throw new ArgumentNullException("globalLogger");
            _configurationProvider = configurationProvider ?? throw new ArgumentNullException("configurationProvider");
            _bulkStateManagerProvider = bulkStateManagerProvider ?? throw new ArgumentNullException("bulkStateManagerProvider");
            _localSitSessionProviderFactory = localSitSessionProviderFactory ?? throw new ArgumentNullException("localSitSessionProviderFactory");
            _remoteSitSessionProviderFactory = remoteSitSessionProviderFactory ?? throw new ArgumentNullException("remoteSitSessionProviderFactory");
            _configurationManager = configurationManager;
            // The license state is read once here; afterwards only the LicenseChanged handler
            // updates it.
            _isRiskAssessmentLicensed = IsLicenseRiskAssessment();
            this._riskAssessmentManager = riskAssesmentManager;
            if (_riskAssessmentManager != null)
            {
                _riskAssessmentManager.CancellationToken = _cancellationToken;
            }
            _configurationManager.LicenseChanged += ProcessLicenseChange;
        }

        /// <summary>
        /// Creates the task scheduler that every Schedule method of the class uses.
        /// </summary>
        private StateInTimeProviderManager(ITraceLogger trace, IHealthLogger globalLogger, UsageStatisticUpdater usageStatisticsUpdater) : this()
        {
            this._taskScheduler = new ContextTaskScheduler(trace, globalLogger, usageStatisticsUpdater);
        }

        /// <summary>
        /// Sets up the state that needs no injected service; its body runs before the bodies of
        /// both other constructors.
        /// </summary>
        private StateInTimeProviderManager()
        {
            _cancellationTokenSource = new SCMLib.ThreadManagement.CancellationTokenSource();
            _cancellationToken = _cancellationTokenSource.Token;

            // Created signaled, so the first wait in ThreadImpl returns at once and the first
            // configuration pass runs without waiting a full interval.
            _wakeUpEvent = new AutoResetEvent(true);
            _uploadingSessionsCounter = new UploadingSessionsCounter();
            // Longest gap between two passes when WakeUp isn't called.
            _wakeUpInterval = TimeSpan.FromMinutes(1);
            _lastOptimizationTimes = new Dictionary<string, DateTime>();

            _zeroSessionUsingFiles = new UsingServerSessions();
            _ltsSessionUsingFiles = new UsingServerSessions();
            _databaseCheckResults = new Dictionary<string, CheckResult>();
            _databaseSessionUsingFiles = new UsingServerSessions();

            _serverSessionComparer = new ServerSessionProviderComparer();
        }

        /// <summary>
        /// Because the event auto-resets, several calls made before the loop waits again lead to a
        /// single extra pass.
        /// </summary>
        public void WakeUp()
        {
            _wakeUpEvent.Set();
        }

        /// <summary>
        /// Unsubscribes and disposes the configuration provider before stopping the thread;
        /// cancelling last also releases the WaitAny in ThreadImpl and any running import that
        /// observes the token.
        /// </summary>
        public override void Stop()
        {
            WriteInformation(Resources.StateInTimeAuditStopMessage);
            _configurationProvider.ConfigurationHasBeenChanged -= OnConfigurationChanged;
            _configurationProvider.Dispose();
            base.Stop();
            _cancellationTokenSource.Cancel();
        }

        /// <summary>
        /// Treats two providers as the same item on the same server, ignoring case, session end
        /// time and container; used to pair a newer server session with the one it replaces.
        /// </summary>
        private static bool AreProvidersEqual(IServerSessionProvider left, IServerSessionProvider right)
        {
            return
                left.ServerName.Equals(right.ServerName, StringComparison.OrdinalIgnoreCase) &&
                left.ItemName.Equals(right.ItemName, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Errors are reported under the add-server-session status for this monitoring plan instead
        /// of being thrown to the caller.
        /// </summary>
        public void AddServerSnapshot(ServerSession serverSession, string sessionFolder, string monitoringPlanId)
        {
            ExecuteWithStatus(() => AddServerSnapshotCore(serverSession, sessionFolder, monitoringPlanId), StatusComponent.SitManagerAddServerSession, monitoringPlanId);
        }

        private void AddServerSnapshotCore(ServerSession serverSession, string sessionFolder, string monitoringPlanId)
        {
            IServerSessionProvider lextServerSessionProvider = CreateServerSessionProvider(monitoringPlanId, sessionFolder, serverSession.FileName);

            WriteInformation(string.Format(Resources.NotifyAboutAddingStorageProviderMessage, lextServerSessionProvider));

            // A provider for the session file is added to the container's Zero session; the
            // provider logged as added is the one AddServerSession returns.
            IServerSessionProvider lastSitSessionProvider = GetZeroSession(monitoringPlanId).AddServerSession(CreateServerSessionProvider(monitoringPlanId, sessionFolder, serverSession.FileName));

            WriteInformation(string.Format(Resources.ServerSessionAddedToLtsMessage, lastSitSessionProvider));
        }

        #region Implementation of IAuditDatabaseSnapshotReader

        public event EventHandler<DatabaseSessionEventArgs> DatabaseSessionUploaded;

        public event EventHandler<DatabaseSessionEventArgs> DatabaseSessionDeleted;

        /// <summary>
        /// Both properties are set as a side effect of ReadItemDatabaseSessions, so they describe
        /// only the container read most recently.
        /// </summary>
        public bool ZeroSessionExists { get; private set; }

        public DateTime ZeroSessionDateTime { get; private set; }

        /// <summary>
        /// Yields an empty sequence, without touching the database, when reporting is disabled or
        /// the latest version check did not succeed.
        /// </summary>
        public IEnumerable<DateTime> ReadItemDatabaseSessions(IContainerConfiguration configuration)
        {
            return ReadItemDatabaseSessionsCore(configuration);
        }

        public void DeleteContainerDatabaseSession(IContainerConfiguration configuration, DateTime sessionDateTime)
        {
            DeleteContainerDatabaseSessionCore(configuration, sessionDateTime);
        }

        /// <summary>
        /// Only schedules the upload; the work itself happens in UploadDatabaseSession under the
        /// upload counter.
        /// </summary>
        public void UploadContainerDatabaseSession(IContainerConfiguration configuration, ILongTermArchiveSnapshotReader ltaSnapshotReader, DateTime sessionDateTime, IBulkInitiator bulkInitiator, ICancellationToken cancellationToken = null)
        {
            ScheduleDatabaseSessionUpload(configuration, sessionDateTime, bulkInitiator, cancellationToken);
        }

        private IEnumerable<DateTime> ReadItemDatabaseSessionsCore(IContainerConfiguration configuration)
        {
            if (!IsDatabaseAvailable(configuration))
            {
                return Enumerable.Empty<DateTime>();
            }

            using (IBulkDataManager databaseManager = FactoriesAndHelpers.GetBulkDataManager(configuration, _trace, null, false))
            {
                // Session names are refreshed in the database before the available sessions are
                // listed.
                databaseManager.UpdateSessionNames();

                DateTime zeroSessionDateTime;
                var result = FactoriesAndHelpers.GetAvailableSessions(databaseManager, out zeroSessionDateTime, configuration);
                ZeroSessionDateTime = zeroSessionDateTime;
                // A default zero-session time from GetAvailableSessions is taken to mean that no
                // zero session exists.
                ZeroSessionExists = ZeroSessionDateTime != default(DateTime);

                return result;
            }
        }

        private void DeleteContainerDatabaseSessionCore(IContainerConfiguration configuration, DateTime sessionDateTime)
        {
            // A full refresh runs first so that the check results used by EnsureDatabaseAvailable
            // are current; that call throws on disabled reporting, a failed check or a version
            // mismatch.
            RefreshConfiguration();
            EnsureDatabaseAvailable(configuration);
            WriteInformation(string.Format(Resources.StateInTimeSessionDeletionStarted, configuration.Id, sessionDateTime));

            using (IBulkDataManager databaseManager = FactoriesAndHelpers.GetBulkDataManager(configuration, _trace, null, false))
            {
                FactoriesAndHelpers.DeleteSession(databaseManager, sessionDateTime, configuration);
            }

            // Subscribers get a fresh random identifier, not one stored with the session.
            DatabaseSessionDeleted?.Invoke(this, new DatabaseSessionEventArgs(configuration.Id, new StateInTimeSessionInfo { Identificator = Guid.NewGuid(), SessionDateTime = sessionDateTime }));

            WriteInformation(string.Format(Resources.StateInTimeSessionHasBeenDeleted, configuration.Id, sessionDateTime));
        }

        private void UploadContainerDatabaseSessionCore(DateTime sessionDateTime, IContainerConfiguration configuration, IBulkInitiator bulkInitiator, ICancellationToken cancellationToken)
        {
            RefreshConfiguration();
            EnsureDatabaseAvailable(configuration);
            // Throws the exception from the last remote provider refresh when remote storage was
            // unavailable.
            EnsureRemoteStorageAvailable();

            var sitSessionProvider = GetRemoteSession(configuration.Id.ToString(), sessionDateTime);
            // Only a remote session in the Ready state may be imported; any other state, including
            // one being removed, is reported as a removed session.
            if (sitSessionProvider.State != StateInTimeSessionState.Ready)
            {
                throw new InvalidOperationException(string.Format(Resources.StateInTimeSessionHasBeenRemovedMessage, sessionDateTime.ToLocalTime()));
            }
            WriteInformation(string.Format(Resources.NotifyAboutBulkMoveSitFilesStart, sitSessionProvider));

            // Records are read from every server session file of the remote session and imported
            // into the container's audit database with the caller's bulk initiator and
            // cancellation token.
            var recordsProvider = FactoriesAndHelpers.GetProvider(false, false, sessionDateTime, configuration.Id, sitSessionProvider.GetServerSessionProviders(), null);
            using (IConfRepObjectValueImporter importer = FactoriesAndHelpers.GetImporter(false, sessionDateTime, configuration, _trace, cancellationToken, bulkInitiator))
            {
                FactoriesAndHelpers.ImportSession(importer, recordsProvider, configuration);
            }

            DatabaseSessionUploaded?.Invoke(this, new DatabaseSessionEventArgs(configuration.Id, new StateInTimeSessionInfo { Identificator = Guid.NewGuid(), SessionDateTime = sessionDateTime }));

            WriteInformation(string.Format(Resources.NotifyAboutBulkMoveSitFilesFinish, sitSessionProvider));
        }
        #endregion

        #region Implementation of IServerSessionConsumer

        public event EventHandler ZeroSessionUpdatedOnDatabase;
        public event EventHandler SessionUploadedToRemoteStorage;
        public event EventHandler SessionRemovedFromRemoteStorage;

        #endregion

        /// <summary>
        /// Each pass runs ProcessConfiguration. A cancelled operation is only traced and the loop
        /// goes back to waiting, while any other exception that escapes ends the loop.
        /// </summary>
        protected override void ThreadImpl()
        {
            try
            {
                WriteInformation(Resources.StateInTimeAuditStartMessage);

                SubscribeToConfigurationChanges();

                while (true)
                {
                    // Returns on WakeUp, on cancellation or after the one-minute interval,
                    // whichever comes first; which handle fired is not needed because the stop
                    // checks follow.
                    WaitHandle.WaitAny(new WaitHandle[] { _wakeUpEvent, _cancellationToken.WaitHandle }, _wakeUpInterval);

                    if (_cancellationToken.IsCancellationRequested || IsStopRequested)
                    {
                        break;
                    }

                    // OperationCanceledException passes through every ExecuteWithStatus wrapper
                    // and ends only the current pass; after Stop, the next check breaks out of the
                    // loop.
                    try
                    {
                        ProcessConfiguration();
                    }
                    catch (OperationCanceledException)
                    {
                        _trace.TraceInformation(Resources.CancellationExceptionMessage);
                    }
                }
                WriteInformation(Resources.StateInTimeAuditFinishMessage);
            }
            catch (Exception ex)
            {
                // The whole exception goes to the trace and its message to the global health log;
                // the worker thread then ends.
                _trace.TraceError(string.Format(Resources.StateInTimeExceptionMessage, ex));
                _globalLogger.LogCommonError(ex.Message);
            }
        }

        /// <summary>
        /// Subscribed once when the thread starts and removed in Stop.
        /// </summary>
        private void SubscribeToConfigurationChanges()
        {
            _configurationProvider.ConfigurationHasBeenChanged += OnConfigurationChanged;
        }

        /// <summary>
        /// Refreshes the configuration, then synchronizes the active containers and deletes data of
        /// containers that are no longer configured, each under its own status component.
        /// </summary>
        private void ProcessConfiguration()
        {
            IEnumerable<IContainerConfiguration> configuration = null;
            ExecuteWithStatus(
                () => { configuration = RefreshConfiguration(); }, StatusComponent.SitManagerRefreshConfiguration);

            // The configuration stays null when RefreshConfiguration threw; that error is already
            // reported, so the rest of the pass is skipped.
            if (configuration == null)
            {
                return;
            }

            // Deferred query, evaluated again for the container ids given to the status wrapper;
            // both use the same filter, so the ids match the synchronized containers.
            var activeConfiguration = configuration.Where(FactoriesAndHelpers.IsStateInTimeShouldBeProcessed);

            ExecuteWithStatus(
                () => SynchronizeActiveContainers(activeConfiguration),
                StatusComponent.SitManagerSynchronizeActiveMps,
                activeConfiguration.Select(o => o.Id.ToString())
                );
            // Gets the full configuration, not only the active part, so containers that are
            // configured but currently not processed keep their local data.
            ExecuteWithStatus(
                () => DeleteInactiveContainers(configuration),
                StatusComponent.SitManagerDeleteInactiveContainers);
        }

        #region Configuration processing methods
        /// <summary>
        /// Order matters: the provider is refreshed before the configuration is read, session
        /// providers are rebuilt before the database checks, and checks run before optimization
        /// because OptimizeDatabases skips containers whose check did not succeed.
        /// </summary>
        private IEnumerable<IContainerConfiguration> RefreshConfiguration()
        {
            RefreshConfigurationProvider();
            IEnumerable<IContainerConfiguration> result = GetConfiguration();

            RefreshSessionProviders(result);
            CheckDatabases(result);
            OptimizeDatabases(result);

            WriteInformation(Resources.ConfigurationProcessed);

            return result;

        }

        private void RefreshConfigurationProvider()
        {
            _configurationProvider.Refresh();
        }


        /// <summary>
        /// The local provider is rebuilt before the remote one; a remote failure is recorded in
        /// _isRemoteStorageAvailable instead of being thrown.
        /// </summary>
        private void RefreshSessionProviders(IEnumerable<IContainerConfiguration> configuration)
        {
            RefreshLocalSessionProviders(configuration);
            RefreshRemoteSessionProvider(configuration);
        }


        /// <summary>
        /// Errors from building the local provider are reported for every active monitoring plan,
        /// and the previous provider stays in place because the field is assigned only after the
        /// factory returns.
        /// </summary>
        private void RefreshLocalSessionProviders(IEnumerable<IContainerConfiguration> configuration)
        {
            var activeConfiguration =
                configuration.Where(FactoriesAndHelpers.IsStateInTimeShouldBeProcessed);
            var activeMonitoringPlans = activeConfiguration.Select(o => o.Id.ToString());

            ExecuteWithStatus(
              RefreshLocalSessionProvider, StatusComponent.SitManagerRefreshLocalSessionProvider, activeMonitoringPlans);
        }

        private void RefreshRemoteSessionProvider(IEnumerable<IContainerConfiguration> configuration)
        {
            var activeConfiguration = configuration.Where(FactoriesAndHelpers.IsStateInTimeShouldBeProcessed);

            var activeMonitoringPlans = activeConfiguration.Select(o => o.Id.ToString());

            try
            {
                // Rebuilds the remote provider from the current archive settings on every refresh;
                // success clears the status for all active plans.
                _remoteSitSessionsProvider = _remoteSitSessionProviderFactory.Invoke(_configurationProvider.GetAuditArchiveSettings());
                _isRemoteStorageAvailable = true;
                ResetComponentStatus(StatusComponent.SitManagerRefreshRemoteSessionProvider, activeMonitoringPlans);
            }
            catch (Exception ex)
            {
                _isRemoteStorageAvailable = false;

                // The error is reported when it is the first one or when its message differs from
                // the last; the same message again is only traced, so a lasting outage isn't
                // reported on every pass.
                if (_remoteStorageException == null || ex.Message != _remoteStorageException.Message)
                {
                    _remoteStorageException = ex;

                    ReportError(
                        ex, StatusComponent.SitManagerRefreshRemoteSessionProvider, activeMonitoringPlans);
                }
                else
                {
                    WriteInformation(Resources.ErrorListPathArchive);
                }
            }
        }

        /// <summary>
        /// Builds a new map instead of updating the old one; CheckDatabase still reads the previous
        /// map to compare with the last result for the same container.
        /// </summary>
        private void CheckDatabases(IEnumerable<IContainerConfiguration> configuration)
        {
            Dictionary<string, CheckResult> result = new Dictionary<string, CheckResult>();
            foreach (IContainerConfiguration item in configuration.Where(FactoriesAndHelpers.IsStateInTimeShouldBeProcessed))
            {
                result.Add(item.Id.ToString(), CheckDatabase(item));
            }
            _databaseCheckResults = result;
        }

        /// <summary>
        /// Reads the database version and compares it with RequiredDatabaseVersion from the archive
        /// settings; the result holds either the exception or whether the versions matched.
        /// </summary>
        private CheckResult CheckDatabase(IContainerConfiguration container)
        {
            CheckResult result = new CheckResult();

            CheckResult oldResult = _databaseCheckResults.ContainsKey(container.Id.ToString()) ? _databaseCheckResults[container.Id.ToString()] : null;

            int databaseVersion = 0;
            try
            {
                using (IBulkDataManager bulkDataManager = FactoriesAndHelpers.GetBulkDataManager(container, _trace, null, false))
                {
                    databaseVersion = bulkDataManager.GetDbVersion();
                }
                // A readable database with a different version gives IsSucceeded false with no
                // exception.
                result.IsSucceeded = databaseVersion == _configurationProvider.GetAuditArchiveSettings().RequiredDatabaseVersion;
                result.OccuredException = null;
            }
            catch (Exception ex)
            {
                result.IsSucceeded = false;
                result.OccuredException = ex;
            }

            if (result.OccuredException != null)
            {
                // The exception is reported when there was no earlier result, the earlier check
                // had no exception, or the message changed; otherwise it is only traced.
                if (oldResult == null || oldResult.OccuredException == null || oldResult.OccuredException.Message != result.OccuredException.Message)
                {
                    ReportError(result.OccuredException, StatusComponent.SitManagerAccessAuditDb, container.Id.ToString());
                }
                else
                {
                    WriteInformation($"Error defining the version of the database '{container.Reporting.Database}' on the instance of SQL Server '{container.Reporting.SqlServerInstance}'.");
                }
            }
            else if (!result.IsSucceeded)
            {
                // A version mismatch is reported as a warning only on the change from no result or
                // a success; a mismatch after a failed check or after another mismatch is only
                // traced.
                if (oldResult == null || oldResult.IsSucceeded)
                {
                    string message = string.Format(StateInTimeResources.DatabaseVersionMismatchMessage, container.Reporting.Database, container.Reporting.SqlServerInstance);
                    ReportWarning(message, StatusComponent.SitManagerAccessAuditDb, container.Id.ToString());
                }
                else
                {
                    WriteInformation($"The version of the database '{container.Reporting.Database}' on the instance of SQL Server '{container.Reporting.SqlServerInstance}' does not match the required version.");
                }
            }
            else
            {
                // A successful check clears the database-access status for this container.
                ResetComponentStatus(StatusComponent.SitManagerAccessAuditDb, container.Id.ToString());

            }

            return result;
        }

        /// <summary>
        /// Only active containers with an available database get an entry, so a container whose
        /// check fails loses its timestamp and is optimized again as soon as a check succeeds.
        /// </summary>
        private void OptimizeDatabases(IEnumerable<IContainerConfiguration> configuration)
        {
            Dictionary<string, DateTime> result = new Dictionary<string, DateTime>();
            foreach (IContainerConfiguration item in configuration.Where(FactoriesAndHelpers.IsStateInTimeShouldBeProcessed).Where(IsDatabaseAvailable))
            {
                result.Add(item.Id.ToString(), GetLastOptimizationTime(item));
            }
            _lastOptimizationTimes = result;
        }

        private DateTime GetLastOptimizationTime(IContainerConfiguration container)
        {
            var currentTime = DateTime.Now;
            var value = _lastOptimizationTimes.ContainsKey(container.Id.ToString())
                ? _lastOptimizationTimes[container.Id.ToString()]
                : default(DateTime);
            // A container without a timestamp is optimized right away. Example: with
            // OptimizationPeriodSeconds 3600 and the last run scheduled 3600 seconds ago, the
            // check passes, a new optimization is scheduled and the current time is stored.
            if (value == default(DateTime) ||
                IsOptimizationRequired(container, value, currentTime))
            {
                ScheduleDatabaseOptimization(container);
                value = currentTime;
            }
            return value;
        }

        /// <summary>
        /// True once at least OptimizationPeriodSeconds have passed since the stored time; both
        /// times come from DateTime.Now.
        /// </summary>
        private static bool IsOptimizationRequired(IContainerConfiguration container, DateTime optimization,
            DateTime now)
        {
            return (now - optimization).TotalSeconds >=
                   container.StateInTime.DatabaseLimits.OptimizationPeriodSeconds;
        }

        private IEnumerable<IContainerConfiguration> GetConfiguration()
        {
            return this._configurationProvider.GetConfiguration();
        }

        #region Configuration operations handling

        private void OnConfigurationChanged(object sender, EventArgs e)
        {
        }
        #endregion

        #endregion
    }
}

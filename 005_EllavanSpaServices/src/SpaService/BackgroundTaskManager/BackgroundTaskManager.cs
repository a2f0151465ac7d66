/*
 * Schedules, runs and stops the recurring background work of an audit service: a first
 * configuration-and-event synchronization pass, periodic configuration and event synchronization,
 * on-demand default data collection with a health report, and a pending verification run. Each
 * kind of work has its own timer scheduler and its own reference-counted collection of scheduled
 * tasks. Start queues the first pass. When that pass succeeds, it schedules the periodic tasks;
 * when it fails, it queues itself again. Integer flags, switched from 0 to 1 by compare-exchange,
 * keep two runs of the same kind from overlapping, and Stop waits for the queued work of four
 * timers. The shared parameters are created lazily on first use, so a failure to create them shows
 * up inside the task that first needs them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;

using Common.Logging;
using Ellavan.SharePoint.Audit.Services.Interfaces;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Collections;
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Common.Core.Health;
using Ellavan.Spa.Common.Core.Logging;
using Ellavan.Spa.Common.Core.Reports;
using Ellavan.Spa.Common.Core.Tasks;
using Ellavan.Spa.Common.Data;
using Ellavan.Spa.Common.Wrappers;
using Ellavan.Spa.Core;
using Ellavan.Spa.Core.Audit;
using Ellavan.Spa.Core.Configurations;
using Ellavan.Spa.Core.Services;
using Ellavan.Spa.Services.Interfaces;
using Ellavan.Spa.Services.SpaService.Tasks.BackgroundTaskManager;

using TaskStatus = Ellavan.Spa.Common.Core.Tasks.TaskStatus;
using LogEventLevel = Ellavan.Spa.Common.Core.Logging.LogEventLevel;
using ProductConfigurationHelper = Ellavan.Spa.Core.ProductConfigurationHelper;

namespace Ellavan.Spa.Services.SpaService.BackgroundTaskManager
{
    using ConfigurationProxy = Ellavan.Spa.Services.SpaService.Tasks.BackgroundTaskManager.ConfigurationProxy;
    internal sealed partial class BackgroundTaskManager : Tasks.BackgroundTaskManager.IBackgroundTaskManager, Ellavan.Spa.Common.Core.Tasks.IBackgroundTaskManager, IDisposable
    {
        #region Public with interface implementation

        /// <summary>
        /// Queues the first synchronization pass after initialStartInterval, which is one second. A
        /// second call without a Stop in between throws, because started is still true.
        /// </summary>
        public void Start()
        {
            if (started)
                throw new InvalidOperationException("Already started");

            // The private overload schedules the base pass, not the public default data collection
            // overload, even though the two share a name.
            ScheduleDefaultDataCollectionTask(initialStartInterval);

            started = true;
        }

        /// <summary>
        /// Waits for queued and running work of four timers in a fixed order: base pass,
        /// configuration, event synchronization, then default collection. Each wait gets the full
        /// stopPretending timeout, so the total time can reach four times stopWaitTimeout. Clears
        /// started at the end, so Start may be called again.
        /// </summary>
        public void Stop(TimeSpan stopWaitTimeout)
        {
            Log.DebugFormat(CultureInfo.InvariantCulture,
                "BackgroundTaskManager.Stop(stopWaitTimeout:{0}). {{ Starting...", stopWaitTimeout.TotalMilliseconds);

            // ExtractScheduledTasks takes the pending tasks out of each timer. The using blocks
            // dispose the wrapped sets once all four waits are done, including when a wait throws.
            using (var baseDefaultDataCollectionTaskCollection = WrappersHelper.Create(scheduledBaseDefaultDataCollectionTaskTimer.ExtractScheduledTasks()))
            using (var defaultDataCollectionTaskCollection = WrappersHelper.Create(scheduledDefaultDataCollectionTaskTimer.ExtractScheduledTasks()))
            using (var synchronizeEventsTaskCollection = WrappersHelper.Create(scheduledSynchronizeEventsTaskTimer.ExtractScheduledTasks()))
            using (var configurationSynchronizationTaskCollection = WrappersHelper.Create(scheduledConfigurationSynchronizationTaskTimer.ExtractScheduledTasks()))
            {
                Log.Debug("BackgroundTaskManager.Stop(). Waiting for finished tasks started");
                // The base pass goes first because its success is what schedules the periodic
                // configuration and synchronization tasks.
                BackgroundTaskManagerHelper.WaitForFinishedTasks(scheduledBaseDefaultDataCollectionTaskHolders, baseDefaultDataCollectionTaskCollection.Get(), stopWaitTimeout);
                Log.Debug("BackgroundTaskManager.Stop(). Configuration task waiting started");
                BackgroundTaskManagerHelper.WaitForFinishedTasks(scheduledConfigurationSynchronizationTaskHolders, configurationSynchronizationTaskCollection.Get(), stopWaitTimeout);
                Log.Debug("BackgroundTaskManager.Stop(). Synchronization task waiting started");
                BackgroundTaskManagerHelper.WaitForFinishedTasks(scheduledSynchronizeEventsTaskHolders, synchronizeEventsTaskCollection.Get(), stopWaitTimeout);
                Log.Debug("BackgroundTaskManager.Stop(). Default data collection task waiting started");
                BackgroundTaskManagerHelper.WaitForFinishedTasks(scheduledDefaultDataCollectionTaskHolders, defaultDataCollectionTaskCollection.Get(), stopWaitTimeout);
            }

            Log.Debug("BackgroundTaskManager.Stop(). } Completed");

            started = false;
        }

        /// <summary>
        /// Builds the report parameters before queuing the task, so the caller receives the report
        /// and health paths straight away and the task later writes to the same ones. The pending
        /// verification task is then queued with the same delay. generatePdfReport also forces a
        /// policy update inside the run.
        /// </summary>
        public ChangeSummaryReportParameters ScheduleDefaultDataCollectionTask(TimeSpan initialInterval, bool generatePdfReport)
        {
            Log.InfoFormat(CultureInfo.InvariantCulture,
                "Default data collection task is scheduled: StartTime = {0}", initialInterval);

            // The report date is taken in UTC at scheduling time, not when the task starts.
            var report = CreateReportParameters(DateTime.UtcNow);
            scheduledDefaultDataCollectionTaskTimer.StartTime = initialInterval;
            // Passing stopping lets cancellation reach the task, and storing the task in the
            // holders lets Stop and the waiting helpers find it.
            BackgroundTaskManagerHelper.ScheduleTaskCore(
                new Task(delegate { DoDefaultDataCollection(generatePdfReport, report); }, stopping),
                scheduledDefaultDataCollectionTaskHolders,
                scheduledDefaultDataCollectionTaskTimer);

            SchedulePendingVerificationTask(initialInterval, generatePdfReport);
            return report;
        }

        /// <summary>
        /// Returns Running while the default collection flag is set. Otherwise it returns Completed
        /// if the health provider reports the daily task done, and null if not. Reading the health
        /// provider creates the shared parameters if they do not exist yet.
        /// </summary>
        public TaskStatus? GetDefaultDataCollectionTaskStatus()
        {
            Log.Trace("GetDefaultDataCollectionTaskStatus(). {");
            // VolatileRead makes sure a flag set by another thread's compare-exchange is seen
            // here. Convert.ToInt32(true) is 1.
            var result = Thread.VolatileRead(ref defaultDataCollectionTaskStarted) == Convert.ToInt32(true) ? (TaskStatus?)TaskStatus.Running :
                parametersValue.Get().HealthProvider.IsDailyTaskHasBeenCompleted() ? TaskStatus.Completed : (TaskStatus?)null;
            if (Log.IsTraceEnabled)
                Log.TraceFormat(CultureInfo.InvariantCulture, "GetDefaultDataCollectionTaskStatus(). result = {0} }}",
                    result.HasValue ? result.Value.ToString() : "null");
            return result;
        }

        /// <summary>
        /// Reports only Completed or null: no Running state is tracked here for synchronization.
        /// </summary>
        public TaskStatus? GetSynchronizationDataCollectionTaskStatus()
        {
            if (parametersValue.Get().HealthProvider.IsSynchronizationTaskHasBeenCompleted())
                return TaskStatus.Completed;
            return null;
        }

        /// <summary>
        /// Builds a new AgentManager from the current configuration, wrapped with the health
        /// provider, and asks it about deployment. It passes the service's stopping token, so a
        /// shutdown can end the check.
        /// </summary>
        public bool IsAgentDeploying()
        {
            Log.Trace("IsAgentDeploying(){");
            var productInstallationPath = ProductConfigurationHelper.GetProductInstallationPath();
            var sharePointServiceHolder = BackgroundTaskManagerHelper.GetSharePointServiceProvider(parametersValue.Get().ManagedObjectConfiguration);
            bool result = new AgentManager(new ConfigurationProxy(parametersValue.Get().ManagedObjectConfiguration, parametersValue.Get().HealthProvider),
                parametersValue.Get().ConsoleConfiguration, ProductInfo.Get().Version,
                productInstallationPath, sharePointServiceHolder, changingManagedObjectConfigurationLockPolicy, parametersValue.Get().HealthProvider).IsAgentDeploying(stopping);
            if (Log.IsTraceEnabled)
                Log.Trace(result ? "IsAgentDeploying() } returns true" : "IsAgentDeploying() } returns false");
            return result;
        }

        /// <summary>
        /// Same AgentManager setup as IsAgentDeploying, but the caller supplies the cancellation
        /// token instead of the service's stopping token.
        /// </summary>
        public void DeployAgentIfNeeded(Ellavan.Spa.Common.CancellationToken cancellationToken)
        {
            var healthProviderHolder = parametersValue.Get().HealthProvider;
            var productInstallationPath = ProductConfigurationHelper.GetProductInstallationPath();
            var sharePointServiceHolder = BackgroundTaskManagerHelper.GetSharePointServiceProvider(parametersValue.Get().ManagedObjectConfiguration);
            new AgentManager(new ConfigurationProxy(parametersValue.Get().ManagedObjectConfiguration, healthProviderHolder),
                parametersValue.Get().ConsoleConfiguration, ProductInfo.Get().Version,
                productInstallationPath, sharePointServiceHolder, changingManagedObjectConfigurationLockPolicy, healthProviderHolder).DeployAgentIfNeeded(cancellationToken);
        }

        /// <summary>
        /// Returns true when the default collection timer still holds a scheduled task, that is,
        /// one queued through the public ScheduleDefaultDataCollectionTask and not yet started.
        /// </summary>
        public bool IsCustomDefaultDataCollectionTaskExists()
        {
            Log.Trace("IsCustomDefaultDataCollectionTaskExists(){");

            var result = !scheduledDefaultDataCollectionTaskTimer.IsEmpty;

            if (Log.IsTraceEnabled)
                Log.Trace(result ? "IsCustomDefaultDataCollectionTaskExists() } returns true" : "IsCustomDefaultDataCollectionTaskExists() } returns false");
            return result;
        }

        public bool WaitForInitializationTaskExecution()
        {
            // TimeSpan.MaxValue can never be exceeded by elapsed time, so this returns only when
            // the first pass sets initializationCompleted (true) or stopping is cancelled (false).
            bool result = WaitForBoolValue(ref initializationCompleted, TimeSpan.MaxValue, stopping);
            if (!result)
            {
                Log.Info("InitializationTask is not started yet.");
            }
            return result;
        }

        #endregion

        #region Private
        /// <summary>
        /// Reads TempDataPath under the console configuration's own lock. It creates the report
        /// entry for the date through AuditDataManager and places the default health data file name
        /// in that report's folder.
        /// </summary>
        private ChangeSummaryReportParameters CreateReportParameters(DateTime reportDate)
        {
            var consoleConfiguration = parametersValue.Get().ConsoleConfiguration;
            // The configuration object doubles as its ILockPolicy; the cast depends on the
            // concrete type implementing that interface.
            string tempDataPath = Utils.ExecuteWithLock((ILockPolicy)consoleConfiguration, () => consoleConfiguration.TempDataPath);
            string reportFolderPath = new AuditDataManager(tempDataPath).CreateReport(reportDate).GetFolder();
            var report = new ChangeSummaryReportParameters(tempDataPath, HealthDataProviderFactory.GetDefaultFileName(reportFolderPath), reportDate);
            return report;
        }

        /// <summary>
        /// Until the parameters exist, errors go to the writer given to the constructor. This way,
        /// logging a failure does not trigger parameter creation, which may be the very step that
        /// failed.
        /// </summary>
        private IDataSetWriter<LogEventInfo> GetLogEventWriter()
        {
            if (!parametersValue.IsValueCreated)
                return defaultLogEventWriter;
            IDataSetWriter<LogEventInfo> healthDataProviderHolder = parametersValue.Get().HealthProvider;
            return healthDataProviderHolder;
        }

        /// <summary>
        /// Forces lazy creation of the parameters. Any exception is logged and turned into false
        /// instead of being thrown.
        /// </summary>
        private bool TryCreateParameters()
        {
            try
            {
                parametersValue.Get();
                return true;
            }
            catch (Exception exception)
            {
                Ellavan.Spa.Core.Logging.HostLogUtils.LogUnexpectedError(GetLogEventWriter(), exception);
                return false;
            }
        }

        #region DoDefaultDataCollection
        /// <summary>
        /// Runs one full default data collection. It calls the callback, checks the overlap flag,
        /// marks the health provider Running and resets it, waits for the first pass, runs
        /// configuration and event synchronization, then executes the collection task. Finally it
        /// records Completed with the report levels and saves health data into the report folder. A
        /// cancellation is swallowed here; other exceptions are logged, if they happen before the
        /// task executes, and rethrown.
        /// </summary>
        private void DoDefaultDataCollection(bool generatePdfReport, ChangeSummaryReportParameters report)
        {
            // The callback runs before the overlap check, so it fires even when this run then
            // returns because another run is active.
            onDefaultDataCollection();

            Log.Info("Default data collection task has started");

            // Stays true only until the collection task starts executing. Exceptions after that
            // point are still rethrown but are not logged by this method.
            var needLogUnexpectedError = true;

            try
            {
                // Drops finished default collection tasks from the holders, so waits on them do
                // not count tasks that are already done.
                scheduledDefaultDataCollectionTaskHolders.RemoveWhere(t => t.IsCompleted);

                // Atomically switches the flag from 0 to 1. If the previous value was already 1,
                // another run owns it, and this one leaves before touching health state. The inner
                // finally that clears the flag is only reached after a successful switch.
                if (sharedHandlersAccessPolicy.CompareExchange(ref defaultDataCollectionTaskStarted, Convert.ToInt32(true), Convert.ToInt32(false)) == Convert.ToInt32(true))
                {
                    Log.Info("Default data collection task is already running");
                    return;
                }

                DefaultDataCollectionTaskResult taskResult = null;
                var healthProvider = parametersValue.Get().HealthProvider;
                try
                {
                    healthProvider.SetDefaultDataCollectionTaskStatus(TaskStatus.Running, new HashSet<LogEventLevel>());
                    // Resets the health provider before the run. GetReportLevels later judges
                    // errors and warnings from this run only.
                    healthProvider.Reset();

                    // Blocks until the first base pass has finished, successfully or not. The
                    // returned value is not used here.
                    WaitForInitializationTaskExecution();

                    // For example, DailyForceUpdate false with generatePdfReport true gives
                    // forceUpdatePolicies true and synchronizeOnlyWhenChanged false. When both
                    // inputs are false, synchronization runs only on change.
                    var forceUpdatePolicies = parametersValue.Get().ManagedObjectConfiguration.CommonConfiguration.DailyForceUpdate | generatePdfReport;
                    // The last argument is false, so the event synchronization started from here
                    // does not register as an unhandled error holder, unlike the call from the
                    // base pass.
                    ExecuteScheduledConfigurationTask(!forceUpdatePolicies, forceUpdatePolicies, healthProvider, false);

                    var writers = parametersValue.Get().EventWriters;
                    // Wraps the content, security and view writers from the shared parameters, so
                    // that the collection task writes events to the same files as the
                    // synchronization task.
                    var writer = new List<IFileEventWriter>
                    {
                        new FileEventWriter<Event>(writers.ContentWriter),
                        new FileEventWriter<SecurityEvent>(writers.SecurityWriter),
                        new FileEventWriter<ViewEvent>(writers.ViewWriter.EventFileWriter)
                    };

                    var defaultDataCollectionTask = new DefaultDataCollectionTask(
                        parametersValue.Get().ManagedObjectConfiguration,
                        parametersValue.Get().ConsoleConfiguration,
                        writer,
                        report,
                        parametersValue.Get().AuditArchiveManager,
                        healthProvider,
                        parametersValue.Get().ItemKey,
                        parametersValue.Get().HostConfigurationManager,
                        parametersValue.Get().LicenseManager,
                        this.defaultLockPolicy,
                        stopping);

                    needLogUnexpectedError = false;
                    // taskResult stays null if Execute throws. The finally block below then passes
                    // null on to UpdateHealthResult.
                    taskResult = defaultDataCollectionTask.Execute();

                    Log.Debug("Default data collection task completed");
                }
                finally
                {
                    // Sets the status to Completed with the levels computed from the provider's
                    // error and warning state. Each finally step is wrapped separately, each with
                    // its own message.
                    ActionHelper.ExecuteNoThrowAction(() =>
                        healthProvider.SetDefaultDataCollectionTaskStatus(TaskStatus.Completed, GetReportLevels(healthProvider)), "Failed to reset health result",
                        Log);

                    ActionHelper.ExecuteNoThrowAction(() =>
                        UpdateHealthResult(healthProvider, report.HealthDataPath,
                            GetReportLevels(healthProvider), taskResult), "Failed to update default data collection task health result",
                        Log);
                    // Clears the flag last, so GetDefaultDataCollectionTaskStatus keeps reporting
                    // Running until the health data has been written.
                    Thread.VolatileWrite(ref defaultDataCollectionTaskStarted, Convert.ToInt32(false));
                }
            }
            catch (OperationCanceledException)
            {
                // Cancellation is not rethrown: the task ends quietly during shutdown, and it is
                // logged only if it happened before the collection started.
                if (needLogUnexpectedError)
                    LogUtils.LogOperationCanceled(Log);
            }
            catch (Exception exception)
            {
                if (needLogUnexpectedError)
                    Ellavan.Spa.Core.Logging.HostLogUtils.LogUnexpectedError(GetLogEventWriter(), exception);
                // Every other exception is rethrown to the task infrastructure after the optional
                // logging.
                throw;
            }
        }
        #endregion //DoDefaultDataCollection

        #region UpdateAndResetHealthData
        /// <summary>
        /// Saves the health data into the report folder first, then sets Completed on the live
        /// provider with the given levels.
        /// </summary>
        private static void UpdateHealthResult(IHealthDataProvider healthProvider, string reportFolder, HashSet<LogEventLevel> reportItemLevel, DefaultDataCollectionTaskResult taskResult)
        {
            TransferHealthData(reportFolder, taskResult, healthProvider);
            healthProvider.SetDefaultDataCollectionTaskStatus(TaskStatus.Completed, reportItemLevel);
        }

        private static void TransferHealthData(string reportFolder, DefaultDataCollectionTaskResult taskResult, IHealthDataProvider defaultHealthDataProvider)
        {
            // Merges the set returned by SetReportedLogLevels, called with all levels, with the
            // levels reported by the task result. That union is what gets stored in the report's
            // health data.
            HashSet<LogEventLevel> reportedEventLevels = new HashSet<LogEventLevel>(defaultHealthDataProvider
                .SetReportedLogLevels(ReportedLevels)
                .Union(taskResult.ReportedLogLevels)
                );
            // Starts the report from an empty HealthData of the current version, so nothing from
            // an earlier file in that folder carries over.
            HealthData emptyReport = new HealthData(HealthData.GetCurrentVersion());

            IStorageAccessor<HealthData> healthDataStorage = HealthDataProviderFactory.GetDefaultStorageAccessor(reportFolder);
            healthDataStorage.Set(emptyReport);

            // A single-threaded model and a null log writer are used because this provider is
            // local to the call and disposed right away.
            using (IHealthDataProvider reportProvider = HealthDataProviderFactory.GetDefault(healthDataStorage, new SingleThreadedModel(), new NullDataSetWriter<LogEventInfo>()))
            {
                // Logs the highest merged level, or Info when the set is empty. For example,
                // {Info, Warning} logs Warning.
                Log.InfoFormat("Saving daily health data with status={0}.",
                    reportedEventLevels.Any() ? reportedEventLevels.Max() : LogEventLevel.Info);
                reportProvider.SetDefaultDataCollectionTaskStatus(TaskStatus.Completed, new HashSet<LogEventLevel>());
                reportProvider.SetNotReportedLogLevels(reportedEventLevels);
            }
        }

        /// <summary>
        /// Builds the set of levels to pass to SetDefaultDataCollectionTaskStatus from the
        /// provider's error and warning flags. With no errors and no warnings, it returns every
        /// LogEventLevel. With warnings but no errors, it returns {Error, Fatal}. With errors but
        /// no warnings, it returns {Warning}. With both, it returns an empty set.
        /// </summary>
        private static HashSet<LogEventLevel> GetReportLevels(HealthProviderProxy healthProvider)
        {
            HashSet<LogEventLevel> result = new HashSet<LogEventLevel>();

            if (!healthProvider.HasErrors && !healthProvider.HasWarnings)
            {
                result.Assign(EnumExtensions.GetValues<LogEventLevel>());
                return result;
            }

            if (!healthProvider.HasErrors)
            {
                result.Add(LogEventLevel.Error);
                result.Add(LogEventLevel.Fatal);
            }

            if (!healthProvider.HasWarnings)
                result.Add(LogEventLevel.Warning);

            return result;
        }
        #endregion //UpdateAndResetHealthData

        #region ExecuteConfigurationSynchronizationTask
        /// <summary>
        /// Runs configuration synchronization and then event synchronization, each through
        /// ExecuteNoThrowFunction with false as its fallback value and OperationCanceledException
        /// in its exception-type list. Returns true only when both steps return true. Event
        /// synchronization is skipped once configuration fails.
        /// </summary>
        private bool ExecuteScheduledConfigurationTask(bool synchronizeOnlyWhenChanged, bool forceUpdatePolicies, HealthProviderProxy healthProvider, bool registerAsUnhandledErrorHolder)
        {
            Log.Info("ExecuteScheduledConfigurationTask(){");

            bool result = false;
            result = ActionHelper.ExecuteNoThrowFunction<bool>(
                () => TryWaitAndRunConfigurationTask(synchronizeOnlyWhenChanged, forceUpdatePolicies, healthProvider),
                BackgroundTaskManagerHelper.WaitAndRunConfigurationTaskHandlerError,
                false,
                new[] { ExceptionHelper.OperationCanceledExceptionType });
            if (!result)
            {
                Log.Error("ExecuteScheduledConfigurationTask() failed");
                return false;
            }

            result = ActionHelper.ExecuteNoThrowFunction<bool>(
                () => TryWaitAndRunSynchronizedTask(healthProvider, registerAsUnhandledErrorHolder),
                BackgroundTaskManagerHelper.WaitAndRunSynchronizedTaskHandlerError,
                false,
                new[] { ExceptionHelper.OperationCanceledExceptionType });
            if (!result)
            {
                Log.Error("ExecuteScheduledConfigurationTask() failed");
                return false;
            }

            Log.Info("ExecuteScheduledConfigurationTask() }");
            return result;
        }

        /// <summary>
        /// Waits for the scheduled configuration tasks to stop, with the configured timeout, before
        /// running one itself. If RunConfigurationTask returns false because another run holds the
        /// flag, it waits again for scheduled runs so that the caller sees finished configuration.
        /// A timed-out wait records an incomplete-sync event in health and returns false.
        /// </summary>
        private bool TryWaitAndRunConfigurationTask(bool synchronizeOnlyWhenChanged, bool forceUpdatePolicies, HealthProviderProxy healthProvider)
        {
            Log.Info("TryWaitAndRunConfigurationTask() {");

            var configuration = parametersValue.Get().ManagedObjectConfiguration;
            // The timeout is read under the configuration's lock, because another thread may
            // change the configuration.
            TimeSpan timeoutValue = Utils.ExecuteWithLock((ILockPolicy)configuration, () => configuration.CommonConfiguration.SynchronizationTaskWaitTimeout);
            if (!WaitForConfigurationTaskToStop(timeoutValue, stopping))
            {
                LogUtils.LogEvent(healthProvider, Ellavan.Spa.Core.Logging.EventsHelper.GetIncompleteSyncTaskEvent());
                return false;
            }

            if (this.RunConfigurationTask(synchronizeOnlyWhenChanged, forceUpdatePolicies, healthProvider, false) == false)
            {
                Log.Info("Configuration task has been performed already this day");
                if (!WaitForConfigurationTaskToStop(timeoutValue, stopping))
                {
                    LogUtils.LogEvent(healthProvider, Ellavan.Spa.Core.Logging.EventsHelper.GetIncompleteSyncTaskEvent());
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Runs one configuration task under the configuration overlap flag. Returns false without
        /// running when the flag is already set, and true once Execute completes. Callers here pass
        /// false for needLogUnexpectedError, so in that case both catch blocks only rethrow.
        /// </summary>
        private bool RunConfigurationTask(bool synchronizeOnlyWhenChanged, bool forceUpdatePolicies, HealthProviderProxy healthProvider, bool needLogUnexpectedError)
        {
            bool configurationTaskCompleted = false;
            try
            {
                // Prunes finished configuration tasks before the overlap check, as the other run
                // methods do for their own holders.
                scheduledConfigurationSynchronizationTaskHolders.RemoveWhere(t => t.IsCompleted);
                if (sharedHandlersAccessPolicy.CompareExchange(ref configurationTaskStarted, Convert.ToInt32(true), Convert.ToInt32(false)) == Convert.ToInt32(true))
                {
                    return false;
                }

                try
                {
                    string productInstallationPath = ProductConfigurationHelper.GetProductInstallationPath();
                    var sharePointServiceHolder = BackgroundTaskManagerHelper.GetSharePointServiceProvider(parametersValue.Get().ManagedObjectConfiguration);
                    // The synchronizer carries the two flags chosen by the caller. For example,
                    // the first pass sets only-when-changed true and force false.
                    ConfigurationSynchronizer configurationDataSynchronizer = new ConfigurationSynchronizer(parametersValue.Get().ManagedObjectConfiguration, sharePointServiceHolder, parametersValue.Get().CacheDataManager, healthProvider, stopping)
                    {
                        SynchronizeOnlyWhenChanged = synchronizeOnlyWhenChanged,
                        ForceUpdateConfiguration = forceUpdatePolicies
                    };

                    var agent = new AgentManager(new ConfigurationProxy(parametersValue.Get().ManagedObjectConfiguration, healthProvider),
                        parametersValue.Get().ConsoleConfiguration, ProductInfo.Get().Version,
                        productInstallationPath, sharePointServiceHolder, changingManagedObjectConfigurationLockPolicy, healthProvider);

                    var task = new Tasks.SynchronizationTask.ConfigurationTask(
                        parametersValue.Get().ManagedObject,
                        parametersValue.Get().ManagedObjectConfiguration,
                        sharePointServiceHolder,
                        agent,
                        parametersValue.Get().LicenseManager,
                        configurationDataSynchronizer,
                        healthProvider, parametersValue.Get().ItemKey,
                        parametersValue.Get().HostConfigurationManager,
                         stopping);
                    needLogUnexpectedError = false;
                    task.Execute();
                    configurationTaskCompleted = true;
                }
                finally
                {
                    // The flag is cleared and the synchronization status set to Completed whether
                    // Execute succeeds or throws.
                    Thread.VolatileWrite(ref configurationTaskStarted, Convert.ToInt32(false));
                    healthProvider.SetSynchronizationTaskStatus(TaskStatus.Completed, new HashSet<LogEventLevel>());
                }
            }
            catch (OperationCanceledException)
            {
                if (needLogUnexpectedError)
                {
                    LogUtils.LogOperationCanceled(Log);
                }

                throw;
            }
            catch (Exception exception)
            {
                if (needLogUnexpectedError)
                    Ellavan.Spa.Core.Logging.HostLogUtils.LogUnexpectedError(healthProvider, exception);
                throw;
            }

            return configurationTaskCompleted;
        }

        /// <summary>
        /// Returns false when a running scheduled synchronization task does not finish within the
        /// timeout, or when the wait is cancelled.
        /// </summary>
        private bool WaitForSyncTaskToStop(TimeSpan timeoutValue, Ellavan.Spa.Common.CancellationToken cancellationToken)
        {
            if (WaitTimerTaskForStop(scheduledSynchronizeEventsTaskHolders, timeoutValue, cancellationToken) == false)
            {
                Log.Info("WaitForSyncTaskToStop() returns false");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Same as WaitForSyncTaskToStop, but for the configuration holders.
        /// </summary>
        private bool WaitForConfigurationTaskToStop(TimeSpan timeoutValue, Ellavan.Spa.Common.CancellationToken cancellationToken)
        {
            if (WaitTimerTaskForStop(scheduledConfigurationSynchronizationTaskHolders, timeoutValue, cancellationToken) == false)
            {
                Log.Info("WaitForConfigurationTaskToStop() returns false");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Same wait, run and wait-again sequence as TryWaitAndRunConfigurationTask, applied to the
        /// event synchronization holders and RunSynchronizedTask.
        /// </summary>
        private bool TryWaitAndRunSynchronizedTask(HealthProviderProxy healthProvider, bool registerAsUnhandledErrorHolder)
        {
            Log.Info("TryWaitAndRunSynchronizedTask() {");

            var configuration = parametersValue.Get().ManagedObjectConfiguration;
            TimeSpan timeoutValue = Utils.ExecuteWithLock((ILockPolicy)configuration, () => configuration.CommonConfiguration.SynchronizationTaskWaitTimeout);
            if (!WaitForSyncTaskToStop(timeoutValue, stopping))
            {
                LogUtils.LogEvent(healthProvider, Ellavan.Spa.Core.Logging.EventsHelper.GetIncompleteSyncTaskEvent());
                return false;
            }

            if (this.RunSynchronizedTask(healthProvider, false, registerAsUnhandledErrorHolder) == false)
            {
                Log.Info("Synchronized task has been performed already this day");
                if (!WaitForSyncTaskToStop(timeoutValue, stopping))
                {
                    LogUtils.LogEvent(healthProvider, Ellavan.Spa.Core.Logging.EventsHelper.GetIncompleteSyncTaskEvent());
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Runs one event storing task under the synchronization overlap flag. Returns false when
        /// another run holds the flag. The event writers come from the shared parameters, the same
        /// ones the default collection wraps.
        /// </summary>
        private bool RunSynchronizedTask(HealthProviderProxy healthProvider, bool needLogUnexpectedError, bool registerAsUnhandledErrorHolder)
        {
            bool synchronizationTaskCompleted = false;
            try
            {
                // Prunes finished synchronization tasks from the holders before the overlap check.
                scheduledSynchronizeEventsTaskHolders.RemoveWhere(t => t.IsCompleted);
                if (sharedHandlersAccessPolicy.CompareExchange(ref synchronizationTaskStarted, Convert.ToInt32(true), Convert.ToInt32(false)) == Convert.ToInt32(true))
                {
                    return false;
                }

                try
                {
                    string productInstallationPath = ProductConfigurationHelper.GetProductInstallationPath();
                    var sharePointServiceHolder = BackgroundTaskManagerHelper.GetSharePointServiceProvider(parametersValue.Get().ManagedObjectConfiguration);
                    var agent = new AgentManager(new ConfigurationProxy(parametersValue.Get().ManagedObjectConfiguration, healthProvider),
                        parametersValue.Get().ConsoleConfiguration, ProductInfo.Get().Version,
                        productInstallationPath, sharePointServiceHolder, changingManagedObjectConfigurationLockPolicy, healthProvider);

                    var writers = parametersValue.Get().EventWriters;
                    Tasks.SynchronizationTask.EventWriterHolder evenWriters = new Tasks.SynchronizationTask.EventWriterHolder(
                        writers.ContentWriter, writers.SecurityWriter, writers.ViewWriter);

                    var task = new Tasks.SynchronizationTask.StoreEventsTask(
                            registerAsUnhandledErrorHolder,
                            parametersValue.Get().ManagedObject,
                            parametersValue.Get().ManagedObjectConfiguration,
                            parametersValue.Get().ConsoleConfiguration,
                            parametersValue.Get().CacheDataManager,
                            sharePointServiceHolder,
                            evenWriters,
                            parametersValue.Get().AuditArchiveManager,
                            agent,
                            parametersValue.Get().LicenseManager,
                            healthProvider, parametersValue.Get().ItemKey,
                            parametersValue.Get().HostConfigurationManager,
                            this.defaultLockPolicy,
                             stopping);
                    needLogUnexpectedError = false;
                    task.Execute();
                    synchronizationTaskCompleted = true;
                }
                finally
                {
                    // Clears the flag and marks synchronization Completed even when Execute
                    // throws, so the next scheduled run is not blocked.
                    Thread.VolatileWrite(ref synchronizationTaskStarted, Convert.ToInt32(false));
                    healthProvider.SetSynchronizationTaskStatus(TaskStatus.Completed, new HashSet<LogEventLevel>());
                }
            }
            catch (OperationCanceledException)
            {
                if (needLogUnexpectedError)
                {
                    LogUtils.LogOperationCanceled(Log);
                }

                throw;
            }
            catch (Exception exception)
            {
                if (needLogUnexpectedError)
                    Ellavan.Spa.Core.Logging.HostLogUtils.LogUnexpectedError(healthProvider, exception);
                throw;
            }
            return synchronizationTaskCompleted;
        }
        #endregion //ExecuteConfigurationSynchronizationTask

        #region Scheduling
        /// <summary>
        /// Returns the time left until startTime from TimeUtils.GetRemainingTime. When that is
        /// within ten seconds, it returns a full day instead. For example, 00:00:05 gives 24:00:00,
        /// 00:00:11 is returned as it is, and 10.9 seconds counts as 10, because only whole seconds
        /// are compared.
        /// </summary>
        private static TimeSpan GetScheduleInterval(TimeSpan startTime)
        {
            TimeSpan remainingTime = TimeUtils.GetRemainingTime(startTime);
            if (remainingTime.Days == 0)
            {
                if (remainingTime.Hours == 0 && remainingTime.Minutes == 0 && remainingTime.Seconds <= 10)
                    return new TimeSpan(24, 0, 0);
            }
            return remainingTime;
        }

        /// <summary>
        /// Queues a pending verification run after initialInterval on its own timer and holders. It
        /// always returns null.
        /// </summary>
        private ChangeSummaryReportParameters SchedulePendingVerificationTask(TimeSpan initialInterval, bool generatePdfReport)
        {
            Log.InfoFormat(CultureInfo.InvariantCulture,
                "Schedule Pending Verification task: StartTime = {0}", initialInterval);
            scheduledPendingVerificationTaskTimer.StartTime = initialInterval;
            BackgroundTaskManagerHelper.ScheduleTaskCore(
                new Task(() => DoPendingVerification(), stopping), scheduledPendingVerificationTaskHolders,
                scheduledPendingVerificationTaskTimer);
            return null;
        }

        /// <summary>
        /// Queues the next event synchronization run after SynchronizeTimePeriod, read under the
        /// configuration's lock. If the parameters are not created yet, it uses rescheduleInterval,
        /// which is 30 minutes. Once stopping is cancelled, nothing is queued.
        /// </summary>
        private void ScheduleSynchronizeEventsTask()
        {
            TimeSpan newScheduleTime = this.rescheduleInterval;
            if (!stopping.IsCancellationRequested)
            {
                if (parametersValue.IsValueCreated)
                {
                    var configuration = parametersValue.Get().ManagedObjectConfiguration;
                    newScheduleTime = Utils.ExecuteWithLock((ILockPolicy)configuration,
                        () => configuration.CommonConfiguration.SynchronizeTimePeriod);
                }
                Log.Info(string.Format(CultureInfo.InvariantCulture, "Rescheduling next 'synchronize' operation for {0}", newScheduleTime));
            }
            else
            {
                Log.Info("Rescheduling next 'synchronize' operation cancelled, timeout is undefined");
                return;
            }

            scheduledSynchronizeEventsTaskTimer.StartTime = newScheduleTime;
            BackgroundTaskManagerHelper.ScheduleTaskCore(
                new Task(() => DoSynchronizeEvents(), stopping), scheduledSynchronizeEventsTaskHolders,
                scheduledSynchronizeEventsTaskTimer);
        }

        /// <summary>
        /// Queues the next configuration synchronization run after ConfigurationTimePeriod, or
        /// after 30 minutes if the parameters are not created yet. A negative period disables it;
        /// zero is still scheduled. Nothing is queued after cancellation.
        /// </summary>
        private void ScheduleConfigurationSynchronizationTask()
        {
            TimeSpan newScheduleTime = this.rescheduleInterval;
            if (!stopping.IsCancellationRequested)
            {
                if (parametersValue.IsValueCreated)
                {
                    var configuration = parametersValue.Get().ManagedObjectConfiguration;
                    newScheduleTime = Utils.ExecuteWithLock((ILockPolicy)configuration,
                        () => configuration.CommonConfiguration.ConfigurationTimePeriod);
                }
            }
            else
            {
                Log.Info("Rescheduling configuration, synchronization and verification operations re-schedule operation cancelled");
                return;
            }

            // For example, a period of -00:00:01 logs that the operation is disabled and returns
            // without scheduling.
            if (newScheduleTime < TimeSpan.Zero)
            {
                Log.Info(string.Format(CultureInfo.InvariantCulture, "Remote synchronization verification operation is disabled {0}", newScheduleTime));
                return;
            }

            scheduledConfigurationSynchronizationTaskTimer.StartTime = newScheduleTime;
            BackgroundTaskManagerHelper.ScheduleTaskCore(
                new Task(() => DoConfigurationSynchronization(), stopping),
                scheduledConfigurationSynchronizationTaskHolders,
                scheduledConfigurationSynchronizationTaskTimer);
            Log.Info(string.Format(CultureInfo.InvariantCulture, "Re-scheduling remote synchronization verification operation for {0} remote configuration", newScheduleTime));
        }

        /// <summary>
        /// Timer entry point for pending verification. It passes true, so failures before the task
        /// starts are logged to the health provider.
        /// </summary>
        private void DoPendingVerification()
        {
            RunSynchronizeStateInTimeTask(parametersValue.Get().HealthProvider, true);
        }

        /// <summary>
        /// Runs a state-in-time task under its own overlap flag. Returns false when it is already
        /// running, and true after Execute. Unlike the configuration and synchronization runs, it
        /// sets no health task status. Both kinds of exception are rethrown after the optional
        /// logging.
        /// </summary>
        private bool RunSynchronizeStateInTimeTask(HealthProviderProxy healthProvider, bool needLogUnexpectedError)
        {
            Log.Info("State in time synchronization task has started");
            try
            {
                // Prunes finished pending verification tasks before the overlap check.
                scheduledPendingVerificationTaskHolders.RemoveWhere(t => t.IsCompleted);
                if (sharedHandlersAccessPolicy.CompareExchange(ref stateInTimeTaskStarted, Convert.ToInt32(true), Convert.ToInt32(false)) == Convert.ToInt32(true))
                {
                    Log.Info("State in time synchronization task is already running");
                    return false;
                }

                try
                {
                    string productInstallationPath = ProductConfigurationHelper.GetProductInstallationPath();
                    var sharePointServiceHolder = BackgroundTaskManagerHelper.GetSharePointServiceProvider(parametersValue.Get().ManagedObjectConfiguration);
                    var agent = new AgentManager(new ConfigurationProxy(parametersValue.Get().ManagedObjectConfiguration, healthProvider),
                        parametersValue.Get().ConsoleConfiguration, ProductInfo.Get().Version,
                        productInstallationPath, sharePointServiceHolder, changingManagedObjectConfigurationLockPolicy, healthProvider);

                    var task = new Tasks.SynchronizationTask.StateInTimeTask(
                        parametersValue.Get().ManagedObject,
                        parametersValue.Get().ManagedObjectConfiguration, parametersValue.Get().ConsoleConfiguration,
                        sharePointServiceHolder,
                        agent,
                        parametersValue.Get().LicenseManager,
                        healthProvider, parametersValue.Get().ItemKey,
                        parametersValue.Get().HostConfigurationManager,
                        stopping);
                    needLogUnexpectedError = false;
                    task.Execute();
                    return true;
                }
                finally
                {
                    Thread.VolatileWrite(ref stateInTimeTaskStarted, Convert.ToInt32(false));
                }
            }
            catch (OperationCanceledException)
            {
                if (needLogUnexpectedError)
                    LogUtils.LogOperationCanceled(Log);
                throw;
            }
            catch (Exception exception)
            {
                if (needLogUnexpectedError)
                    Ellavan.Spa.Core.Logging.HostLogUtils.LogUnexpectedError(healthProvider, exception);
                throw;
            }
        }
        #endregion //Scheduling

        #region Waiting
        /// <summary>
        /// Takes the holders whose task is Running and waits for any of them, again and again,
        /// until none is left. Completed ones are removed from the collection and their references
        /// released each round. It returns true at once when nothing is running. It returns false
        /// when a single wait times out or is cancelled, and the finally block releases every
        /// reference still held.
        /// </summary>
        private static bool WaitTimerTaskForStop(ReferenceCountWrapperCollection<Task> taskHolders, TimeSpan timeoutValue, Ellavan.Spa.Common.CancellationToken cancellationToken)
        {
            HashSet<ReferenceCountWrapper<Task>> runningTasks = taskHolders.GetItems(t => t.Status == Ellavan.Spa.Common.TaskStatus.Running).ToHashSet();
            try
            {
                while (runningTasks.Any())
                {
                    // Each round gets the full timeout. For example, three tasks finishing one
                    // after another, each just under a 5-minute timeout, can keep the caller
                    // waiting about 15 minutes in total.
                    HashSet<Task> tasksToWait = runningTasks.Select(wrapper => wrapper.Get()).ToHashSet();
                    Log.TraceFormat(CultureInfo.InvariantCulture, "WaitTimerTaskForStop(). Waiting for {1} task(s), timeout = {0}", timeoutValue, tasksToWait.Count);
                    if (!Task.WaitAny(tasksToWait.ToArray(), timeoutValue, cancellationToken))
                    {
                        return false;
                    }

                    // Only tasks that were part of this wait are removed from the shared
                    // collection; tasks added by other threads in the meantime are left alone.
                    taskHolders.RemoveWhere(t => t.IsCompleted && tasksToWait.Contains(t));
                    List<ReferenceCountWrapper<Task>> completedTasks = runningTasks.Where(wrapper => wrapper.Get().IsCompleted).ToList();
                    Log.TraceFormat(CultureInfo.InvariantCulture, "WaitTimerTaskForStop(). {0} task(s) completed", completedTasks.Count);
                    runningTasks.RemoveWhere(wrapper => wrapper.Get().IsCompleted);
                    // Completed wrappers have just been taken out of runningTasks, so they are
                    // released here once and are not released again in the finally block.
                    completedTasks.ForEach(wrapper => wrapper.Release());
                }
            }
            finally
            {
                runningTasks.ForEach(wrapper => wrapper.Release());
            }

            return true;
        }

        /// <summary>
        /// Sets the flag to 1 with a volatile write, so pollers such as WaitForBoolValue see it.
        /// </summary>
        private static void SetBoolValue(ref int value)
        {
            Thread.VolatileWrite(ref value, Convert.ToInt32(true));
        }

        /// <summary>
        /// Polls the flag once a second and returns true as soon as it is nonzero. It returns false
        /// when the elapsed local clock time exceeds the timeout or when cancellation is requested.
        /// A flag that is already set returns true without sleeping.
        /// </summary>
        private static bool WaitForBoolValue(ref int value, TimeSpan timeoutValue, Ellavan.Spa.Common.CancellationToken cancellationToken)
        {
            DateTime dataTimeStart = DateTime.Now;
            while (Thread.VolatileRead(ref value) == Convert.ToInt32(false))
            {
                if (DateTime.Now - dataTimeStart > timeoutValue)
                {
                    Log.Info("WaitForBoolValue() returns false");
                    return false;
                }

                if (cancellationToken.IsCancellationRequested)
                {
                    Log.Info("WaitForBoolValue() returns false because of cancellation");
                    return false;
                }

                Thread.Sleep(1000);
            }

            return true;
        }

        #endregion //Waiting

        #endregion //Private

        #region Private fields

        #region Static fields

        private static readonly ILog Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Every LogEventLevel value, used by TransferHealthData as the set of reported levels.
        /// </summary>
        private static readonly HashSet<LogEventLevel> ReportedLevels = EnumExtensions.GetValues<LogEventLevel>().ToHashSet();


        #endregion

        private readonly ICreationPolicy<IInitializationData> parametersFactory;
        /// <summary>
        /// Invoked at the start of both the base pass and the default data collection, before any
        /// other work in them.
        /// </summary>
        private readonly Action onDefaultDataCollection;
        /// <summary>
        /// Log target for unexpected errors until the shared parameters exist; see
        /// GetLogEventWriter.
        /// </summary>
        private readonly IDataSetWriter<LogEventInfo> defaultLogEventWriter;
        /// <summary>
        /// Service-wide cancellation, handed to every queued task and to the tasks built by the run
        /// methods.
        /// </summary>
        private readonly Ellavan.Spa.Common.CancellationToken stopping;
        private readonly ITimerTaskScheduler scheduledDefaultDataCollectionTaskTimer;
        private readonly ITimerTaskScheduler scheduledSynchronizeEventsTaskTimer;
        private readonly ITimerTaskScheduler scheduledBaseDefaultDataCollectionTaskTimer;
        private readonly ITimerTaskScheduler scheduledConfigurationSynchronizationTaskTimer;
        private readonly ITimerTaskScheduler scheduledPendingVerificationTaskTimer;
        /// <summary>
        /// Parameters are created once, on first Get, under a monitor lock. Dispose and
        /// GetLogEventWriter check IsValueCreated to avoid triggering creation.
        /// </summary>
        private readonly LazyWrapper<Parameters> parametersValue;
        /// <summary>
        /// Provides the compare-exchange used on the overlap flags and creates the two lock objects
        /// below.
        /// </summary>
        private readonly IThreadingModel sharedHandlersAccessPolicy;
        private readonly ILockPolicy defaultLockPolicy;
        private readonly ILockPolicy changingManagedObjectConfigurationLockPolicy;
        /// <summary>
        /// The five int fields hold 0 or 1 (Convert.ToInt32 of false or true), so they can be
        /// switched atomically and read with volatile reads.
        /// </summary>
        private int defaultDataCollectionTaskStarted;
        private int synchronizationTaskStarted;
        private int configurationTaskStarted;
        private int stateInTimeTaskStarted;
        /// <summary>
        /// Set to 1 after the first base pass finishes, whether or not it succeeded, which releases
        /// WaitForInitializationTaskExecution.
        /// </summary>
        private int initializationCompleted;

        /// <summary>
        /// Each holder collection tracks the tasks queued on its matching timer, so their
        /// completion can be awaited and finished ones pruned.
        /// </summary>
        private readonly ReferenceCountWrapperCollection<Task> scheduledBaseDefaultDataCollectionTaskHolders;
        private readonly ReferenceCountWrapperCollection<Task> scheduledSynchronizeEventsTaskHolders;
        private readonly ReferenceCountWrapperCollection<Task> scheduledDefaultDataCollectionTaskHolders;
        private readonly ReferenceCountWrapperCollection<Task> scheduledConfigurationSynchronizationTaskHolders;
        private readonly ReferenceCountWrapperCollection<Task> scheduledPendingVerificationTaskHolders;

        private volatile bool started;
        /// <summary>
        /// One second before the first base pass after Start.
        /// </summary>
        private readonly TimeSpan initialStartInterval;
        /// <summary>
        /// Thirty minutes: the retry delay after a failed base pass, and the fallback period when
        /// configuration values cannot be read yet.
        /// </summary>
        private readonly TimeSpan rescheduleInterval;

        #endregion

        #region Ctor
        /// <summary>
        /// Builds all holders and timers up front but creates the parameters only lazily, on first
        /// use. Nothing is queued until Start.
        /// </summary>
        public BackgroundTaskManager(
            ICreationPolicy<IInitializationData> parametersFactory,
            Action onDefaultDataCollection,
            IDataSetWriter<LogEventInfo> defaultLogEventWriter,
            Ellavan.Spa.Common.CancellationToken stopping)
        {
            scheduledBaseDefaultDataCollectionTaskHolders = new ReferenceCountWrapperCollection<Task>(new MultithreadedModel<MonitorResourceLock>());
            scheduledSynchronizeEventsTaskHolders = new ReferenceCountWrapperCollection<Task>(new MultithreadedModel<MonitorResourceLock>());
            scheduledDefaultDataCollectionTaskHolders = new ReferenceCountWrapperCollection<Task>(new MultithreadedModel<MonitorResourceLock>());
            scheduledConfigurationSynchronizationTaskHolders = new ReferenceCountWrapperCollection<Task>(new MultithreadedModel<MonitorResourceLock>());
            scheduledPendingVerificationTaskHolders = new ReferenceCountWrapperCollection<Task>(new MultithreadedModel<MonitorResourceLock>());
            initialStartInterval = new TimeSpan(0, 0, 1);
            rescheduleInterval = new TimeSpan(0, 30, 0);

            this.parametersFactory = parametersFactory;
            this.onDefaultDataCollection = onDefaultDataCollection;
            this.defaultLogEventWriter = defaultLogEventWriter;

            // All five timers come from the same factory, each as an independent instance.
            var timerTaskSchedulerFactory = CreationPolicyFactory.Create<ITimerTaskScheduler>(BackgroundTaskManagerHelper.GetDefaultTimerTaskScheduler);
            scheduledDefaultDataCollectionTaskTimer = timerTaskSchedulerFactory.Create();
            scheduledSynchronizeEventsTaskTimer = timerTaskSchedulerFactory.Create();
            scheduledBaseDefaultDataCollectionTaskTimer = timerTaskSchedulerFactory.Create();
            scheduledConfigurationSynchronizationTaskTimer = timerTaskSchedulerFactory.Create();
            scheduledPendingVerificationTaskTimer = timerTaskSchedulerFactory.Create();

            // Creating the parameters may fail. That failure surfaces inside whichever task calls
            // Get first; for example, the base pass catches it and retries after 30 minutes.
            parametersValue =
                new LazyWrapper<Parameters>(
                    () => BackgroundTaskManagerHelper.GetParameters(parametersFactory, stopping),
                    new MonitorResourceLock());
            this.stopping = stopping;
            sharedHandlersAccessPolicy = new MultithreadedModel<MonitorResourceLock>();
            defaultDataCollectionTaskStarted = Convert.ToInt32(false);
            synchronizationTaskStarted = Convert.ToInt32(false);
            configurationTaskStarted = Convert.ToInt32(false);
            stateInTimeTaskStarted = Convert.ToInt32(false);
            initializationCompleted = Convert.ToInt32(false);
            // The two lock objects are created from the same threading model that guards the
            // flags.
            defaultLockPolicy = sharedHandlersAccessPolicy.CreateLockObject();
            changingManagedObjectConfigurationLockPolicy = sharedHandlersAccessPolicy.CreateLockObject();
            started = false;
        }
        #endregion //Ctor
        #region IDisposable implementation
        /// <summary>
        /// Stops with a zero timeout if the manager is still started. It then disposes the
        /// synchronization, base and configuration timers, and disposes the parameters only if they
        /// were ever created, so disposal never triggers their creation.
        /// </summary>
        public void Dispose()
        {
            if (started)
            {
                Stop(new TimeSpan());
            }

            ((IDisposable)scheduledSynchronizeEventsTaskTimer).Dispose();
            ((IDisposable)scheduledBaseDefaultDataCollectionTaskTimer).Dispose();
            ((IDisposable)scheduledConfigurationSynchronizationTaskTimer).Dispose();

            if (parametersValue.IsValueCreated)
            {
                BackgroundTaskManagerHelper.DisposeParameters(parametersValue.Get());
            }
        }
        #endregion //IDisposable implementation
        #region ScheduleDefaultDataCollectionTask
        /// <summary>
        /// Queues the first or retried base pass after initialInterval, on the base timer and
        /// holders.
        /// </summary>
        private void ScheduleDefaultDataCollectionTask(TimeSpan initialInterval)
        {
            Log.InfoFormat(CultureInfo.InvariantCulture,
                "Base default data collection task scheduled: StartTime = {0}", initialInterval);

            scheduledBaseDefaultDataCollectionTaskTimer.StartTime = initialInterval;
            BackgroundTaskManagerHelper.ScheduleTaskCore(
                new Task(() => DoBaseDefaultDataCollection(), stopping),
                scheduledBaseDefaultDataCollectionTaskHolders,
                scheduledBaseDefaultDataCollectionTaskTimer);
        }
        #endregion //ScheduleDefaultDataCollectionTask
        #region DoBaseDefaultDataCollection
        /// <summary>
        /// The first pass: configuration synchronization only on change, without forced policy
        /// update, then event synchronization registered as the unhandled error holder. On success
        /// it starts the periodic configuration and synchronization schedules. On failure or
        /// exception, it queues itself again after 30 minutes.
        /// </summary>
        private void DoBaseDefaultDataCollection()
        {
            try
            {
                onDefaultDataCollection();

                Log.Info("Base default data collection task has started");

                if (
                    ExecuteScheduledConfigurationTask(true, false, parametersValue.Get().HealthProvider, true) == false)
                {
                    // A false result, from a timed-out wait or a failed step, schedules a retry of
                    // the whole pass instead of the periodic tasks.
                    ScheduleDefaultDataCollectionTask(rescheduleInterval);
                }
                else
                {
                    ScheduleConfigurationSynchronizationTask();
                    ScheduleSynchronizeEventsTask();
                }

                Log.Info("Base default data collection task has completed");
            }
            catch (Exception exception)
            {
                Log.Error("Default data collection task has failed", exception);
                // The error also goes to the health log, through GetLogEventWriter, in case the
                // parameters could not be created.
                Ellavan.Spa.Core.Logging.HostLogUtils.LogUnexpectedError(GetLogEventWriter(), exception);
                ScheduleDefaultDataCollectionTask(rescheduleInterval);
            }
            finally
            {
                // Runs in finally so that waiters blocked on initialization are released even when
                // this pass failed or threw.
                Cleanup();
            }
        }

        /// <summary>
        /// Marks initialization as completed. Because it only sets the flag to 1, later retries of
        /// the pass leave it set.
        /// </summary>
        private void Cleanup()
        {
            SetBoolValue(ref initializationCompleted);
        }
        #endregion //DoBaseDefaultDataCollection
    }
}

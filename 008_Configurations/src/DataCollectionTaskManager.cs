/*
 * Runs the background work of a collector host. A lazily built HostState holds the configuration
 * nodes, services and health provider that every task shares, and several task managers run
 * cleanup, logging, synchronization, default data collection and daily statistics against it.
 * Starting the manager queues the cleanup task at once; when cleanup succeeds,
 * CheckTaskManagersAreIdle starts the logging loop, the periodic synchronization task and the
 * configuration subscription monitor if they are not already running. Default data collection is
 * scheduled from outside through ScheduleDefaultDataCollectionTask, and its finish handler stores
 * a result and a health status that the status queries read back. Errors from any task go to the
 * host log, and Dispose stops the tasks before it releases the shared state.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Common.Logging;
using Ellavan.AuditCore;
using Ellavan.Common.DataPathResolver;
using Ellavan.O365.Spa.Core;
using Ellavan.O365.Spa.Core.Configurations;
using Ellavan.O365.Spa.Core.Configurations.Nodes;
using Ellavan.O365.Spa.Core.DataClassification;
using Ellavan.O365.Spa.Core.Instance;
using Ellavan.O365.Spa.Core.Logging;
using Ellavan.O365.Spa.Core.Services;
using Ellavan.O365.Spa.Core.Tasks;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.ContextFactory;
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Common.Core.Configurations;
using Ellavan.Spa.Common.Core.Configurations.Nodes;
using Ellavan.Spa.Common.Core.Health;
using Ellavan.Spa.Common.Core.License;
using Ellavan.Spa.Common.Core.Logging;
using Ellavan.Spa.Common.Core.Tasks;
using Ellavan.Spa.Common.Data;
using Ellavan.Spa.Common.Holder;
using Ellavan.Spa.Common.Provider;
using Ellavan.Spa.Common.Sit.Config.Provider;
using Ellavan.Spa.Common.Sit.StatusStorage.StatusProvider;
using Ellavan.Spa.Common.UserAgent.Interfaces;
using Ellavan.Spa.Common.Wrappers;

/// <summary>
/// Owns five task managers and the lazily built host state. All scheduled work uses the
/// CancellationToken inherited from BackgroundTaskManager, which the base class receives from
/// parentCancellationToken.
/// </summary>
internal sealed class DataCollectionTaskManager : BackgroundTaskManager, IHostBackgroundTaskManager<ThrottleSnapshot, HostLogLevelResult>, IDisposable
{
	private static readonly ILog Logger = LogManager.GetCurrentClassLogger();

	/// <summary>
	/// Raised synchronously at the start of each ScheduleDefaultDataCollectionTask call, before the
	/// task is queued, with the ThrottleSnapshot passed in.
	/// </summary>
	private event EventHandler<ThrottleEventArgs> HostConfigurationChangedHandler;

	public void AddTaskScheduledHandler(EventHandler<ThrottleEventArgs> handler)
	{
		HostConfigurationChangedHandler += handler;
	}

	public void RemoveTaskScheduledHandler(EventHandler<ThrottleEventArgs> handler)
	{
		HostConfigurationChangedHandler -= handler;
	}

	/// <summary>
	/// Written only by SetLastDefaultDataCollectionResult, which the default collection finish
	/// handler calls with either the task's own result or the all-Fatal fallback. It stays null
	/// until the first collection finishes.
	/// </summary>
	private HostLogLevelResult _lastDefaultDataCollectionResult;

	public HostLogLevelResult LastDefaultDataCollectionResult
	{
		get
		{
			return _lastDefaultDataCollectionResult;
		}
	}

	public void SetLastDefaultDataCollectionResult(HostLogLevelResult result)
	{
		_lastDefaultDataCollectionResult = result;
	}

	private readonly ICreationPolicy<IAppServices> _spaOnlineCommonDefinitionsCreationPolicy;
	private readonly Action _primalityAction;
	private readonly ICreationPolicy<ITimerTaskScheduler> _taskSchedulerCreationPolicy;
	private readonly IHostLogEventFactory _logEventFactory;
	private readonly ICreationPolicy<IEventLogWriter> _eventLogWriterCreationPolicy;
	private readonly IDataSetWriter<LogEventInfo> _spaOnlineHostLogWriter;
	/// <summary>
	/// Built on the first Get from the common definitions, with a MonitorResourceLock guarding
	/// creation. GetSpaOnlineHostLogWriter and Dispose check IsValueCreated so that neither of them
	/// forces the build.
	/// </summary>
	private readonly LazyWrapper<HostState> _spaOnlineHostInfo;
	private readonly ICreationPolicy<HealthProviderProxy> _healthProviderCreationPolicy;
	private readonly SynchronizeTaskManager _synchronizeTaskManager;
	private readonly DefaultDataCollectionTaskManager<DateTime> _defaultDataCollectionTaskManager;
	private readonly IScheduledTaskManager _loggingTaskManager;
	private readonly AccountCache _accountCache;
	private readonly NodeCache _nodeCache;
	private ConfigSubscriptionMonitor _spaOnlineCollector;
	private readonly SimpleTaskManager<DataCollectionTaskManager> _dailyStatisticsCollectionTaskManager;
	private readonly SimpleTaskManager<DataCollectionTaskManager> _cleanupTaskManager;
	/// <summary>
	/// Delay before daily statistics collection is retried after a failure: one minute.
	/// </summary>
	private readonly TimeSpan _dailyStatisticsCollectionTaskWaitTimeout = new TimeSpan(0, 1, 0);
	/// <summary>
	/// Delay before cleanup is retried after a failure: thirty minutes. Until cleanup succeeds,
	/// this class starts none of the logging, synchronization or monitor work.
	/// </summary>
	private readonly TimeSpan _cleanupTaskWaitTimeout = new TimeSpan(0, 30, 0);
	/// <summary>
	/// Period given to the synchronization task manager through GetSynchronizationTaskWaitTimeout:
	/// thirty seconds.
	/// </summary>
	private readonly TimeSpan _synchronizationTaskWaitTimeout = new TimeSpan(0, 0, 0, 30);

	public DataCollectionTaskManager(
		ICreationPolicy<IAppServices> spaOnlineCommonDefinitionsCreationPolicy,
		Action primalityAction,
		IDataSetWriter<LogEventInfo> spaOnlineHostLogWriter,
		ICreationPolicy<ITimerTaskScheduler> taskSchedulerCreationPolicy,
		IHostLogEventFactory logEventFactory,
		ICreationPolicy<IEventLogWriter> eventLogWriterCreationPolicy,
		CancellationToken parentCancellationToken)
		: base(parentCancellationToken)
	{
		_spaOnlineCommonDefinitionsCreationPolicy = spaOnlineCommonDefinitionsCreationPolicy;
		_primalityAction = primalityAction;
		_spaOnlineHostLogWriter = spaOnlineHostLogWriter;
		_taskSchedulerCreationPolicy = taskSchedulerCreationPolicy;
		_logEventFactory = logEventFactory;
		_eventLogWriterCreationPolicy = eventLogWriterCreationPolicy;

		// Every component comes from one IAppServices instance. InitializeNodes must run last
		// because it uses the root-node factories and the managed object set just before it. If
		// any step fails, the partly filled state is finalized and the exception is rethrown.
		_spaOnlineHostInfo =
			new LazyWrapper<HostState>(
				() =>
				{
					var spaOnlineHostCommonDefinitions = _spaOnlineCommonDefinitionsCreationPolicy.Create();
					var spaOnlineHostInfo = new HostState(
						spaOnlineHostCommonDefinitions.LockPolicy(),
						spaOnlineHostCommonDefinitions.ConfigurationNodesHolder2());
					try
					{
						spaOnlineHostInfo.SetConfigurationRootNodeFactory(spaOnlineHostCommonDefinitions.ConfigurationRootCreationPolicy());
						spaOnlineHostInfo.SetAuditArchiveRootNodeFactory(spaOnlineHostCommonDefinitions.AuditArchiveRootCreationPolicy());
						spaOnlineHostInfo.SetRootNode(spaOnlineHostCommonDefinitions.RootNode());
						spaOnlineHostInfo.SetConfigServer(spaOnlineHostCommonDefinitions.ConfigServerFactory().Invoke());
						spaOnlineHostInfo.SetConfigSubscriptionsManager(spaOnlineHostCommonDefinitions.SubscriptionsManagerFactory().Invoke());
						spaOnlineHostInfo.SetHostConfigurationManager(spaOnlineHostCommonDefinitions.HostConfigurationManager2());
						// The same concurrent map is handed to the synchronizer and to every
						// report scheduler, so they all work on one set of instances.
						spaOnlineHostInfo.SetHostInstances(new ConcurrentDictionary<HostItemKey, IInstanceHost>());
						spaOnlineHostInfo.SetManagedObject(spaOnlineHostCommonDefinitions.ManagedObjectInstance());
						spaOnlineHostInfo.SetLicenseManager(spaOnlineHostCommonDefinitions.LicenseManager2());
						spaOnlineHostInfo.SetSecondaryLicenseManager(spaOnlineHostCommonDefinitions.SecondaryLicenseManager());
						// The proxy wraps the health data provider and is given a fixed set of two
						// event numbers in CustomExcludeEvents.
						spaOnlineHostInfo.SetHealthProvider(
							new HealthProviderProxy(spaOnlineHostCommonDefinitions.HealthDataProvider())
							{
								CustomExcludeEvents = new HashSet<int>
								{
									2013,
									2012
								}
							});
						spaOnlineHostInfo.SetHealthProviderContextFactory(spaOnlineHostCommonDefinitions.HealthContextFactory());
						spaOnlineHostInfo.SetDataPathResolver(spaOnlineHostCommonDefinitions.DataPathResolver());
						spaOnlineHostInfo.SetStatusProvider(spaOnlineHostCommonDefinitions.StatusProvider2());
						spaOnlineHostInfo.SetUserAgentProcessor(spaOnlineHostCommonDefinitions.UserAgentProcessor());
						spaOnlineHostInfo.SetConfigurationContext(spaOnlineHostCommonDefinitions.BundleSettings());
						// Stores the secondary lock policy for GetLockPolicy. The first lock
						// policy was already given to the constructor, where it became the node
						// lock.
						spaOnlineHostInfo.SetLockPolicy(spaOnlineHostCommonDefinitions.SecondaryLockPolicy());
						spaOnlineHostInfo.InitializeNodes();
						return spaOnlineHostInfo;
					}
					catch
					{
						FinalizeSpaOnlineHostInfo(spaOnlineHostInfo);
						throw;
					}
				},
				new MonitorResourceLock());

		// Turns GetHealthProvider into a creation policy, so task parameters fetch the proxy from
		// the shared state when they need it rather than at construction.
		_healthProviderCreationPolicy = new CreationPolicyAdapter<HealthProviderProxy>(GetHealthProvider);

		// Each task manager uses the same scheduler creation policy and Logger but gets its own
		// GetThreadingModel() result. Cleanup reschedules itself only on error; on success it
		// hands control to CheckTaskManagersAreIdle.
		_cleanupTaskManager = new SimpleTaskManager<DataCollectionTaskManager>(_taskSchedulerCreationPolicy, GetThreadingModel(), Logger);
		_cleanupTaskManager.TaskExecuted += CleanupTaskManagerTaskExecuted;
		_cleanupTaskManager.TaskError += CleanupTaskManagerTaskError;
		_cleanupTaskManager.TaskCanceled += CleanupTaskManagerTaskCanceled;

		_synchronizeTaskManager = new SynchronizeTaskManager(
			_taskSchedulerCreationPolicy,
			GetThreadingModel(),
			Logger);
		_synchronizeTaskManager.TaskCanceled += SynchronizeTaskManagerTaskCanceled;
		_synchronizeTaskManager.TaskError += SynchronizeTaskManagerTaskError;

		// Receives the synchronization task manager. When its SynchronizeTaskTimeoutReached event
		// fires, the handler below records an incomplete-sync event.
		_defaultDataCollectionTaskManager = new DefaultDataCollectionTaskManager<DateTime>(
			_taskSchedulerCreationPolicy,
			GetThreadingModel(),
			_synchronizeTaskManager,
			Logger);
		_defaultDataCollectionTaskManager.TaskCanceled += DefaultDataCollectionTaskManagerTaskCanceled;
		_defaultDataCollectionTaskManager.TaskError += DefaultDataCollectionTaskManagerTaskError;
		_defaultDataCollectionTaskManager.TaskStarting += DefaultDataCollectionTaskManagerTaskStarting;
		_defaultDataCollectionTaskManager.TaskFinished += DefaultDataCollectionTaskManagerTaskFinished;
		_defaultDataCollectionTaskManager.SynchronizeTaskTimeoutReached +=
			_defaultDataCollectionTaskManager_SynchronizeTaskTimeoutReached;

		_dailyStatisticsCollectionTaskManager = new SimpleTaskManager<DataCollectionTaskManager>(_taskSchedulerCreationPolicy, GetThreadingModel(), Logger);
		_dailyStatisticsCollectionTaskManager.TaskExecuted += DailyStatisticsCollectionTaskManagerTaskExecuted;
		_dailyStatisticsCollectionTaskManager.TaskError += DailyStatisticsCollectionTaskManagerTaskError;
		_dailyStatisticsCollectionTaskManager.TaskCanceled += DailyStatisticsCollectionTaskManagerTaskCanceled;

		// Unlike the other managers, this one gets a scheduler created here and now rather than
		// the creation policy.
		_loggingTaskManager = new ScheduledTaskManager(_taskSchedulerCreationPolicy.Create(), GetThreadingModel());
		_accountCache = new AccountCache(new MonitorResourceLock());
		_nodeCache = new NodeCache(new MonitorResourceLock());
	}

	/// <summary>
	/// Writes the incomplete-sync event to the health provider carried in the event arguments, not
	/// to the shared provider.
	/// </summary>
	private void _defaultDataCollectionTaskManager_SynchronizeTaskTimeoutReached(
		object sender,
		SynchronizeTaskTimeoutReachedEventArgs e)
	{
		LogUtils.LogEvent(e.HealthProvider, _logEventFactory.GetIncompleteSyncTaskEvent());
	}

	#region "Always schedule daily tasks" feature -related methods

	/// <summary>
	/// Starts each long-running piece only if it is absent. The logging task starts when its
	/// manager is empty, periodic synchronization starts with no initial delay when its manager is
	/// empty, and the subscription monitor starts while the field is still null. Once all three are
	/// running, further calls do nothing.
	/// </summary>
	private void CheckTaskManagersAreIdle()
	{
		// Check managers are idle
		if (_loggingTaskManager.IsEmpty) StartLoggingTaskManager();
		if (_synchronizeTaskManager.IsEmpty) StartSynchronizationTaskManager(TimeSpan.Zero);
		if ( _spaOnlineCollector == null ) StartSpaOnlineCollector();
	}

	#endregion

	#region Cleanup task

	private static void CleanupTaskManagerTaskCanceled(object sender, EventArgs e)
	{
		LogUtils.LogOperationCanceled(Logger, "Cleanup task has been canceled.");
	}

	/// <summary>
	/// The error goes to Logger and to the host log, then cleanup is retried after thirty minutes.
	/// This repeats until one run succeeds.
	/// </summary>
	private void CleanupTaskManagerTaskError(
		object sender,
		ErrorEventArgs e)
	{
		Logger.Error("Cleanup task has been finished with error.", e.GetException());
		LogUnexpectedError(e.GetException());

		ScheduleCleanupTask(GetCleanupTaskWaitTimeout());
	}

	/// <summary>
	/// When cleanup succeeds, the rest of the background work is started, so this handler is the
	/// step between start-up and regular operation.
	/// </summary>
	private void CleanupTaskManagerTaskExecuted(
		object sender,
		SimpleTaskManagerRunEventArgs<DataCollectionTaskManager> e)
	{
		Logger.Info("Cleanup task has been completed successfully.");

		CheckTaskManagersAreIdle();

		Logger.Info("Cleanup task manager is IDLE now.");
	}

	/// <summary>
	/// The returned reference-counted handle is released at once because this class never waits on
	/// the cleanup task. The manager runs the task after startAfter under the inherited
	/// CancellationToken.
	/// </summary>
	private void ScheduleCleanupTask(TimeSpan startAfter)
	{
		Logger.InfoFormat(
			CultureInfo.InvariantCulture,
			"Schedule next cleanup task in '{0}'.",
			startAfter);

		_cleanupTaskManager.ScheduleTask(
			startAfter,
			this,
			CancellationToken).Release();
	}

	#endregion

	#region Daily statistics collection task

	private static void DailyStatisticsCollectionTaskManagerTaskCanceled(object sender, EventArgs e)
	{
		LogUtils.LogOperationCanceled(Logger, "Daily statistics collection has been canceled.");
	}

	/// <summary>
	/// Retries after one minute for as long as the collection keeps failing.
	/// </summary>
	private void DailyStatisticsCollectionTaskManagerTaskError(
		object sender,
		ErrorEventArgs e)
	{
		Logger.Error("Daily statistics collection has been finished with error.", e.GetException());
		LogUnexpectedError(e.GetException());

		ScheduleDailyStatisticsCollectionTask(GetDailyStatisticsCollectionTaskWaitTimeout());
	}

	/// <summary>
	/// After a successful run, the receiver is run once inside this same callback.
	/// </summary>
	private void DailyStatisticsCollectionTaskManagerTaskExecuted(
		object sender,
		SimpleTaskManagerRunEventArgs<DataCollectionTaskManager> e)
	{
		Logger.Info("Daily statistics collection has been completed successfully.");

		RunReceiver();

		Logger.Info("Daily statistics collection task manager is IDLE now.");
	}

	private void ScheduleDailyStatisticsCollectionTask(TimeSpan startAfter)
	{
		Logger.InfoFormat(
			CultureInfo.InvariantCulture,
			"Schedule next daily statistics collection task in '{0}'.",
			startAfter);

		_dailyStatisticsCollectionTaskManager.ScheduleTask(
			startAfter,
			this,
			CancellationToken).Release();
	}

	/// <summary>
	/// Given to the receiver as a callback in CreateAuditRecordClassifier. Each call queues an
	/// immediate daily statistics run, whose success handler then runs the receiver.
	/// </summary>
	private void ScheduleReceiverTask()
	{
		ScheduleDailyStatisticsCollectionTask(TimeSpan.Zero);
	}

	/// <summary>
	/// With no receiver in the configuration context, the method logs and returns. An Hrx exception
	/// from the run is logged as a warning and the completion message still follows. Any other
	/// exception, including one from building the shared state, is logged, written to the host log
	/// and never reaches the caller.
	/// </summary>
	private void RunReceiver()
	{
		try
		{
			var configurationContext = _spaOnlineHostInfo.Get().GetConfigurationContext();
			// Passes no callback here, unlike CreateAuditRecordClassifier, which passes
			// ScheduleReceiverTask.
			var receiver = configurationContext.GetReceiver(null);
			if (receiver == null)
			{
				Logger.Info(ResourceStringDecoder.GetString(2078703117));
				return;
			}

			// The runner gets the context's configuration lock along with the receiver.
			var receiverRunner = new ReceiverRunner(receiver, configurationContext.GetConfigLock());
			Logger.Info(ResourceStringDecoder.GetString(2078703216));
			try
			{
				receiverRunner.Run();
			}
			catch (Hrx ex)
			{
				Logger.Warn(ResourceStringDecoder.GetString(2078703037), ex);
			}

			Logger.Info(ResourceStringDecoder.GetString(2078703003));
		}
		catch (Exception ex)
		{
			Logger.Error(ResourceStringDecoder.GetString(2078703084), ex);
			LogUnexpectedError(ex);
		}
	}

	#endregion

	#region Logging task

	private void StartLoggingTaskManager()
	{
		Logger.Info(ResourceStringDecoder.GetString(2078703047));

		// A start time of zero makes the logging task begin at once. The handle is released
		// because nothing here waits on it.
		_loggingTaskManager.StartTime = TimeSpan.Zero;
		_loggingTaskManager.ScheduleTask(new Task(LoggingTaskAction, CancellationToken)).Release();
	}

	/// <summary>
	/// Builds one collector task for the managed object's name and config server, then runs it
	/// again and again until cancellation. An Hrx exception from one run is logged and the loop
	/// continues; any other exception ends the loop and is written to the host log.
	/// </summary>
	private void LoggingTaskAction()
	{
		try
		{
			Logger.Info("Start logging task.");

			var spaOnlineHostInfo = _spaOnlineHostInfo.Get();
			var task = new SharePointCollectorTask(
				spaOnlineHostInfo.GetManagedObject().Name,
				spaOnlineHostInfo.GetConfigServer(),
				CancellationToken);
			// The timeout is set once and applies to every pass of the loop.
			task.SetTimeout(CollectorStatusBuilder.DefaultTimeout);

			while (!CancellationToken.IsCancellationRequested)
			{
				try
				{
					task.Run();
				}
				catch (Hrx ex)
				{
					Logger.Warn(ResourceStringDecoder.GetString(2078702956), ex);
				}
			}

			Logger.Info("Logging task has been completed successfully.");
		}
		catch (Exception ex)
		{
			Logger.Error("Logging task has been finished with error.", ex);

			LogUnexpectedError(ex);
		}
	}

	#endregion

	#region Default data collection task

	/// <summary>
	/// Raises the configuration-changed event first, then builds the parameters. They hold both the
	/// collection action and the synchronization action, the same health provider policy in both
	/// slots, the default synchronization wait timeout (read when needed), and the snapshot's
	/// timestamp and enabled flag. The caller owns the returned handle and must release it.
	/// </summary>
	public ReferenceCountWrapper<Task> ScheduleDefaultDataCollectionTask(
		TimeSpan waitTimeout,
		ThrottleSnapshot hostConfigurationChanges,
		CancellationToken cancellationToken)
	{
		Logger.InfoFormat(
			CultureInfo.InvariantCulture,
			"Schedule default data collection task. Wait timeout: '{0}', hostConfigurationChanges: '{1}'.",
			waitTimeout,
			hostConfigurationChanges.IsEnabled());

		// The delegate is copied to a local before the null check, so a handler removed on another
		// thread between the check and the call cannot cause a null invocation.
		var EventHandler = HostConfigurationChangedHandler;
		if (EventHandler != null)
			EventHandler(this, new ThrottleEventArgs(hostConfigurationChanges));

		DefaultDataCollectionTaskParameters<DateTime> parameters =
				new DefaultDataCollectionTaskParameters<DateTime>(
				DataCollectionTaskAction,
				SynchronizationTaskAction,
				_healthProviderCreationPolicy,
				_healthProviderCreationPolicy,
				() => ServiceConfiguration.DefaultSynchronizationTaskWaitTimeout,
				hostConfigurationChanges.GetTimestamp(),
				hostConfigurationChanges.IsEnabled(),
				false
			);

		// Schedule task
		return _defaultDataCollectionTaskManager.ScheduleTask(
			waitTimeout,
			parameters,
			cancellationToken);
	}

	/// <summary>
	/// Builds a report scheduler over a fresh copy of the managed object node and returns its
	/// report as the task result. The node copy is disposed when the report ends, and the
	/// configuration root node is held in a using block for the same span.
	/// </summary>
	private DefaultDataCollectionTaskResult DataCollectionTaskAction(
		IHealthDataProvider healthDataProvider,
		DateTime startTime,
		Reference<bool> cachedState,
		CancellationToken cancellationToken,
		bool schedule,
		bool autoStart
		)
	{
		var spaOnlineInfo = _spaOnlineHostInfo.Get();
		using (spaOnlineInfo.GetConfigurationRootNode())
		{
			using (var spaOnlineInstanceNode = spaOnlineInfo.CreateManagedObjectNodeCopy())
			{
				var task = new EmailReportScheduler(
					_spaOnlineHostInfo.Get().GetDataPathResolver(),
					spaOnlineInfo.GetManagedObject(),
					spaOnlineInstanceNode,
					spaOnlineInfo.GetHostInstances(),
					spaOnlineInfo.GetHostConfigurationManager(),
					spaOnlineInfo.GetLicenseManager(),
					healthDataProvider,
					_spaOnlineHostInfo.Get().GetHealthProviderContextFactory(),
					spaOnlineInfo.GetStatusProvider(),
					spaOnlineInfo.GetUserAgentProcessor(),
					startTime,
					cancellationToken,
					_logEventFactory);

				// Cleared before the report runs, so the flag is already false if RunReport
				// throws.
				cachedState.Value = false;
				return task.RunReport();
			}
		}
	}

	/// <summary>
	/// Runs the injected action first, then writes the start record, sets the status to Executing
	/// with an empty level set, and finally resets the provider.
	/// </summary>
	private void DefaultDataCollectionTaskManagerTaskStarting(
		object sender,
		DefaultDataCollectionTaskEventArgs<DateTime> e)
	{
		// Always schedule daily tasks
		_primalityAction();

		e.HealthProvider.AppendRecord(_logEventFactory.GetCollectionStartEvent());

		// Must reset error warning messages
		e.HealthProvider.SetDefaultDataCollectionTaskStatus(TaskStatus.Executing, new HashSet<LogEventLevel>());

		// Clear
		e.HealthProvider.Reset();
	}

	/// <summary>
	/// Example: a result holding only Warning, with a receiver check that returns true, gains Error
	/// and is then replaced by the all-Fatal fallback from CreateNewDataCollectorResultData. A null
	/// result, or one that is not a HostLogLevelResult, is replaced the same way. The chosen result
	/// is stored, the completion record is appended unless the result is canceled, and the status
	/// goes back to Idle. Each of the last two writes catches its own exceptions, so a failure in
	/// one does not skip the other.
	/// </summary>
	private void DefaultDataCollectionTaskManagerTaskFinished(
		object sender,
		DefaultDataCollectionTaskFinishEventArgs<DateTime> e)
	{
		HostLogLevelResult resultData = e.Result as HostLogLevelResult;

		if (CheckReceiverHealth(
			e.IsForced,
			_spaOnlineHostInfo.Get().GetConfigurationContext(),
			e.HealthProvider,
			_spaOnlineHostInfo.Get().GetHealthProviderContextFactory()))
		{
			// The null-conditional skips the add when the task gave no usable result; that case is
			// replaced just below anyway.
			resultData?.ReportedLogLevels.Add(LogEventLevel.Error);
		}

		if (resultData == null || resultData.ReportedLogLevels.Contains(LogEventLevel.Error) ||
		    resultData.ReportedLogLevels.Contains(LogEventLevel.Fatal))
		{
			resultData = CreateNewDataCollectorResultData();
		}

		var healthProvider = e.HealthProvider;
		SetLastDefaultDataCollectionResult(resultData);

		if (resultData == null || resultData.IsCanceled == false)
			ActionHelper.ExecuteNoThrowAction(
				() => healthProvider.AppendRecord(GetLogEventInfoBy(resultData, healthProvider)),
				ResourceStringDecoder.GetString(2078701824),
				Logger);

		ActionHelper.ExecuteNoThrowAction(
			() => healthProvider.SetDefaultDataCollectionTaskStatus(
				TaskStatus.Idle,
				GetReportedLogLevelsBy(healthProvider)),
			"Error was occurred when SetDefaultDataCollectionTaskStatus() has been called",
			Logger);
	}

	private void DefaultDataCollectionTaskManagerTaskError(
		object sender,
		ErrorEventArgs e)
	{
		Logger.Error("Daily default data collection task has been finished with error.");

		LogUnexpectedError(e.GetException());
	}

	private static void DefaultDataCollectionTaskManagerTaskCanceled(
		object sender,
		EventArgs e)
	{
		LogUtils.LogOperationCanceled(Logger, "Daily default data collection task has been canceled.");
	}

	/// <summary>
	/// Maps the provider's flags to a level set. No errors and no warnings gives every
	/// LogEventLevel value; warnings only gives Error and Fatal; errors only gives Warning; both
	/// gives an empty set.
	/// </summary>
	private static HashSet<LogEventLevel> GetReportedLogLevelsBy(HealthProviderProxy healthProvider)
	{
		var logLevels = new HashSet<LogEventLevel>();
		if (!healthProvider.HasErrors && !healthProvider.HasWarnings)
		{
			logLevels.Assign(EnumExtensions.GetValues<LogEventLevel>());
			return logLevels;
		}

		if (!healthProvider.HasErrors)
		{
			logLevels.Add(LogEventLevel.Error);
			logLevels.Add(LogEventLevel.Fatal);
		}

		if (!healthProvider.HasWarnings)
			logLevels.Add(LogEventLevel.Warning);

		return logLevels;
	}

	/// <summary>
	/// Merges the result's own levels with every per-host level set. It returns the success event
	/// only when neither the provider nor the merged levels show Error, Fatal or Warning, the
	/// warning event when only warnings appear, and the error event otherwise. A null result always
	/// gives the error event, and the null reportedLogLevels is never read because resultData !=
	/// null is tested first.
	/// </summary>
	private LogEventInfo GetLogEventInfoBy(HostLogLevelResult resultData, HealthProviderProxy healthProvider)
	{
		IEnumerable<LogEventLevel> reportedLogLevels = resultData == null
			? null
			: resultData.ReportedLogLevels.Union(resultData.GetHostLogLevels().SelectMany(item => item.Value));

		if (!healthProvider.HasErrors && resultData != null &&
		    !reportedLogLevels.Contains(LogEventLevel.Error) &&
		    !reportedLogLevels.Contains(LogEventLevel.Fatal))
		{
			if (!healthProvider.HasWarnings && !reportedLogLevels.Contains(LogEventLevel.Warning))
				return _logEventFactory.GetCollectionCompleteSuccessEvent();

			return _logEventFactory.GetCollectionCompleteWarningEvent();
		}

		return _logEventFactory.GetCollectionCompleteErrorEvent();
	}

	/// <summary>
	/// Builds the fallback result: the top level is marked Fatal, and each instance found in the
	/// configuration gets a set holding only Fatal. If the instance lookup fails, Fatal is still
	/// set at the top level, with no per-host entries.
	/// </summary>
	private HostLogLevelResult CreateNewDataCollectorResultData()
	{
		HostLogLevelResult resultData = new HostLogLevelResult(false);
		resultData.ReportedLogLevels.Add(LogEventLevel.Fatal);

		Dictionary<HostItemKey, HashSet<LogEventLevel>> instancesHostLogLevels =
			GetInstancesHostLogLevels();

		resultData.GetHostLogLevels().AddRange(instancesHostLogLevels);

		return resultData;
	}

	/// <summary>
	/// Any exception, including a failure to build the shared state, is logged and turned into an
	/// empty dictionary, so building the fallback result cannot fail here.
	/// </summary>
	private Dictionary<HostItemKey, HashSet<LogEventLevel>> GetInstancesHostLogLevels()
	{
		try
		{
			var spaOnlineHostInfo = _spaOnlineHostInfo.Get();
			using (IConfigurationRootNode rootNode = spaOnlineHostInfo.GetConfigurationRootNode())
			{
				IDictionary<HostItemKey, ManagedObjectParameters<IManagedObjectNode>> instances =
					OnlineCollectorConfigLoader.BuildManagedObjectParameters(rootNode, spaOnlineHostInfo.GetManagedObject().Name);

				// ToDictionary throws on duplicate keys, but the source is already an IDictionary,
				// so its keys are distinct.
				return instances
					.ToDictionary(item => item.Key, item => new HashSet<LogEventLevel> { LogEventLevel.Fatal });
			}
		}
		catch (Exception ex)
		{
			Logger.Error($"Failed to check instance of SPA Online Host due to the following error: {ex}");
			return new Dictionary<HostItemKey, HashSet<LogEventLevel>>();
		}
	}

	/// <summary>
	/// A forced run uses ProcessWithRetry and any other run uses ProcessWithDebug. The finish
	/// handler adds Error to the result when this returns true.
	/// </summary>
	private static bool CheckReceiverHealth(
		bool isForced,
		DataClassificationHost configurationContext,
		IHealthDataProvider healthDataProvider,
		IContextFactory<IHealthDataProvider, HostItemKey> healthProviderContextFactory)
	{
		var healthMonitor = new DcReceiverHealthMonitor(configurationContext, healthDataProvider, healthProviderContextFactory);
		if (!isForced)
			return healthMonitor.ProcessWithDebug();

		return healthMonitor.ProcessWithRetry();
	}

	/// <summary>
	/// The non-forced check against the shared context. It is passed to the synchronizer as a
	/// delegate, so the synchronizer can run the receiver check with whatever provider it chooses.
	/// </summary>
	private bool CheckHealthDataProvider(IHealthDataProvider healthDataProvider)
	{
		return CheckReceiverHealth(
			false,
			_spaOnlineHostInfo.Get().GetConfigurationContext(),
			healthDataProvider,
			_spaOnlineHostInfo.Get().GetHealthProviderContextFactory());
	}

	#endregion

	#region Synchronization task

	/// <summary>
	/// Creates the monitor with this manager as its owner, marks it running, and stores it before
	/// calling Start. Because the field is set first, CheckTaskManagersAreIdle sees a non-null
	/// value and never creates a second monitor.
	/// </summary>
	private void StartSpaOnlineCollector()
	{
		var spaOnlineHostInfo = _spaOnlineHostInfo.Get();
		var spaOnlineCollector = new ConfigSubscriptionMonitor(
			spaOnlineHostInfo.GetManagedObject().Name,
			spaOnlineHostInfo.GetConfigServer(),
			spaOnlineHostInfo.GetConfigSubscriptionsManager(),
			this,
			spaOnlineHostInfo.GetHealthProvider(),
			_taskSchedulerCreationPolicy);
		spaOnlineCollector.SetRunning(true);
		_spaOnlineCollector = spaOnlineCollector;
		_spaOnlineCollector.Start();

		Logger.Info(ResourceStringDecoder.GetString(2078702723));
	}

	/// <summary>
	/// Closes every host instance with the same timeout, logging each key first. The cast throws
	/// InvalidCastException for an instance that does not implement IServiceHost.
	/// </summary>
	private void CloseSites(TimeSpan timeout)
	{
		foreach (KeyValuePair<HostItemKey, IInstanceHost> instance in _spaOnlineHostInfo.Get().GetHostInstances())
		{
			Logger.InfoFormat(
				CultureInfo.InvariantCulture,
				ResourceStringDecoder.GetString(2078702650),
				instance.Key.ItemValue,
				instance.Key.ContainerId);

			((IServiceHost)instance.Value).Close(timeout);
		}
	}

	/// <summary>
	/// Schedules the synchronization action to start after waitTimeout, with
	/// GetSynchronizationTaskWaitTimeout as the source of its period.
	/// </summary>
	private void StartSynchronizationTaskManager(TimeSpan waitTimeout)
	{
		var SynchronizationTask = new SynchronizeTaskParameters(
			SynchronizationTaskAction,
			_healthProviderCreationPolicy,
			false,
			false);

		_synchronizeTaskManager.SchedulePeriodicTask(
			waitTimeout,
			SynchronizationTask,
			GetSynchronizationTaskWaitTimeout,
		CancellationToken
		);
	}

	/// <summary>
	/// Each run rebuilds the shared nodes from the root-node factories and reloads the receiver
	/// configuration. It then synchronizes the host instances against a new service configuration
	/// manager and finally removes health contexts that no instance uses. The injected action runs
	/// first only while default collection is idle, because the collection start handler runs the
	/// same action.
	/// </summary>
	private void SynchronizationTaskAction(
		IHealthDataProvider healthProvider,
		bool forceInstancePropertyUpdate,
		bool disableDc,
		Reference<bool> cachedState,
		CancellationToken cancellationToken)
	{
		if (!_defaultDataCollectionTaskManager.IsRunning())
			_primalityAction();

		var spaOnlineHostInfo = _spaOnlineHostInfo.Get();
		// Reloading the nodes here means every run sees the current configuration, not the one
		// captured when the state was first built.
		spaOnlineHostInfo.InitializeNodes();

		var spaOnlineServiceConfigurationManager = GetServiceConfigurationManager();
		using ( IConfigurationRootNode configurationRootNode = spaOnlineHostInfo.GetConfigurationRootNode() )
		{
			UpdateAgentsAction(configurationRootNode);

			InstanceConfigurationSynchronizer synchronizer =
				new InstanceConfigurationSynchronizer(
					spaOnlineHostInfo.GetHostConfigurationManager(),
					spaOnlineServiceConfigurationManager,
					_accountCache,
					_nodeCache,
					spaOnlineHostInfo.GetLockPolicy(),
					spaOnlineHostInfo.GetHostInstances(),
					configurationRootNode,
					spaOnlineHostInfo.GetManagedObject().Name,
					_logEventFactory,
					_spaOnlineHostInfo.Get().GetDataPathResolver(),
					spaOnlineHostInfo.GetUserAgentProcessor(),
					CreationPolicyFactory.Create<IAuditRecordClassifier>(CreateAuditRecordClassifier),
					spaOnlineHostInfo.GetConfigurationContext(),
					GetHealthDataProvider,
					CheckHealthDataProvider,
					_eventLogWriterCreationPolicy,
					cancellationToken);

			var task = new SynchronizationHost(synchronizer, healthProvider);
			// Cleared just before the run, as in DataCollectionTaskAction.
			cachedState.Value = false;
			task.Run();

			// Runs only when task.Run returns normally; if it throws, the old contexts stay in
			// place.
			DeleteUnusedHealthContexts(synchronizer);
		}
	}

	/// <summary>
	/// Looks up instances by the context's tenant id. If there is at least one, the receiver
	/// configuration is loaded from GetDdcNode and from the collector node of a fresh managed
	/// object copy, and the method returns. If the map is null or empty, the receiver is stopped.
	/// </summary>
	private void UpdateAgentsAction(IConfigurationRootNode rootNode)
	{
		var spaOnlineHostInfo = _spaOnlineHostInfo.Get();
		var configurationContext = spaOnlineHostInfo.GetConfigurationContext();
		IDictionary<HostItemKey, ManagedObjectParameters<IManagedObjectNode>> instances =
			OnlineCollectorConfigLoader.BuildManagedObjectParameters(rootNode, configurationContext.GetTenantId());

		if (instances != null && instances.Keys.Any())
		{
			IACNode ddcNode = spaOnlineHostInfo.GetRootNode().GetDdcNode();
			configurationContext.LoadConfiguration(ddcNode, spaOnlineHostInfo.CreateManagedObjectNodeCopy().GetSpaOnlineCollectorNode(false));
			return;
		}

		configurationContext.StopReceiver();
		Logger.Info(ResourceStringDecoder.GetString(2078702599));
	}

	/// <summary>
	/// Built on demand through the creation policy. The receiver gets ScheduleReceiverTask as its
	/// callback, and IsRunning is wrapped in a provider so the classifier reads the context's
	/// running state on each check rather than once.
	/// </summary>
	private IAuditRecordClassifier CreateAuditRecordClassifier()
	{
		var configurationContext = _spaOnlineHostInfo.Get().GetConfigurationContext();
		return new AuditRecordClassifier(
			configurationContext.GetReceiver(ScheduleReceiverTask),
			new ProviderFunction<bool>(configurationContext.IsRunning),
			configurationContext.GetConfiguration().ClassifierConfiguration,
			configurationContext.GetConfigLock(),
			CancellationToken);
	}

	/// <summary>
	/// Keeps every health context whose key was added, failed, upgraded or validated in this run
	/// and deletes the rest. For example, with existing keys A, B and C, where A was added and C
	/// validated, only B is deleted. ToList takes a snapshot, so the deletions do not change the
	/// collection being enumerated.
	/// </summary>
	private void DeleteUnusedHealthContexts(InstanceConfigurationSynchronizer synchronizer)
	{
		IEnumerable<HostItemKey> usedKeys = synchronizer.AddedItems
			.Union(synchronizer.FailedItems)
			.Union(synchronizer.UpgradedItems)
			.Union(synchronizer.ValidatedItems);

		foreach (HostItemKey key in _spaOnlineHostInfo.Get().GetHealthProviderContextFactory().GetExisting().Keys.ToList().Except(usedKeys))
			_spaOnlineHostInfo.Get().GetHealthProviderContextFactory().Delete(key);
	}

	private void SynchronizeTaskManagerTaskError(object sender, ErrorEventArgs e)
	{
		Logger.Error("Synchronization task has been finished with error.");

		LogUnexpectedError(e.GetException());
	}

	private static void SynchronizeTaskManagerTaskCanceled(
		object sender,
		EventArgs e)
	{
		LogUtils.LogOperationCanceled(Logger, "Synchronization task has been canceled.");
	}

	#endregion

	#region Helpers

	/// <summary>
	/// A new manager is built on every synchronization run from the product's managed objects
	/// configuration path.
	/// </summary>
	private static ConfigurationManager GetServiceConfigurationManager()
	{
		return new ConfigurationManager(ProductConfigurationHelper.GetManagedObjectsConfigurationPath( ProductInfo.Get() ));
	}

	private static ITimerTaskScheduler GetImmediateStartScheduler()
	{
		return TimerTaskScheduler.GetImmediateStartScheduler();
	}

	/// <summary>
	/// Writes to the shared health provider once the shared state exists and to the injected writer
	/// before that. Reporting a failure therefore never starts the lazy build, which may itself be
	/// what failed.
	/// </summary>
	private void LogUnexpectedError(Exception error)
	{
		HostLogUtils.LogUnexpectedError(GetSpaOnlineHostLogWriter(), error, false);
	}

	private IDataSetWriter<LogEventInfo> GetSpaOnlineHostLogWriter()
	{
		return _spaOnlineHostInfo.IsValueCreated
				? _spaOnlineHostInfo.Get().GetHealthProvider()
				: _spaOnlineHostLogWriter;
	}

	private HealthProviderProxy GetHealthProvider()
	{
		return _spaOnlineHostInfo.Get().GetHealthProvider();
	}

	private IHealthDataProvider GetHealthDataProvider(HostItemKey key)
	{
		return _spaOnlineHostInfo.Get().GetHealthProviderContextFactory().GetOrCreate(key);
	}

	/// <summary>
	/// Builds the shared state if it has not been built yet.
	/// </summary>
	private bool IsDailyTaskHasBeenCompleted()
	{
		return _spaOnlineHostInfo.Get().GetHealthProvider().IsDailyTaskHasBeenCompleted();
	}

	private TimeSpan GetDailyStatisticsCollectionTaskWaitTimeout()
	{
		return _dailyStatisticsCollectionTaskWaitTimeout;
	}

	private TimeSpan GetCleanupTaskWaitTimeout()
	{
		return _cleanupTaskWaitTimeout;
	}

	private TimeSpan GetSynchronizationTaskWaitTimeout()
	{
		return _synchronizationTaskWaitTimeout;
	}

	/// <summary>
	/// Copes with a partly built state: the null-conditionals skip a missing context, health
	/// provider or root node. This lets it run from the lazy factory's catch block as well as from
	/// Dispose.
	/// </summary>
	private static void FinalizeSpaOnlineHostInfo(HostState spaOnlineHostInfo)
	{
		spaOnlineHostInfo.GetConfigurationContext()?.Dispose();
		spaOnlineHostInfo.GetHealthProvider()?.Dispose();
		spaOnlineHostInfo.ReleaseNodes();
		((IDisposable)spaOnlineHostInfo.GetRootNode())?.Dispose();
	}

	/// <summary>
	/// Starting the manager only queues cleanup; all other work follows from cleanup's success
	/// handler.
	/// </summary>
	protected override void StartTaskCore()
	{
		ScheduleCleanupTask(TimeSpan.Zero);
	}

	#endregion

	#region CollectorService Status

	/// <summary>
	/// Returns Executing while default collection runs, Idle once the health provider reports the
	/// daily task done, and null otherwise. The trace message is formatted only when trace logging
	/// is on.
	/// </summary>
	public TaskStatus? GetDefaultDataCollectionTaskStatus()
	{
		Logger.Trace("Returning hostInformation from GetDefaultDataCollectionTaskStatus()");

		TaskStatus? status;
		if ( _defaultDataCollectionTaskManager.IsRunning() )
			status = TaskStatus.Executing;
		else if ( IsDailyTaskHasBeenCompleted() )
			status = TaskStatus.Idle;
		else
			status = null;

		if (Logger.IsTraceEnabled)
			Logger.TraceFormat(
				CultureInfo.InvariantCulture,
				ResourceStringDecoder.GetString(2078702148),
				status.HasValue ? status.ToString() : ResourceStringDecoder.GetString(2078701967));

		return status;
	}

	/// <summary>
	/// Runs a collection report at the current UTC time against the shared health provider. On any
	/// failure, including the shared state failing to build, it returns the all-Fatal fallback
	/// result instead.
	/// </summary>
	public HostLogLevelResult GetCurrentStatus()
	{
		try
		{
			var spaOnlineHostInfo = _spaOnlineHostInfo.Get();
			using (var managedObjectNode = spaOnlineHostInfo.CreateManagedObjectNodeCopy())
			{
				return new EmailReportScheduler(
					spaOnlineHostInfo.GetDataPathResolver(),
					spaOnlineHostInfo.GetManagedObject(),
					managedObjectNode,
					spaOnlineHostInfo.GetHostInstances(),
					spaOnlineHostInfo.GetHostConfigurationManager(),
					spaOnlineHostInfo.GetLicenseManager(),
					GetHealthProvider(),
					spaOnlineHostInfo.GetHealthProviderContextFactory(),
					spaOnlineHostInfo.GetStatusProvider(),
					spaOnlineHostInfo.GetUserAgentProcessor(),
					DateTime.UtcNow,
					CancellationToken,
					_logEventFactory).RunCollectionReport();
			}
		}
		catch (Exception ex)
		{
			Logger.Error(ResourceStringDecoder.GetString(2078702073), ex);
			return CreateNewDataCollectorResultData();
		}
	}

	#endregion CollectorService Status

	#region IDisposable implementation

	/// <summary>
	/// Stops the running tasks before disposing anything they use, then disposes the monitor, the
	/// task managers and the node cache. The shared state is finalized only if it was built, so
	/// disposal never starts that build.
	/// </summary>
	public void Dispose()
	{
		if ( IsStarted() )
			Stop( TimeSpan.Zero );

		if (_spaOnlineCollector != null)
			_spaOnlineCollector.Dispose();

		((IDisposable)_loggingTaskManager).Dispose();

		_defaultDataCollectionTaskManager.Dispose();
		_synchronizeTaskManager.Dispose();
		_dailyStatisticsCollectionTaskManager.Dispose();
		_cleanupTaskManager.Dispose();

		_nodeCache.Dispose();

		if (_spaOnlineHostInfo.IsValueCreated)
			FinalizeSpaOnlineHostInfo(_spaOnlineHostInfo.Get());
	}

	#endregion

	/// <summary>
	/// Mutable holder for every shared component, filled through setters by the lazy factory.
	/// InitializeNodes replaces the node fields under _nodesLock, while the configuration root
	/// wrapper stays the same object for the whole lifetime and only its target changes.
	/// </summary>
	private sealed class HostState
	{
		private ICreationPolicy<IConfigurationRootNode> _configurationRootNodeFactory;
		private ICreationPolicy<IAuditArchiveRootNode> _auditArchiveRootNodeFactory;
		private IRootNode _rootNode;
		private IConfigServer _configServer;
		private IConfigSubscriptionsMgr _configSubscriptionsManager;
		private IHostConfigurationManager<HostItemKey, InstanceConfiguration> _hostConfigurationManager;
		private ConcurrentDictionary<HostItemKey, IInstanceHost> _hostInstances;
		private IManagedObject _managedObject;
		private ILicenseManager _licenseManager;
		private ILicenseManager _secondaryLicenseManager;
		private HealthProviderProxy _healthProvider;
		private IContextFactory<IHealthDataProvider, HostItemKey> _healthProviderContextFactory;
		private IDataPathResolver _dataPathResolver;
		private IStatusProvider _statusProvider;
		private IUserAgentProcessor<string> _userAgentProcessor;
		private DataClassificationHost _configurationContext;
		private ILockPolicy _lockPolicy;
		/// <summary>
		/// Volatile, so a thread reading these fields sees the reference most recently stored by
		/// InitializeNodes.
		/// </summary>
		private volatile IACNode _managedObjectNode;
		private volatile ConfigurationRootNodeContainerWrapper _configurationRootNodeContainer;
		private volatile ConfigurationRootNodeThreadSafeWrapper _configurationRootNode;
		private readonly ILockPolicy _nodesLock;
		private readonly IConfigurationNodesHolder _nodesHolder;

		public HostState(ILockPolicy nodesLock, IConfigurationNodesHolder nodesHolder)
		{
			_nodesLock = nodesLock;
			_nodesHolder = nodesHolder;
			// Created once here, so GetConfigurationRootNode works before InitializeNodes and
			// keeps returning the same wrapper after every re-initialization.
			_configurationRootNodeContainer = new ConfigurationRootNodeContainerWrapper(false);
			_configurationRootNode = new ConfigurationRootNodeThreadSafeWrapper(_configurationRootNodeContainer, nodesLock, false);
		}

		private ICreationPolicy<IConfigurationRootNode> GetConfigurationRootNodeFactory()
		{
			return _configurationRootNodeFactory;
		}

		public void SetConfigurationRootNodeFactory(ICreationPolicy<IConfigurationRootNode> configurationRootNodeFactory)
		{
			_configurationRootNodeFactory = configurationRootNodeFactory;
		}

		private ICreationPolicy<IAuditArchiveRootNode> GetAuditArchiveRootNodeFactory()
		{
			return _auditArchiveRootNodeFactory;
		}

		public void SetAuditArchiveRootNodeFactory(ICreationPolicy<IAuditArchiveRootNode> auditArchiveRootNodeFactory)
		{
			_auditArchiveRootNodeFactory = auditArchiveRootNodeFactory;
		}

		public IRootNode GetRootNode()
		{
			return _rootNode;
		}

		public void SetRootNode(IRootNode rootNode)
		{
			_rootNode = rootNode;
		}

		public IConfigurationRootNode GetConfigurationRootNode()
		{
			return _configurationRootNode;
		}

		/// <summary>
		/// Takes the node lock so the copy is never made while InitializeNodes is replacing the
		/// node. Before the first InitializeNodes the field is null, and this call throws
		/// NullReferenceException.
		/// </summary>
		public IManagedObjectNode CreateManagedObjectNodeCopy()
		{
			using (new AutoLock(_nodesLock))
				return new ManagedObjectNode2(_managedObjectNode.ShallowCopy(), true);
		}

		public IConfigServer GetConfigServer()
		{
			return _configServer;
		}

		public void SetConfigServer(IConfigServer configServer)
		{
			_configServer = configServer;
		}

		public IConfigSubscriptionsMgr GetConfigSubscriptionsManager()
		{
			return _configSubscriptionsManager;
		}

		public void SetConfigSubscriptionsManager(IConfigSubscriptionsMgr configSubscriptionsManager)
		{
			_configSubscriptionsManager = configSubscriptionsManager;
		}

		public IHostConfigurationManager<HostItemKey, InstanceConfiguration> GetHostConfigurationManager()
		{
			return _hostConfigurationManager;
		}

		public void SetHostConfigurationManager(IHostConfigurationManager<HostItemKey, InstanceConfiguration> hostConfigurationManager)
		{
			_hostConfigurationManager = hostConfigurationManager;
		}

		public ConcurrentDictionary<HostItemKey, IInstanceHost> GetHostInstances()
		{
			return _hostInstances;
		}

		public void SetHostInstances(ConcurrentDictionary<HostItemKey, IInstanceHost> hostInstances)
		{
			_hostInstances = hostInstances;
		}

		public IManagedObject GetManagedObject()
		{
			return _managedObject;
		}

		public void SetManagedObject(IManagedObject managedObject)
		{
			_managedObject = managedObject;
		}

		public ILicenseManager GetLicenseManager()
		{
			return _licenseManager;
		}

		public void SetLicenseManager(ILicenseManager licenseManager)
		{
			_licenseManager = licenseManager;
		}

		public ILicenseManager GetSecondaryLicenseManager()
		{
			return _secondaryLicenseManager;
		}

		public void SetSecondaryLicenseManager(ILicenseManager secondaryLicenseManager)
		{
			_secondaryLicenseManager = secondaryLicenseManager;
		}

		public HealthProviderProxy GetHealthProvider()
		{
			return _healthProvider;
		}

		public void SetHealthProvider(HealthProviderProxy healthProvider)
		{
			_healthProvider = healthProvider;
		}

		public IContextFactory<IHealthDataProvider, HostItemKey> GetHealthProviderContextFactory()
		{
			return _healthProviderContextFactory;
		}

		public void SetHealthProviderContextFactory(IContextFactory<IHealthDataProvider, HostItemKey> healthProviderContextFactory)
		{
			_healthProviderContextFactory = healthProviderContextFactory;
		}

		public IDataPathResolver GetDataPathResolver()
		{
			return _dataPathResolver;
		}

		public void SetDataPathResolver(IDataPathResolver dataPathResolver)
		{
			_dataPathResolver = dataPathResolver;
		}

		public IStatusProvider GetStatusProvider()
		{
			return _statusProvider;
		}

		public void SetStatusProvider(IStatusProvider statusProvider)
		{
			_statusProvider = statusProvider;
		}

		public IUserAgentProcessor<string> GetUserAgentProcessor()
		{
			return _userAgentProcessor;
		}

		public void SetUserAgentProcessor(IUserAgentProcessor<string> userAgentProcessor)
		{
			_userAgentProcessor = userAgentProcessor;
		}

		public DataClassificationHost GetConfigurationContext()
		{
			return _configurationContext;
		}

		public void SetConfigurationContext(DataClassificationHost configurationContext)
		{
			_configurationContext = configurationContext;
		}

		public ILockPolicy GetLockPolicy()
		{
			return _lockPolicy;
		}

		public void SetLockPolicy(ILockPolicy lockPolicy)
		{
			_lockPolicy = lockPolicy;
		}

		/// <summary>
		/// Under the node lock, creates a new configuration root, reads the managed object node by
		/// name, disposes the previous managed object node, and points the container and the nodes
		/// holder at the new root. It then does the same for the audit archive root. Each new node
		/// stays in a wrapper inside a using block and is taken out by Detach only after the steps
		/// before it have succeeded.
		/// </summary>
		public void InitializeNodes()
		{
			using (new AutoLock(_nodesLock))
			{
				using (var configurationRootNode = WrappersHelper.CreateResourceWrapper<IConfigurationRootNode>(GetConfigurationRootNodeFactory().Create()))
				using (var managedObjectNode = WrappersHelper.CreateResourceWrapper<IACNode>(configurationRootNode.Get().GetManagedObjectNode(GetManagedObject().Name), true))
				{
					((IDisposable)_managedObjectNode)?.Dispose();
					// The previous managed object node was just disposed. From here on the field
					// holds the new node, and this object owns it until the next call or
					// ReleaseNodes.
					_managedObjectNode = managedObjectNode.Detach();
					_configurationRootNodeContainer.SetTarget(configurationRootNode.Get());
					((IHolder<IConfigurationRootNode>)_nodesHolder).Set(configurationRootNode.Get());
					configurationRootNode.Detach();
				}

				using (var auditArchiveRootNode = WrappersHelper.CreateResourceWrapper<IAuditArchiveRootNode>(GetAuditArchiveRootNodeFactory().Create()))
					((IHolder<IAuditArchiveRootNode>)_nodesHolder).Set(auditArchiveRootNode.Detach());
			}
		}

		/// <summary>
		/// Disposes the current managed object node and both root wrappers. Unlike InitializeNodes,
		/// it does not take the node lock.
		/// </summary>
		public void ReleaseNodes()
		{
			((IDisposable)_managedObjectNode)?.Dispose();
			_configurationRootNodeContainer?.Dispose();
			_configurationRootNode?.Dispose();
		}
	}
}

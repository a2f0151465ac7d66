/*
 * Runs the host's background work on one shared timer scheduler through five task managers.
 * Startup schedules a one-shot initialization task. That task builds the service container and
 * command host, synchronizes configurations, and then starts periodic tasks: configuration
 * synchronization every 10 s, collection scheduling every 10 s and collector status updates every
 * 30 s. Synchronization, incoming commands and the scheduling check each queue per-container
 * default data collection tasks, whose start and finish handlers write health records and push
 * collector statuses to the config server. The lazily built ServiceContainer and three concurrent
 * container-id sets are shared with the task services, the synchronizer and the collection task
 * manager. Stopping closes the host, unschedules everything, waits for running tasks and stops the
 * wrapped core manager on a separate thread.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;

using Common.Logging;

using Ellavan.AuditCore;
using Ellavan.Common.DataPathResolver;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Collections;
using Ellavan.Spa.Common.Configurations;
using Ellavan.Spa.Common.ContextProvider;
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Common.Core.Configurations;
using Ellavan.Spa.Common.Core.Configurations.Interfaces;
using Ellavan.Spa.Common.Core.Configurations.Interfaces.Nodes;
using Ellavan.Spa.Common.Core.Configurations.Nodes;
using Ellavan.Spa.Common.Core.Health;
using Ellavan.Spa.Common.Core.License;
using Ellavan.Spa.Common.Core.Logging;
using Ellavan.Spa.Common.Core.Storage;
using Ellavan.Spa.Common.Core.Tasks;
using Ellavan.Spa.Common.Data;
using Ellavan.Spa.Common.Holder;
using Ellavan.Spa.Common.Storage;
using Ellavan.Spa.Common.Wrappers;
using Ellavan.Spa.Core;
using Ellavan.Spa.Core.Common.Configurations.Nodes;
using Ellavan.Spa.Core.Configurations;
using Ellavan.Spa.Core.Configurations.Interfaces.Nodes.AuditedSystems;
using Ellavan.Spa.Core.Logging;
using Ellavan.Spa.Services.SpaServiceHost.Services;

using CollectionTaskStatus = Ellavan.Spa.Common.Core.Tasks.TaskStatus;
using CommonHostConfigurationHelper = Ellavan.Spa.Common.Core.Configurations.HostConfigurationHelper;
using CoreBackgroundTaskManager = Ellavan.Spa.Common.Core.Tasks.BackgroundTaskManager;
using HostConfigurationHelper = Ellavan.Spa.Services.SpaServiceHost.Configurations.HostConfigurationHelper;
using ICoreBackgroundTaskManager = Ellavan.Spa.Common.Core.Tasks.IBackgroundTaskManager;
using ServiceTaskStatus = Ellavan.Spa.Services.Interfaces.TaskStatus;
using SpaTask = Ellavan.Spa.Common.Task;
using ManagedObjectNode2 = Ellavan.Spa.Core.Common.Configurations.Nodes.ManagedObjectNode2;
using ProductConfigurationHelper = Ellavan.Spa.Core.ProductConfigurationHelper;

namespace Ellavan.Spa.Services.SpaServiceHost.Tasks
{
	/// <summary>
	/// Inherits the core task manager for its start and stop lifecycle. It also holds a second core
	/// manager passed in through the constructor, which InitializeHost starts last and StopTaskCore
	/// stops on its own thread.
	/// </summary>
	internal sealed class BackgroundTaskManager : CoreBackgroundTaskManager, IBackgroundTaskManager, ICoreBackgroundTaskManager, IDisposable
	{
		private static readonly ILog Logger = LogManager.GetCurrentClassLogger();
		/// <summary>
		/// The wrapped core manager. Unlike three of the other dependencies, the constructor stores
		/// it without a null check.
		/// </summary>
		private readonly ICoreBackgroundTaskManager backgroundTaskManager;
		private readonly ICreationPolicy<IInitializationData> initializationDataResource;
		/// <summary>
		/// Receives common unexpected errors raised before the service container exists, so that
		/// logging an early failure never forces the container to be built.
		/// </summary>
		private readonly IDataSetWriter<LogEventInfo> suspendedLogWriter;
		private readonly ICreationPolicy<ITimerTaskScheduler> defaultTimerTaskScheduler;
		private readonly ICreationPolicy<HealthProviderProxy> healthProviderResource;
		/// <summary>
		/// Built on the first Get by CreateServiceContainer under its own lock. Almost every method
		/// reaches services through it, so the first caller pays for creation, and a creation
		/// failure surfaces in whichever task made that call.
		/// </summary>
		private readonly LazyWrapper<ServiceContainer> resources;
		/// <summary>
		/// Null until the first InitializeHost. After that the same host is reused across
		/// initialization retries, which is why Stop and Dispose use the null-conditional call.
		/// </summary>
		private TaskServiceHost taskServiceHost;
		private readonly SimpleTaskManager<BackgroundTaskManager> initializationTaskManager;
		private readonly SimpleTaskManager<BackgroundTaskManager> collectorStatusTaskManager;
		private readonly SimpleTaskManager<BackgroundTaskManager> schedulingTaskManager;
		private readonly SynchronizeTaskManager synchronizeTaskManager;
		private readonly DefaultDataCollectionTaskManager<string> defaultDataCollectionTaskManager;
		/// <summary>
		/// Counts initialization failures. It is only ever incremented, so once it reaches
		/// maxErrorCount every later retry uses the long delay.
		/// </summary>
		private int errorCount;
		/// <summary>
		/// Set in StopTaskCore's finally block so that a second stop returns at once. It is
		/// volatile so that a stop running on another thread sees the flag.
		/// </summary>
		private volatile bool stopped;
		/// <summary>
		/// Report schedule per container id. ApplyReportConfigurations rebuilds it, the scheduling
		/// pass advances StartCollectionTime, and every access that reads or changes the set of
		/// keys takes parametersLock.
		/// </summary>
		private readonly IDictionary<string, DefaultDataCollectionParameters> defaultDataCollectionParameters =
			new Dictionary<string, DefaultDataCollectionParameters>();
		/// <summary>
		/// This set and the next two are handed by reference to the collection task manager, each
		/// TaskService and the synchronizer. This class only reads notifiedContainerIds and
		/// activeContainerIds, in ScheduleContainerCollectionIfNeeded and
		/// ScheduleActiveContainersCollection.
		/// </summary>
		private readonly ConcurrentSet<string> notifiedContainerIds = new ConcurrentSet<string>();
		private readonly ConcurrentSet<string> activeContainerIds = new ConcurrentSet<string>();
		private readonly ConcurrentSet<HostItemKey> suppressedContainerKeys = new ConcurrentSet<HostItemKey>();
		/// <summary>
		/// Guards defaultDataCollectionParameters. OnSchedulingExecuted works on a copy taken under
		/// this lock so that per-container checks do not hold it.
		/// </summary>
		private readonly ILockPolicy parametersLock = new MonitorResourceLock();
		/// <summary>
		/// Shared by every ConfigServerAccountCache that ExecuteSynchronization creates, so caches
		/// from overlapping synchronizations serialize on one lock.
		/// </summary>
		private readonly ILockPolicy accountCacheLock = new MonitorResourceLock();
		/// <summary>
		/// Serializes UpdateHealthStatus. The method clears and refills a HealthUpdateTask's Items,
		/// and the collector status loop reuses one task for all containers.
		/// </summary>
		private readonly ILockPolicy healthStatusLock = new MonitorResourceLock();
		private readonly ILockPolicy statusNodesLock = new MonitorResourceLock();
		private readonly TimeSpan collectorStatusUpdateInterval = TimeSpan.FromSeconds(30);
		private readonly TimeSpan synchronizationInterval = TimeSpan.FromSeconds(10);
		/// <summary>
		/// With retryDelay and longRetryDelay this gives the following: the first three
		/// initialization failures (errorCount 0, 1, 2) retry after 30 s, and the fourth and later
		/// failures retry after 30 minutes and are also logged as unexpected errors.
		/// </summary>
		private readonly int maxErrorCount = 3;
		private readonly TimeSpan retryDelay = TimeSpan.FromSeconds(30);
		private readonly TimeSpan longRetryDelay = TimeSpan.FromMinutes(30);
		/// <summary>
		/// Longest time InitializeHost blocks while waiting for the first configuration
		/// synchronization.
		/// </summary>
		private readonly TimeSpan synchronizationWaitTimeout = TimeSpan.FromMinutes(10);

		/// <summary>
		/// Only wires the task managers and their event handlers; nothing is scheduled until
		/// StartTaskCore runs. All managers share the one timer scheduler, and each is given its
		/// own threading model from GetThreadingModel. Throws ArgumentNullException for a null
		/// initialization data resource, suspended log writer or timer scheduler.
		/// </summary>
		public BackgroundTaskManager(
			ICoreBackgroundTaskManager backgroundTaskManager,
			ICreationPolicy<IInitializationData> initializationDataResource,
			IDataSetWriter<LogEventInfo> suspendedLogWriter,
			ICreationPolicy<ITimerTaskScheduler> defaultTimerTaskScheduler,
			CancellationToken cancellationToken)
			: base(cancellationToken)
		{
			if (initializationDataResource == null)
			{
				throw new ArgumentNullException(nameof(initializationDataResource));
			}

			if (suspendedLogWriter == null)
			{
				throw new ArgumentNullException(nameof(suspendedLogWriter));
			}

			if (defaultTimerTaskScheduler == null)
			{
				throw new ArgumentNullException(nameof(defaultTimerTaskScheduler));
			}

			this.initializationDataResource = initializationDataResource;
			this.suspendedLogWriter = suspendedLogWriter;
			this.defaultTimerTaskScheduler = defaultTimerTaskScheduler;
			this.backgroundTaskManager = backgroundTaskManager;
			// Resolves the common health provider only when the synchronize task asks for it, so
			// building this object does not create the service container.
			healthProviderResource = new CreationPolicyAdapter<HealthProviderProxy>(new Func<HealthProviderProxy>(GetHealthProvider));
			resources = new LazyWrapper<ServiceContainer>(CreateServiceContainer, new MonitorResourceLock());

			initializationTaskManager = new SimpleTaskManager<BackgroundTaskManager>(
				defaultTimerTaskScheduler,
				GetThreadingModel(),
				Logger);
			initializationTaskManager.TaskExecuted += OnInitializationExecuted;
			initializationTaskManager.TaskError += OnInitializationError;
			initializationTaskManager.TaskCanceled += OnInitializationCanceled;

			collectorStatusTaskManager = new SimpleTaskManager<BackgroundTaskManager>(
				defaultTimerTaskScheduler,
				GetThreadingModel(),
				Logger);
			collectorStatusTaskManager.TaskExecuted += OnCollectorStatusUpdateExecuted;
			collectorStatusTaskManager.TaskError += OnCollectorStatusUpdateError;
			collectorStatusTaskManager.TaskCanceled += OnCollectorStatusUpdateCanceled;

			schedulingTaskManager = new SimpleTaskManager<BackgroundTaskManager>(
				defaultTimerTaskScheduler,
				GetThreadingModel(),
				Logger);
			schedulingTaskManager.TaskExecuted += OnSchedulingExecuted;
			schedulingTaskManager.TaskError += OnSchedulingError;
			schedulingTaskManager.TaskCanceled += OnSchedulingCanceled;

			synchronizeTaskManager = new SynchronizeTaskManager(
				defaultTimerTaskScheduler,
				GetThreadingModel(),
				Logger);
			synchronizeTaskManager.TaskCanceled += OnSynchronizationCanceled;
			synchronizeTaskManager.TaskError += OnSynchronizationError;

			// The collection task manager gets the same three container sets and the synchronize
			// manager. That lets it coordinate collections with synchronization, and its timeout
			// event is logged by OnSynchronizeTaskTimeoutReached.
			defaultDataCollectionTaskManager = new HostDefaultDataCollectionTaskManager(
				notifiedContainerIds,
				activeContainerIds,
				suppressedContainerKeys,
				defaultTimerTaskScheduler,
				GetThreadingModel(),
				synchronizeTaskManager,
				Logger);
			defaultDataCollectionTaskManager.TaskCanceled += OnDefaultDataCollectionCanceled;
			defaultDataCollectionTaskManager.TaskError += OnDefaultDataCollectionError;
			// Starting and Finished drive the health records and status pushes around each
			// collection run. Error and Canceled only log.
			defaultDataCollectionTaskManager.TaskStarting += OnDefaultDataCollectionStarting;
			defaultDataCollectionTaskManager.TaskFinished += OnDefaultDataCollectionFinished;
			defaultDataCollectionTaskManager.SynchronizeTaskTimeoutReached += OnSynchronizeTaskTimeoutReached;
		}

		/// <summary>
		/// Raised for a manual collection command before that collection is scheduled. The argument
		/// carries the container id parsed as a Guid.
		/// </summary>
		public event EventHandler<ContainerIdEventArgs> ManualDefaultDataCollectionTriggered;

		/// <summary>
		/// Reading this property builds the service container if it does not exist yet.
		/// </summary>
		public ContainerLogWriterFactory ContainerLogWriterFactory => resources.Get().GetLogWriterFactory();

		/// <summary>
		/// Queues one collection run for a container. The container and common health providers are
		/// resolved lazily at run time through adapters. The task receives both
		/// ExecuteDefaultDataCollection and ExecuteSynchronization as its actions. The returned
		/// task reference is released at once because this method never waits for the run.
		/// </summary>
		public void ScheduleDefaultDataCollectionTask(
			TimeSpan delay,
			string containerId,
			CancellationToken cancellationToken,
			bool forceStart)
		{
			Logger.InfoFormat(
				CultureInfo.InvariantCulture,
				"Schedule default data collection task in {0} for container {1}",
				new object[]
				{
					delay,
					containerId
				});

			CreationPolicyAdapter<HealthProviderProxy> containerHealthProviderResource =
				new CreationPolicyAdapter<HealthProviderProxy>(new Func<HealthProviderProxy>(() => GetHealthProvider(containerId)));

			CreationPolicyAdapter<HealthProviderProxy> commonHealthProviderResource =
				new CreationPolicyAdapter<HealthProviderProxy>(new Func<HealthProviderProxy>(GetHealthProvider));

			DefaultDataCollectionTaskParameters<string> taskParameters =
				new DefaultDataCollectionTaskParameters<string>(
					new DefaultDataCollectionTaskAction<string>(ExecuteDefaultDataCollection),
					new SynchronizationTaskAction(ExecuteSynchronization),
					containerHealthProviderResource,
					commonHealthProviderResource,
					new Func<TimeSpan>(GetTrialPeriodOverDelay),
					containerId,
					forceStart,
					false);

			defaultDataCollectionTaskManager.ScheduleTask(
				delay,
				taskParameters,
				cancellationToken).Release();
		}

		/// <summary>
		/// Fixed one-hour delay that the collection task manager reads through a Func when a trial
		/// period is over.
		/// </summary>
		private static TimeSpan GetTrialPeriodOverDelay()
		{
			return TimeSpan.FromHours(1);
		}

		/// <summary>
		/// Runs one collection for a container. It opens the configuration root node, wraps the
		/// common settings node and the container's managed object node, builds a one-off
		/// TaskService and returns that service's result. The nested try/finally blocks dispose
		/// both node wrappers even when the TaskService constructor throws. The using on the root
		/// node disposes it last.
		/// </summary>
		private DefaultDataCollectionTaskResult ExecuteDefaultDataCollection(
			IHealthDataProvider healthProvider,
			string containerId,
			Reference<bool> reloadConfiguration,
			CancellationToken cancellationToken,
			bool manuallyTriggered,
			bool forceStart)
		{
			Logger.DebugFormat(
				CultureInfo.InvariantCulture,
				"[{0}] Default data collection task started",
				new object[]
				{
					containerId
				});

			using (IConfigurationRootNode node = resources.Get().GetConfigurationRootNode())
			{
				CommonSettingsNode2 commonSettingsNode = new CommonSettingsNode2(node.GetCommonSettingsNode(), true);

				try
				{
					ManagedObjectNode2 managedObjectNode = new ManagedObjectNode2(node.GetManagedObjectNode(containerId), true);

					try
					{
						using (TaskService taskService = new TaskService(
							containerId,
							managedObjectNode,
							resources.Get().GetDataPathResolver(),
							resources.Get().GetHostConfigurationManager(),
							CreateConfigurationManager(),
							resources.Get().GetLicenseManager(),
							healthProvider,
							new ContextStorageDecorator<string, LogEventLevel>(resources.Get().GetContextStorage(), containerId),
							resources.Get().GetContextProvider(),
							resources.Get().GetItemLevelsProvider(),
							new Func<Dictionary<HostItemKey, HashSet<LogEventLevel>>>(() => GetItemLevels(containerId)),
							new Func<HostItemKey, IHealthDataProvider>(GetHealthProvider),
							notifiedContainerIds,
							suppressedContainerKeys,
							defaultTimerTaskScheduler,
							GetThreadingModel(),
							CancellationToken,
							resources.Get().GetPingConfiguration()))
						{
							// While collection runs, this pushes a status with no last collection
							// time, so the config server receives a plain CollectorStatus instead
							// of the default data collection variant.
							taskService.OnDefaultDataCollectionStarted +=
								(sender, args) => UpdateHealthStatus(CreateHealthUpdateTask(), containerId, null);
							return taskService.ExecuteDefaultDataCollectionTask(manuallyTriggered);
						}
					}
					finally
					{
						managedObjectNode.Dispose();
					}
				}
				finally
				{
					commonSettingsNode.Dispose();
				}
			}
		}

		/// <summary>
		/// The container's log writer is refreshed first so that the start record goes to the
		/// current writer. Then the start event is appended, the status is set to Running with an
		/// empty level set, and finally the provider is reset.
		/// </summary>
		private void OnDefaultDataCollectionStarting(object sender, DefaultDataCollectionTaskEventArgs<string> e)
		{
			resources.Get().GetLogWriterFactory().RefreshLogWriter(e.Context);

			HealthProviderProxy healthProvider = e.HealthProvider;
			healthProvider.AppendRecord(HostEventsHelper.GetCollectionStartEvent());
			healthProvider.SetDefaultDataCollectionTaskStatus(CollectionTaskStatus.Running, new HashSet<LogEventLevel>());
			healthProvider.Reset();
		}

		/// <summary>
		/// Cancelled runs get no completion record. A null result is not treated as cancelled and
		/// produces the error completion event. Each health write is wrapped so that a failure
		/// cannot skip the status push. The push sends the current UTC time as the last collection
		/// time.
		/// </summary>
		private void OnDefaultDataCollectionFinished(object sender, DefaultDataCollectionTaskFinishEventArgs<string> e)
		{
			HealthProviderProxy healthProvider = e.HealthProvider;
			DefaultDataCollectionTaskResult result = e.Result;

			if (result == null || !result.IsCanceled)
			{
				ActionHelper.ExecuteNoThrowAction(
					() => healthProvider.AppendRecord(GetCollectionCompleteEvent(result, healthProvider)),
					"Error during adding collection complete event",
					Logger);
			}

			ActionHelper.ExecuteNoThrowAction(
				() => healthProvider.SetDefaultDataCollectionTaskStatus(
					CollectionTaskStatus.Completed,
					GetCompletedLogLevels(healthProvider)),
				"Error during setting default data collection task status",
				Logger);

			// Queues another run right away if the container is still active and not yet notified.
			ScheduleContainerCollectionIfNeeded(e.Context);
			UpdateHealthStatus(CreateHealthUpdateTask(), e.Context, DateTime.UtcNow);
		}

		/// <summary>
		/// Builds the level set passed with the Completed status. No errors and no warnings gives
		/// every LogEventLevel. Only warnings gives {Error, Exception}. Only errors gives
		/// {Warning}. Both errors and warnings give an empty set.
		/// </summary>
		private static HashSet<LogEventLevel> GetCompletedLogLevels(HealthProviderProxy healthProvider)
		{
			HashSet<LogEventLevel> logEventLevels = new HashSet<LogEventLevel>();

			if (!healthProvider.HasErrors && !healthProvider.HasWarnings)
			{
				CollectionExtensions.Assign<LogEventLevel>(logEventLevels, EnumExtensions.GetValues<LogEventLevel>());
			}
			else
			{
				if (!healthProvider.HasErrors)
				{
					logEventLevels.Add(LogEventLevel.Error);
					logEventLevels.Add(LogEventLevel.Exception);
				}

				if (!healthProvider.HasWarnings)
				{
					logEventLevels.Add(LogEventLevel.Warning);
				}
			}

			return logEventLevels;
		}

		/// <summary>
		/// Error wins if the provider has errors, the result is null, or the result reported Error
		/// or Exception. Otherwise the event is success when neither the provider nor the result
		/// has a warning, and warning in every other case. The null test comes before any
		/// ReportedLogLevels access.
		/// </summary>
		private static LogEventInfo GetCollectionCompleteEvent(DefaultDataCollectionTaskResult result, HealthProviderProxy healthProvider)
		{
			if (healthProvider.HasErrors
				|| result == null
				|| result.ReportedLogLevels.Contains(LogEventLevel.Error)
				|| result.ReportedLogLevels.Contains(LogEventLevel.Exception))
			{
				return HostEventsHelper.GetCollectionCompleteErrorEvent();
			}

			if (!healthProvider.HasWarnings && !result.ReportedLogLevels.Contains(LogEventLevel.Warning))
			{
				return HostEventsHelper.GetCollectionCompleteSuccessEvent();
			}

			return HostEventsHelper.GetCollectionCompleteWarningEvent();
		}

		/// <summary>
		/// e.Context.Context is the container id, so the failure is recorded on that container's
		/// health provider and not on the common one.
		/// </summary>
		private void OnDefaultDataCollectionError(
			object sender,
			TaskErrorEventArgs<DefaultDataCollectionTaskParameters<string>> e)
		{
			Logger.Error("Error during default data collection");
			string containerId = e.Context.Context;
			HandleUnexpectedError(e.GetException(), containerId);
		}

		private void OnDefaultDataCollectionCanceled(
			object sender,
			TaskCanceledEventArgs<DefaultDataCollectionTaskParameters<string>> e)
		{
			LogUtils.LogOperationCanceled(
				Logger,
				string.Format(
					CultureInfo.InvariantCulture,
					"Default data collection for {0}",
					e.Context.Context));
		}

		/// <summary>
		/// Casts the provider to a data set writer before logging the incomplete synchronization
		/// event, so the provider must implement that interface or the cast throws
		/// InvalidCastException.
		/// </summary>
		private static void OnSynchronizeTaskTimeoutReached(object sender, SynchronizeTaskTimeoutReachedEventArgs e)
		{
			LogUtils.LogEvent((IDataSetWriter<LogEventInfo>)e.HealthProvider, HostEventsHelper.GetIncompleteSyncTaskEvent());
		}

		private static void OnSchedulingCanceled(object sender, EventArgs e)
		{
			LogUtils.LogOperationCanceled(Logger, "Synchronization task");
		}

		/// <summary>
		/// A failure of the whole scheduling pass is recorded on the common health provider.
		/// Per-container failures inside the pass go to HandleContainerSchedulingError instead.
		/// </summary>
		private void OnSchedulingError(object sender, ErrorEventArgs e)
		{
			Logger.Error("Error during default data collection scheduling", e.GetException());

			HandleUnexpectedError(e.GetException());
		}

		/// <summary>
		/// Runs every 10 s. Only containers known to the host configuration manager are checked, so
		/// a report configuration for any other container never triggers a run here. Report
		/// configurations are applied before the copy is taken so that the check sees the latest
		/// delivery times and periods.
		/// </summary>
		private void OnSchedulingExecuted(object sender, SimpleTaskManagerRunEventArgs<BackgroundTaskManager> e)
		{
			Logger.Debug("Default data collection scheduling started");

			IEnumerable<SpaServiceConfiguration> items = resources.Get().GetHostConfigurationManager().GetItems();
			HashSet<string> containerIdsSet =
				items.Select(configuration => configuration.Key.ContainerId).ToHashSet();

			UpdateReportConfigurations();
			// A shallow copy. Its values are the same parameter objects as in the live dictionary,
			// so HasNewDataCollectionTime changes them in place.
			Dictionary<string, DefaultDataCollectionParameters> parametersSnapshot =
				Utils.ExecuteWithLock(
					parametersLock,
					() => new Dictionary<string, DefaultDataCollectionParameters>(defaultDataCollectionParameters));

			foreach (string containerId in containerIdsSet)
			{
				// Each container is checked in a no-throw wrapper whose handler logs to that
				// container, so one failing container does not end the loop for the rest.
				ActionHelper.ExecuteNoThrowAction(
					() =>
					{
						if (HasNewDataCollectionTime(containerId, parametersSnapshot))
						{
							Logger.InfoFormat(
								CultureInfo.InvariantCulture,
								"[{0}] Default data collection task forced to start",
								new object[]
								{
									containerId
								});

							ScheduleDefaultDataCollectionTask(
								TimeSpan.Zero,
								containerId,
								CancellationToken,
								false);
						}
					},
					exception => HandleContainerSchedulingError(exception, containerId),
					new[] { typeof(OperationCanceledException) });
			}

			// Writes the start times from the copy back into entries that still exist under the
			// lock. Containers removed in the meantime are skipped.
			UpdateStartCollectionTimes(parametersSnapshot);
			Logger.Debug("Default data collection scheduling completed");
		}

		/// <summary>
		/// Reads every managed object's report configuration from a fresh configuration root node
		/// and merges it into defaultDataCollectionParameters.
		/// </summary>
		private void UpdateReportConfigurations()
		{
			using (IConfigurationRootNode configurationNode = resources.Get().GetConfigurationRootNode())
			{
				IDictionary<string, ReportConfiguration> reportConfigurations =
					CommonHostConfigurationHelper.GetManagedObjectReportConfigurations(configurationNode);

				ApplyReportConfigurations(reportConfigurations);
			}
		}

		/// <summary>
		/// Copies StartCollectionTime for each key in parametersSet into the live dictionary under
		/// parametersLock. Keys that are no longer present are ignored.
		/// </summary>
		private void UpdateStartCollectionTimes(IDictionary<string, DefaultDataCollectionParameters> parametersSet)
		{
			using (AutoLock autoLock = new AutoLock(parametersLock))
			{
				foreach (KeyValuePair<string, DefaultDataCollectionParameters> parameters in parametersSet)
				{
					DefaultDataCollectionParameters value =
						DictionaryExtensions.TryGetValue<string, DefaultDataCollectionParameters>(
							defaultDataCollectionParameters,
							parameters.Key,
							null);

					if (value != null)
					{
						value.StartCollectionTime =
							parameters.Value.StartCollectionTime;
					}
				}
			}
		}

		/// <summary>
		/// Computes the next slot from now and the next slot from the stored start, both from the
		/// same first start and period. When the now-based slot is equal to or later than the
		/// stored one, the stored start is replaced by the now-based slot and the method returns
		/// true. A container with no parameters, meaning no report configuration, always returns
		/// false.
		/// </summary>
		private static bool HasNewDataCollectionTime(
			string containerId,
			IDictionary<string, DefaultDataCollectionParameters> newReportConfigurations)
		{
			Logger.TraceFormat(
				CultureInfo.InvariantCulture,
				"[{0}] Checking if data collection time changed",
				new object[]
				{
					containerId
				});

			DefaultDataCollectionParameters parameters =
				DictionaryExtensions.TryGetValue<string, DefaultDataCollectionParameters>(newReportConfigurations, containerId, null);

			if (parameters != null)
			{
				DateTime utcNow = DateTime.UtcNow;
				DateTime newStartCollectionTime =
					ScheduleUtils.GetNextDataCollectionTime(
						utcNow,
						parameters.FirstStartCollectionTime,
						parameters.ReportConfiguration.Period);

				DateTime nextDataCollectionTime = ScheduleUtils
					.GetNextDataCollectionTime(
						parameters.StartCollectionTime,
						parameters.FirstStartCollectionTime,
						parameters.ReportConfiguration.Period);

				if (TimeUtils.Compare(newStartCollectionTime, nextDataCollectionTime) >= 0)
				{
					Logger.TraceFormat(
						CultureInfo.InvariantCulture,
						"[{0}] New data collection time is set. Schedule task: {1}, next timestamp {2}",
						new object[]
						{
							containerId,
							parameters.StartCollectionTime,
							newStartCollectionTime
						});

					parameters.StartCollectionTime = newStartCollectionTime;
					return true;
				}

				Logger.TraceFormat(
					CultureInfo.InvariantCulture,
					"[{0}] New data collection time is not set: {1}, current {2}",
					new object[]
					{
						containerId,
						utcNow,
						parameters.StartCollectionTime
					});
			}
			else
			{
				Logger.TraceFormat(
					CultureInfo.InvariantCulture,
					"[{0}] The container doesn't need default data collection",
					new object[]
					{
						containerId
					});
			}

			return false;
		}

		/// <summary>
		/// Writes the error to the log and also records it on the container's own health provider.
		/// </summary>
		private void HandleContainerSchedulingError(Exception exception, string containerId)
		{
			Logger.Error(
				string.Format(
					CultureInfo.InvariantCulture,
					"[{0}] Error during default data collection scheduling",
					containerId),
				exception);

			HandleUnexpectedError(exception, containerId);
		}

		/// <summary>
		/// Periodic task. GetSchedulingPeriod is passed as a Func, so the period is read from the
		/// method and not fixed at scheduling time.
		/// </summary>
		private void ScheduleDataCollectionScheduling(TimeSpan delay)
		{
			schedulingTaskManager.SchedulePeriodicTask(
				delay,
				this,
				new Func<TimeSpan>(GetSchedulingPeriod),
				CancellationToken);
		}

		private static TimeSpan GetSchedulingPeriod()
		{
			return TimeSpan.FromSeconds(10);
		}

		/// <summary>
		/// Merges report configurations under parametersLock. Containers no longer configured are
		/// removed. New ones get a first start computed from now and the delivery time. Existing
		/// ones always have their recipients replaced, and their schedule is reset only when the
		/// delivery time or period changed. When neither changed, their StartCollectionTime is kept
		/// so that a pending slot is not lost.
		/// </summary>
		private void ApplyReportConfigurations(IDictionary<string, ReportConfiguration> newReportConfigurations)
		{
			DateTime now = DateTime.UtcNow;

			using (AutoLock autoLock = new AutoLock(parametersLock))
			{
				// The predicate receives the dictionary key, which is tested against the new
				// configuration's keys.
				DictionaryExtensions.RemoveWhere<string, DefaultDataCollectionParameters>(
					defaultDataCollectionParameters,
					data => !newReportConfigurations.ContainsKey(data));

				foreach (KeyValuePair<string, ReportConfiguration> reportConfiguration in newReportConfigurations)
				{
					Logger.TraceFormat(
						CultureInfo.InvariantCulture,
						"[{0}] Checking new configuration with {1} time and {2} period",
						new object[]
						{
							reportConfiguration.Key,
							reportConfiguration.Value.DeliveryTime,
							reportConfiguration.Value.Period
						});

					DefaultDataCollectionParameters parameters =
						DictionaryExtensions.TryGetValue<string, DefaultDataCollectionParameters>(
							defaultDataCollectionParameters,
							reportConfiguration.Key,
							null);

					if (parameters == null)
					{
						DefaultDataCollectionParameters dataCollectionParameters =
							new DefaultDataCollectionParameters(
								reportConfiguration.Value,
								ScheduleUtils.GetFirstDataCollectionTime(
									now,
									reportConfiguration.Value.DeliveryTime));

						Logger.TraceFormat(
							CultureInfo.InvariantCulture,
							"[{0}] New collection parameters, schedule job in {1}",
							new object[]
							{
								reportConfiguration.Key,
								dataCollectionParameters.StartCollectionTime
							});

						defaultDataCollectionParameters.Add(
							reportConfiguration.Key,
							dataCollectionParameters);
					}
					else
					{
						CollectionExtensions.Assign<KeyValuePair<Guid, Recipient>>(
							parameters.ReportConfiguration.Recipients,
							reportConfiguration.Value.Recipients);

						// A change in either value resets both FirstStartCollectionTime and
						// StartCollectionTime to the same newly computed first time, so the next
						// check counts from the new schedule.
						if (parameters.ReportConfiguration.DeliveryTime != reportConfiguration.Value.DeliveryTime
							|| parameters.ReportConfiguration.Period != reportConfiguration.Value.Period)
						{
							DateTime newFirstStartCollectionTime =
								ScheduleUtils.GetFirstDataCollectionTime(
									now,
									reportConfiguration.Value.DeliveryTime);

							Logger.TraceFormat(
								CultureInfo.InvariantCulture,
								"[{0}] Third party managed object connection configuration has been changed, schedule job in {1}",
								new object[]
								{
									reportConfiguration.Key,
									newFirstStartCollectionTime
								});

							parameters.ReportConfiguration.DeliveryTime =
								reportConfiguration.Value.DeliveryTime;

							parameters.ReportConfiguration.Period =
								reportConfiguration.Value.Period;

							parameters.FirstStartCollectionTime = newFirstStartCollectionTime;
							parameters.StartCollectionTime = newFirstStartCollectionTime;
						}
					}
				}
			}
		}

		/// <summary>
		/// Handles subscription commands from the TaskServiceHost. Only nodes of the managed
		/// objects data collection command type are processed, and the node name is taken as the
		/// container id. The event is raised before the run is scheduled with forceStart true and
		/// no delay.
		/// </summary>
		private void OnCommandReceived(object sender, CommandEventArgs e)
		{
			if (e.Node == null)
			{
				return;
			}

			if (e.Node.NodeType != CommandsRoot.ManagedObjectsDataCollectionCommand.AuditSystem.Command.NodeType)
			{
				return;
			}

			string containerId = e.Node.Name;

			Logger.InfoFormat(
				CultureInfo.InvariantCulture,
				"Command received for {0}",
				new object[]
				{
					containerId
				});

			ActionHelper.ExecuteNoThrowAction(
				() =>
				{
					// The handler is copied to a local before the null check so that an
					// unsubscribe between the check and the call cannot cause a null invocation.
					EventHandler<ContainerIdEventArgs> handler = ManualDefaultDataCollectionTriggered;

					if (handler != null)
					{
						// new Guid throws FormatException for a name that is not a Guid. The
						// surrounding no-throw wrapper logs that, and the collection below is
						// still scheduled.
						handler(this, new ContainerIdEventArgs(new Guid(containerId)));
					}
				},
				"Error during triggering manual data collection for " + containerId + " container",
				Logger);

			ActionHelper.ExecuteNoThrowAction(
				() => ScheduleDefaultDataCollectionTask(
					TimeSpan.Zero,
					containerId,
					CancellationToken,
					true),
				exception => HandleContainerSchedulingError(exception, containerId),
				new[] { typeof(OperationCanceledException) });
		}

		/// <summary>
		/// Common host health provider. This overload and the two below it each build the service
		/// container on first use.
		/// </summary>
		private HealthProviderProxy GetHealthProvider()
		{
			return resources.Get().GetHealthProvider();
		}

		/// <summary>
		/// Health provider of a whole container, supplied by the log writer factory.
		/// </summary>
		private HealthProviderProxy GetHealthProvider(string containerId)
		{
			return resources.Get().GetLogWriterFactory().GetHealthProvider(containerId);
		}

		/// <summary>
		/// Health provider of a single host item, supplied by the log writer factory and passed to
		/// TaskService and the synchronizer as a Func.
		/// </summary>
		private HealthProviderProxy GetHealthProvider(HostItemKey key)
		{
			return resources.Get().GetLogWriterFactory().GetHealthProvider(key);
		}

		/// <summary>
		/// Called once through the LazyWrapper. The lock policy must be set before the log writer
		/// factory is built because the factory reads it. SetRootNode runs before the factory
		/// exists, so RefreshRootNodes cannot update the factory then, and the object initializer
		/// gives it the configuration root node directly. If RootNode is null, SetRootNode changes
		/// nothing and no root nodes are created at this point.
		/// </summary>
		private ServiceContainer CreateServiceContainer()
		{
			IInitializationData initializationData = initializationDataResource.Create();

			ServiceContainer serviceContainer = new ServiceContainer(
				initializationData.UpdateConfigurationNodesLockPolicy,
				initializationData.ConfigurationRootNodeHolder,
				initializationData.ConfigurationRootNodeFactory,
				initializationData.AuditArchiveRootNodeHolder,
				initializationData.AuditArchiveRootNodeFactory);

			try
			{
				serviceContainer.SetHostConfigurationManager(initializationData.HostConfigurationManager);
				serviceContainer.SetRootNode(initializationData.RootNode);
				serviceContainer.SetConfigServer(initializationData.ConfigServerFactory.Invoke());
				serviceContainer.SetSubscriptionsManager(initializationData.SubscriptionsManagerFactory.Invoke());
				serviceContainer.SetLicenseManager(initializationData.LicenseManager);
				serviceContainer.SetLockPolicy(initializationData.HealthDataProviderLock);
				serviceContainer.SetHealthProvider(new HealthProviderProxy(initializationData.HealthProvider));

				ContainerLogWriterFactory logWriterFactory =
					new ContainerLogWriterFactory(
						initializationData.HealthDataAccessor,
						initializationData.EventLogWriter,
						GetThreadingModel(),
						serviceContainer.GetLockPolicy())
					{
						ConfigurationRootNode = serviceContainer.GetConfigurationRootNode()
					};

				serviceContainer.SetLogWriterFactory(logWriterFactory);
				serviceContainer.SetPingConfiguration(initializationData.TaskServicePingConfiguration);
				serviceContainer.SetAccountsCacheNode(initializationData.AccountsCacheNode);
				serviceContainer.SetDataPathResolver(initializationData.DataPathResolver);
				serviceContainer.SetContextProvider(initializationData.ContainerSitLogEventLevelProvider);
				serviceContainer.SetItemLevelsProvider(initializationData.ContainerItemsSitLogEventLevelsProvider);
				serviceContainer.SetContextStorage(initializationData.ContainerSitMailEventLevelStorage);

				return serviceContainer;
			}
			catch
			{
				DisposeServiceContainer(serviceContainer);
				throw;
			}
		}

		/// <summary>
		/// Starts only the initialization task. Every periodic task is scheduled from
		/// InitializeHost after it succeeds.
		/// </summary>
		protected override void StartTaskCore()
		{
			ScheduleInitialization(TimeSpan.Zero);
		}

		/// <summary>
		/// The wrapped core manager is stopped on a separate thread at the same time as this
		/// manager's own shutdown. The host is closed and every scheduled task is removed before
		/// waiting, so no new runs start. Then the tasks already running are collected and waited
		/// on for up to waitTimeout.
		/// </summary>
		protected override void StopTaskCore(TimeSpan waitTimeout)
		{
			if (stopped)
			{
				return;
			}

			System.Threading.Thread thread = new System.Threading.Thread(
				() => StopBackgroundTaskManager(waitTimeout));

			thread.Start();
			taskServiceHost?.Close();
			schedulingTaskManager.RemoveScheduledTask();
			defaultDataCollectionTaskManager.RemoveScheduledTask();
			synchronizeTaskManager.RemoveScheduledTask();
			collectorStatusTaskManager.RemoveScheduledTask();
			initializationTaskManager.RemoveScheduledTask();

			bool timeoutOccurred = false;
			List<ReferenceCountWrapper<SpaTask>> tasks = new List<ReferenceCountWrapper<SpaTask>>();

			try
			{
				tasks.AddRange(schedulingTaskManager.GetCurrentTasks());
				tasks.AddRange(defaultDataCollectionTaskManager.GetCurrentTasks());
				tasks.AddRange(collectorStatusTaskManager.GetCurrentTasks());
				tasks.AddRange(initializationTaskManager.GetCurrentTasks());
				tasks.AddRange(synchronizeTaskManager.GetCurrentTasks());

				Stopwatch stopwatch = new Stopwatch();
				stopwatch.Start();

				if (!TaskUtils.WaitAllTasks(waitTimeout, Logger, tasks))
				{
					timeoutOccurred = true;
					Logger.Warn("Scheduled tasks were not completed in time");
				}

				stopwatch.Stop();

				// The thread join gets only what is left of the timeout. With waitTimeout 60 s and
				// a 45 s wait it gets 15 s, and with a 70 s wait it gets zero and is checked
				// without blocking. The clamp keeps the join timeout from being negative.
				TimeSpan updateCollectorStateTimeout =
					stopwatch.Elapsed > waitTimeout
						? TimeSpan.Zero
						: waitTimeout - stopwatch.Elapsed;

				Logger.Info(
					string.Format(
						"Stop update status task in {0}",
						updateCollectorStateTimeout));

				if (!thread.Join(updateCollectorStateTimeout))
				{
					timeoutOccurred = true;
					Logger.Warn("Update status task could not stop in time");
				}

				// Either timeout leads to a TimeoutException. The finally block still marks the
				// manager stopped and releases every collected task reference.
				if (timeoutOccurred)
				{
					throw new TimeoutException();
				}
			}
			finally
			{
				stopped = true;
				ReferenceCountWrapperExtensions.ReleaseAll<SpaTask>(tasks);
			}
		}

		/// <summary>
		/// Runs on its own thread. Exceptions are logged and swallowed there because an unhandled
		/// exception on a plain thread would end the process.
		/// </summary>
		private void StopBackgroundTaskManager(TimeSpan waitTimeout)
		{
			try
			{
				backgroundTaskManager.Stop(waitTimeout);
			}
			catch (Exception exc)
			{
				Logger.Warn(
					string.Format(
						"Unable to stop container synchronization members: {0}",
						exc));
			}
		}

		/// <summary>
		/// Disposes the task managers and the host. The service container is disposed only if it
		/// was ever created, so Dispose never builds it. The wrapped core manager is disposed only
		/// when it implements IDisposable.
		/// </summary>
		public void Dispose()
		{
			schedulingTaskManager.Dispose();
			defaultDataCollectionTaskManager.Dispose();
			synchronizeTaskManager.Dispose();
			taskServiceHost?.Dispose();
			collectorStatusTaskManager.Dispose();
			initializationTaskManager.Dispose();

			if (resources.IsValueCreated)
			{
				DisposeServiceContainer(resources.Get());
			}

			IDisposable disposable = backgroundTaskManager as IDisposable;
			disposable?.Dispose();
		}

		/// <summary>
		/// One-shot task, not periodic. Retries come from OnInitializationError scheduling it
		/// again, and the task reference is released right away.
		/// </summary>
		private void ScheduleInitialization(TimeSpan delay)
		{
			Logger.InfoFormat(
				CultureInfo.InvariantCulture,
				"Starting {0}",
				new object[] { delay });

			initializationTaskManager.ScheduleTask(
				delay,
				this,
				CancellationToken).Release();
		}

		private static void OnInitializationCanceled(object sender, EventArgs e)
		{
			LogUtils.LogOperationCanceled(Logger, "Synchronize task processing");
		}

		/// <summary>
		/// Retries until initialization succeeds. The first three failures retry after retryDelay.
		/// From the fourth on, the wait is longRetryDelay and the error is also recorded as a
		/// common unexpected error. The check uses the count before it is incremented.
		/// </summary>
		private void OnInitializationError(object sender, ErrorEventArgs e)
		{
			Logger.Error("Error during container synchronization scheduling", e.GetException());

			TimeSpan taskDelay;

			if (errorCount < GetMaxErrorCount())
			{
				taskDelay = GetRetryDelay();
			}
			else
			{
				taskDelay = GetLongRetryDelay();
				HandleUnexpectedError(e.GetException());
			}

			errorCount++;
			ScheduleInitialization(taskDelay);
		}

		private void OnInitializationExecuted(object sender, SimpleTaskManagerRunEventArgs<BackgroundTaskManager> e)
		{
			Logger.Info("Host initialization started");

			InitializeHost();

			Logger.Info("Host initialization finished");
		}

		/// <summary>
		/// Builds the service container first so that its failures surface before the host is
		/// created. The host is created only once but opened on each attempt. Configurations are
		/// synchronized and waited on before the periodic tasks start. Each periodic task is
		/// scheduled only when its manager is empty, so a retried initialization does not schedule
		/// it twice. The wrapped core manager is started last.
		/// </summary>
		private void InitializeHost()
		{
			resources.Get();

			if (taskServiceHost == null)
			{
				taskServiceHost = new TaskServiceHost(
					resources.Get().GetSubscriptionsManager(),
					GetHealthProvider(),
					SpaCollectorNode.Name);

				taskServiceHost.CommandReceived += OnCommandReceived;
			}

			taskServiceHost.Open();
			SynchronizeConfigurations();

			if (collectorStatusTaskManager.IsEmpty)
			{
				ScheduleCollectorStatusUpdate(TimeSpan.Zero);
			}

			if (synchronizeTaskManager.IsEmpty)
			{
				ScheduleSynchronization(TimeSpan.Zero);
			}

			if (schedulingTaskManager.IsEmpty)
			{
				ScheduleDataCollectionScheduling(TimeSpan.Zero);
			}

			backgroundTaskManager.Start();
		}

		/// <summary>
		/// Schedules a periodic synchronization at once and blocks this initialization task until
		/// the synchronize manager's tasks finish, cancellation is requested, or ten minutes pass.
		/// </summary>
		private void SynchronizeConfigurations()
		{
			ScheduleSynchronization(TimeSpan.Zero);
			synchronizeTaskManager.WaitAllTasks(GetSynchronizationWaitTimeout(), CancellationToken);
		}

		/// <summary>
		/// Periodic synchronization task reporting to the common health provider, rerun at the
		/// interval returned by GetSynchronizationPeriod.
		/// </summary>
		private void ScheduleSynchronization(TimeSpan delay)
		{
			SynchronizeTaskParameters taskParameters = new SynchronizeTaskParameters(
				new SynchronizationTaskAction(ExecuteSynchronization),
				healthProviderResource,
				false,
				false);

			synchronizeTaskManager.SchedulePeriodicTask(
				delay,
				taskParameters,
				new Func<TimeSpan>(GetSynchronizationPeriod),
				CancellationToken);
		}

		private TimeSpan GetSynchronizationPeriod()
		{
			return GetSynchronizationInterval();
		}

		/// <summary>
		/// Shared by the periodic synchronization and by each collection task's parameters. Root
		/// nodes are rebuilt first so the synchronizer works on fresh configuration. After the task
		/// runs, the stale health providers of removed items are dropped, statuses of processed
		/// containers are pushed, changed containers are queued for collection, and the task is
		/// marked as not needing a restart. Active containers are queued only after the root node
		/// has been disposed.
		/// </summary>
		private void ExecuteSynchronization(
			IHealthDataProvider healthDataProvider,
			bool manuallyTriggered,
			bool forceStart,
			Reference<bool> restartTask,
			CancellationToken cancellationToken)
		{
			Logger.TraceFormat("Container configurations synchronization started", new object[0]);

			resources.Get().RefreshRootNodes();

			using (IConfigurationRootNode configurationRootNode = resources.Get().GetConfigurationRootNode())
			{
				ConfigServerAccountCache accountCache =
					new ConfigServerAccountCache(
						resources.Get().GetAccountsCacheNode(),
						accountCacheLock);

				ConfigurationManager configurationDirectoryManager = CreateConfigurationManager();

				HostConfigurationSynchronizer synchronizer =
					new HostConfigurationSynchronizer(
						resources.Get().GetHostConfigurationManager(),
						configurationDirectoryManager,
						accountCache,
						configurationRootNode,
						new HostLogEventFactory(),
						new Func<HostItemKey, IHealthDataProvider>(GetHealthProvider),
						resources.Get().GetDataPathResolver(),
						notifiedContainerIds,
						cancellationToken);

				SynchronizationTask task =
					new SynchronizationTask(
						synchronizer,
						healthDataProvider,
						cancellationToken);

				task.Execute();
				RemoveObsoleteHealthProviders(synchronizer);
				UpdateProcessedContainersStatus(synchronizer);
				ScheduleChangedContainersCollection(synchronizer);
				restartTask.Value = false;
			}

			ScheduleActiveContainersCollection();
		}

		private void OnSynchronizationError(object sender, ErrorEventArgs e)
		{
			Logger.Error("Container synchronization task failed");
			HandleUnexpectedError(e.GetException());
		}

		private static void OnSynchronizationCanceled(object sender, EventArgs e)
		{
			LogUtils.LogOperationCanceled(Logger, "Container synchronization task");
		}

		/// <summary>
		/// Item-level providers are removed for items that were removed and did not fail. A
		/// container-level provider is removed only when none of that container's items appear as
		/// added, failed, upgraded or validated. For example, if item 1 of container A is removed
		/// and item 2 is validated, item 1's provider goes and A's provider stays.
		/// </summary>
		private void RemoveObsoleteHealthProviders(HostConfigurationSynchronizer synchronizer)
		{
			foreach (HostItemKey key in synchronizer.RemovedItems.Except(synchronizer.FailedItems))
			{
				resources.Get().GetLogWriterFactory().TryRemoveHealthProvider(key);
			}

			IEnumerable<string> currentContainerIds = EnumerableExtensions.Union(
				new[]
				{
					synchronizer.AddedItems.Select(key => key.ContainerId),
					synchronizer.FailedItems.Select(key => key.ContainerId),
					synchronizer.UpgradedItems.Select(key => key.ContainerId),
					synchronizer.ValidatedItems.Select(key => key.ContainerId)
				});

			foreach (string containerId in synchronizer.RemovedItems
				         .Select(key => key.ContainerId)
				         .Except(currentContainerIds))
			{
				resources.Get().GetLogWriterFactory().TryRemoveHealthProvider(containerId);
			}

			// Every log writer is then refreshed with the notified container set.
			resources.Get().GetLogWriterFactory().RefreshAllLogWriters(notifiedContainerIds);
		}

		/// <summary>
		/// Pushes a status only for processed containers that still have a SPA collector node. The
		/// same current list is used to prune status nodes of containers that are gone.
		/// </summary>
		private void UpdateProcessedContainersStatus(HostConfigurationSynchronizer synchronizer)
		{
			string[] currentContainerIds = GetCurrentContainerIds();

			IEnumerable<string> processedContainerIds =
				synchronizer.AllProcessedItems.Select(key => key.ContainerId);

			foreach (string containerId in processedContainerIds.Distinct().Intersect(currentContainerIds))
			{
				UpdateHealthStatus(CreateHealthUpdateTask(), containerId, null);
			}

			RemoveObsoleteStatusNodes(currentContainerIds);
		}

		/// <summary>
		/// Queues an immediate run for each added, upgraded or account-changed container.
		/// forceStart is true only for containers with an account change.
		/// </summary>
		private void ScheduleChangedContainersCollection(HostConfigurationSynchronizer synchronizer)
		{
			IEnumerable<string> changedContainerIds = EnumerableExtensions.Union(
				new[]
				{
					synchronizer.AddedItems.Select(key => key.ContainerId),
					synchronizer.UpgradedItems.Select(key => key.ContainerId),
					synchronizer.ChangedAccountItems.Select(key => key.ContainerId)
				});

			foreach (string containerId in changedContainerIds)
			{
				ScheduleDefaultDataCollectionTask(
					TimeSpan.Zero,
					containerId,
					CancellationToken,
					synchronizer.ChangedAccountItems.Any(item => item.ContainerId.Equals(containerId)));
			}
		}

		/// <summary>
		/// Periodic task that pushes every current container's status at the interval returned by
		/// GetCollectorStatusUpdatePeriod.
		/// </summary>
		private void ScheduleCollectorStatusUpdate(TimeSpan delay)
		{
			Logger.InfoFormat(
				CultureInfo.InvariantCulture,
				"Scheduling collector status update in {0}",
				new object[] { delay });

			collectorStatusTaskManager.SchedulePeriodicTask(
				delay,
				this,
				new Func<TimeSpan>(GetCollectorStatusUpdatePeriod),
				CancellationToken);
		}

		private TimeSpan GetCollectorStatusUpdatePeriod()
		{
			return GetCollectorStatusUpdateInterval();
		}

		/// <summary>
		/// One HealthUpdateTask serves the whole loop. UpdateHealthStatus clears its items on each
		/// call, so each push carries one container.
		/// </summary>
		private void OnCollectorStatusUpdateExecuted(object sender, SimpleTaskManagerRunEventArgs<BackgroundTaskManager> e)
		{
			Logger.Debug("Collector status update started");
			HealthUpdateTask healthUpdateTask = CreateHealthUpdateTask();
			string[] containerIds = GetCurrentContainerIds();

			foreach (string containerId in containerIds)
			{
				UpdateHealthStatus(healthUpdateTask, containerId, null);
			}

			RemoveObsoleteStatusNodes(containerIds);
			Logger.Debug("Collector status update completed");
		}

		private HealthUpdateTask CreateHealthUpdateTask()
		{
			HealthUpdateTask healthUpdateTask =
				new HealthUpdateTask(
					resources.Get().GetConfigServer(),
					SpaCollectorNode.Name);

			return healthUpdateTask;
		}

		/// <summary>
		/// Under healthStatusLock, the task's items are replaced with this one container's status
		/// and pushed to the config server. A null lastDataCollectionTime sends a plain
		/// CollectorStatus.
		/// </summary>
		private void UpdateHealthStatus(HealthUpdateTask healthUpdateTask, string containerId, DateTime? lastDataCollectionTime)
		{
			using (AutoLock autoLock = new AutoLock(healthStatusLock))
			{
				healthUpdateTask.Items.Clear();
				healthUpdateTask.Items.Add(
					containerId,
					GetCollectorStatus(containerId, lastDataCollectionTime));

				healthUpdateTask.Execute();
			}
		}

		/// <summary>
		/// Removes status nodes whose names are not in containerIds. For example, nodes {A, B, C}
		/// with ids {A, C} removes B. A null node collection removes nothing. Any failure is only
		/// logged as a warning, so status updates continue.
		/// </summary>
		private void RemoveObsoleteStatusNodes(IEnumerable<string> containerIds)
		{
			try
			{
				using (AutoLock autoLock = new AutoLock(statusNodesLock))
				{
					AuditSystemStatusesNode healthStatus =
						new AuditSystemStatusesNode(
							resources.Get().GetConfigServer(),
							SpaCollectorNode.Name);

					ICollection<IACNode> collectorStatusNodes =
						healthStatus.TryGetCollectorStatusNodes();

					string[] obsoleteContainerIds = collectorStatusNodes == null
						? null
						: collectorStatusNodes.Select(node => node.Name).Except(containerIds).ToArray();

					if (obsoleteContainerIds != null)
					{
						healthStatus.RemoveCollectorStatusNodes(obsoleteContainerIds);
					}
				}
			}
			catch (Exception exc)
			{
				Logger.Warn(
					string.Format(
						"Error during updating general status of the host: {0}",
						exc));
			}
		}

		/// <summary>
		/// Cancellation is rethrown. Any other failure is recorded on the container's health
		/// provider and reported as an Error collector state, with every item from
		/// GetDefaultItemStates marked Error. Description is always empty and Time is always the
		/// current UTC time.
		/// </summary>
		private CollectorStatus GetCollectorStatus(string containerId, DateTime? lastDataCollectionTime)
		{
			string collectorState;
			Dictionary<string, ItemState> itemStates;

			try
			{
				GetContainerState(containerId, out collectorState, out itemStates);
			}
			catch (OperationCanceledException)
			{
				throw;
			}
			catch (Exception exc)
			{
				Logger.Error(
					string.Format(
						CultureInfo.InvariantCulture,
						"[{0}] Error during updating status of the container",
						containerId),
					exc);

				HandleUnexpectedError(exc, containerId);

				collectorState = DefaultCollectorState.Error;
				itemStates = GetDefaultItemStates(containerId, ItemStatus.Error);
			}

			CollectorStatus collectorStatus;

			if (!lastDataCollectionTime.HasValue)
			{
				collectorStatus = new CollectorStatus();
			}
			else
			{
				collectorStatus = new DefaultDataCollectionCollectorStatus
				{
					LastDataCollectionTime = lastDataCollectionTime.Value
				};
			}

			collectorStatus.State = collectorState;
			collectorStatus.Description = string.Empty;
			collectorStatus.Time = DateTime.UtcNow;

			EnumerableExtensions.AddRange<string, ItemState>(collectorStatus.ItemStates, itemStates);

			return collectorStatus;
		}

		/// <summary>
		/// Gathers task statuses and log levels for the container and turns them into a collector
		/// state string and a map of item states.
		/// </summary>
		private void GetContainerState(
			string containerId,
			out string collectorState,
			out Dictionary<string, ItemState> itemStates)
		{
			ServiceTaskStatus? taskStatus;
			HashSet<LogEventLevel> containerLogLevels;
			Dictionary<HostItemKey, ServiceTaskStatus?> itemsTasksStatus;
			Dictionary<HostItemKey, HashSet<LogEventLevel>> itemsLogLevels;

			GetContainerLevels(
				containerId,
				out taskStatus,
				out containerLogLevels,
				out itemsTasksStatus,
				out itemsLogLevels);

			collectorState = GetCollectorState(taskStatus, containerLogLevels, itemsTasksStatus, itemsLogLevels);
			itemStates = GetItemStates(containerLogLevels, itemsTasksStatus, itemsLogLevels);
		}

		/// <summary>
		/// Merges item levels from the TaskService with levels from the item health providers,
		/// taking the union per key. For example, TaskService X {Warning} with provider X {Error}
		/// and provider Y {Warning} gives X {Warning, Error} and Y {Warning}. The container levels
		/// are copied into a new set.
		/// </summary>
		private void GetContainerLevels(
			string containerId,
			out ServiceTaskStatus? taskStatus,
			out HashSet<LogEventLevel> containerLogLevels,
			out Dictionary<HostItemKey, ServiceTaskStatus?> itemsTasksStatus,
			out Dictionary<HostItemKey, HashSet<LogEventLevel>> itemsLogLevels)
		{
			ServiceTaskStatus? containerTaskStatus;
			HashSet<LogEventLevel> containerLevels;
			Dictionary<HostItemKey, ServiceTaskStatus?> itemTaskStatuses;
			Dictionary<HostItemKey, HashSet<LogEventLevel>> hostItemLevels;

			GetTaskServiceLevels(
				containerId,
				out containerTaskStatus,
				out containerLevels,
				out itemTaskStatuses,
				out hostItemLevels);

			Dictionary<HostItemKey, HashSet<LogEventLevel>> healthItemLevels = GetItemLevels(containerId);

			taskStatus = containerTaskStatus;
			containerLogLevels = containerLevels.ToHashSet();
			itemsTasksStatus = itemTaskStatuses;
			itemsLogLevels = hostItemLevels.Keys
				.Union(healthItemLevels.Keys)
				.ToDictionary(
					key => key,
					key => (DictionaryExtensions.TryGetValue<HostItemKey, HashSet<LogEventLevel>>(hostItemLevels, key, null)
							?? Enumerable.Empty<LogEventLevel>())
						.Union(
							DictionaryExtensions.TryGetValue<HostItemKey, HashSet<LogEventLevel>>(healthItemLevels, key, null)
							?? Enumerable.Empty<LogEventLevel>())
						.ToHashSet());
		}

		/// <summary>
		/// Builds a TaskService the same way as a collection run but with the container's own
		/// health provider, reads its four status values and disposes everything. No collection is
		/// started.
		/// </summary>
		private void GetTaskServiceLevels(
			string containerId,
			out ServiceTaskStatus? taskStatus,
			out HashSet<LogEventLevel> containerLogLevels,
			out Dictionary<HostItemKey, ServiceTaskStatus?> itemsTasksStatus,
			out Dictionary<HostItemKey, HashSet<LogEventLevel>> itemsLogLevels)
		{
			using (IConfigurationRootNode node = resources.Get().GetConfigurationRootNode())
			{
				CommonSettingsNode2 commonSettingsNode = new CommonSettingsNode2(node.GetCommonSettingsNode(), true);

				try
				{
					ManagedObjectNode2 managedObjectNode = new ManagedObjectNode2(node.GetManagedObjectNode(containerId), true);

					try
					{
						using (TaskService taskService = new TaskService(
							containerId,
							managedObjectNode,
							resources.Get().GetDataPathResolver(),
							resources.Get().GetHostConfigurationManager(),
							CreateConfigurationManager(),
							resources.Get().GetLicenseManager(),
							GetHealthProvider(containerId),
							new ContextStorageDecorator<string, LogEventLevel>(resources.Get().GetContextStorage(), containerId),
							resources.Get().GetContextProvider(),
							resources.Get().GetItemLevelsProvider(),
							new Func<Dictionary<HostItemKey, HashSet<LogEventLevel>>>(() => GetItemLevels(containerId)),
							new Func<HostItemKey, IHealthDataProvider>(GetHealthProvider),
							notifiedContainerIds,
							suppressedContainerKeys,
							defaultTimerTaskScheduler,
							GetThreadingModel(),
							CancellationToken,
							resources.Get().GetPingConfiguration()))
						{
							itemsLogLevels = taskService.GetItemsLevels();
							itemsTasksStatus = taskService.GetItemsTaskStatus();
							containerLogLevels = taskService.GetContainerLevels();
							taskStatus = taskService.GetContainerTaskStatus();
						}
					}
					finally
					{
						managedObjectNode.Dispose();
					}
				}
				finally
				{
					commonSettingsNode.Dispose();
				}
			}
		}

		/// <summary>
		/// Selects the item health providers whose key matches the container id, ignoring case. For
		/// each it keeps the levels with a non-zero count in the provider's summary. For example,
		/// {Error: 2, Warning: 0} becomes {Error}.
		/// </summary>
		private Dictionary<HostItemKey, HashSet<LogEventLevel>> GetItemLevels(string containerId)
		{
			IEnumerable<KeyValuePair<HostItemKey, HealthProviderProxy>> itemsProviders =
				resources.Get().GetLogWriterFactory().ItemHealthProviders
					.Where(
						hostProvider => hostProvider.Key.ContainerId.Equals(
							containerId,
							StringComparison.OrdinalIgnoreCase));

			return itemsProviders.ToDictionary(
				hostProvider => hostProvider.Key,
				hostProvider => hostProvider.Value.GetLogEventsSummary()
					.Where(pair => pair.Value != 0u)
					.Select(pair => pair.Key)
					.ToHashSet());
		}

		/// <summary>
		/// Gives every managed object parameter returned for the root node the given status, keyed
		/// by its ItemId. A read failure or a duplicate ItemId, which makes ToDictionary throw, is
		/// logged and yields an empty map.
		/// </summary>
		private Dictionary<string, ItemState> GetDefaultItemStates(string containerId, ItemStatus state)
		{
			try
			{
				using (IConfigurationRootNode configurationRootNode = resources.Get().GetConfigurationRootNode())
				{
					return HostConfigurationHelper
						.GetManagedObjectParameters(configurationRootNode)
						.ToDictionary(
							pair => pair.Key.ItemId,
							pair => new ItemState
							{
								State = state.ToString()
							});
				}
			}
			catch (Exception exc)
			{
				Logger.Error(
					string.Format(
						"[{0}] Error during getting configuration items list",
						containerId,
						exc));

				return new Dictionary<string, ItemState>();
			}
		}

		/// <summary>
		/// If the container or any item is running, the state is Running whatever was logged.
		/// Otherwise the container levels and all item levels are pooled. For example, a Completed
		/// task with an Exception on one item gives Error.
		/// </summary>
		private string GetCollectorState(
			ServiceTaskStatus? collectorTaskStatus,
			HashSet<LogEventLevel> containerLogLevels,
			Dictionary<HostItemKey, ServiceTaskStatus?> itemsTasksStatus,
			Dictionary<HostItemKey, HashSet<LogEventLevel>> itemsLogLevels)
		{
			ServiceTaskStatus? taskStatus = GetOverallTaskStatus(collectorTaskStatus, itemsTasksStatus.Values);

			if (taskStatus == ServiceTaskStatus.Running)
			{
				return GetStateByTaskStatus(ServiceTaskStatus.Running, new HashSet<LogEventLevel>());
			}

			HashSet<LogEventLevel> logLevels =
				new HashSet<LogEventLevel>(
					containerLogLevels.Union(
						itemsLogLevels.SelectMany(pair => pair.Value)));

			return GetStateByTaskStatus(taskStatus, logLevels);
		}

		/// <summary>
		/// Running outranks Completed, which outranks null. A Completed container with one Running
		/// item gives Running, and with no Running or Completed status anywhere the result is null.
		/// </summary>
		private static ServiceTaskStatus? GetOverallTaskStatus(ServiceTaskStatus? initialTaskStatus, IEnumerable<ServiceTaskStatus?> itemTaskStatuses)
		{
			if (initialTaskStatus == ServiceTaskStatus.Running
				|| itemTaskStatuses.Any(item => item == ServiceTaskStatus.Running))
			{
				return ServiceTaskStatus.Running;
			}

			if (initialTaskStatus == ServiceTaskStatus.Completed
				|| itemTaskStatuses.Any(item => item == ServiceTaskStatus.Completed))
			{
				return ServiceTaskStatus.Completed;
			}

			return null;
		}

		/// <summary>
		/// A null status and any value other than Running or Completed both use the idle rule: Idle
		/// when there are no errors, Error otherwise.
		/// </summary>
		private static string GetStateByTaskStatus(ServiceTaskStatus? taskStatus, HashSet<LogEventLevel> containerLogEventLevels)
		{
			if (!taskStatus.HasValue)
			{
				return GetIdleState(containerLogEventLevels);
			}

			switch (taskStatus.Value)
			{
				case ServiceTaskStatus.Running:
					return GetRunningState(containerLogEventLevels);
				case ServiceTaskStatus.Completed:
					return GetCompletedState(containerLogEventLevels);
				default:
					return GetIdleState(containerLogEventLevels);
			}
		}

		/// <summary>
		/// A running collection reports Running even when errors were already logged.
		/// </summary>
		private static string GetRunningState(HashSet<LogEventLevel> logLevels)
		{
			return DefaultCollectorState.Running;
		}

		private static string GetCompletedState(HashSet<LogEventLevel> logLevels)
		{
			if (!IsErrorState(logLevels))
			{
				return DefaultCollectorState.Completed;
			}

			return DefaultCollectorState.Error;
		}

		private static string GetIdleState(HashSet<LogEventLevel> logLevels)
		{
			if (!IsErrorState(logLevels))
			{
				return DefaultCollectorState.Idle;
			}

			return DefaultCollectorState.Error;
		}

		/// <summary>
		/// Only items present in the merged level map get a state, so an item with a task status
		/// but no level entry is omitted. An idle item without errors returns null and is also
		/// omitted. Errors logged at container level mark every completed or idle item as Error.
		/// </summary>
		private static Dictionary<string, ItemState> GetItemStates(
			HashSet<LogEventLevel> containerLogLevels,
			Dictionary<HostItemKey, ServiceTaskStatus?> itemsTasksStatus,
			Dictionary<HostItemKey, HashSet<LogEventLevel>> itemsLogLevels)
		{
			Dictionary<string, ItemState> itemStates = new Dictionary<string, ItemState>();

			foreach (KeyValuePair<HostItemKey, HashSet<LogEventLevel>> itemLogLevels in itemsLogLevels)
			{
				string itemExpectedState =
					GetItemState(
						DictionaryExtensions.TryGetValue<HostItemKey, ServiceTaskStatus?>(
							itemsTasksStatus,
							itemLogLevels.Key,
							null),
						itemLogLevels.Value,
						containerLogLevels);

				if (string.IsNullOrEmpty(itemExpectedState))
				{
					continue;
				}

				itemStates.Add(
					itemLogLevels.Key.ItemId,
					new ItemState
					{
						State = itemExpectedState
					});
			}

			return itemStates;
		}

		/// <summary>
		/// Running and Completed have their own rules. Every other status, and no status, uses the
		/// idle rule.
		/// </summary>
		private static string GetItemState(
			ServiceTaskStatus? taskStatus,
			HashSet<LogEventLevel> logLevels,
			HashSet<LogEventLevel> containerLogEventLevels)
		{
			if (taskStatus.HasValue)
			{
				switch (taskStatus.GetValueOrDefault())
				{
					case ServiceTaskStatus.Running:
						return GetRunningItemState(logLevels, containerLogEventLevels);
					case ServiceTaskStatus.Completed:
						return GetCompletedItemState(logLevels, containerLogEventLevels);
				}
			}

			return GetIdleItemState(logLevels, containerLogEventLevels);
		}

		private static string GetRunningItemState(HashSet<LogEventLevel> logLevels, HashSet<LogEventLevel> containerLogEventLevels)
		{
			return ItemStatus.Running.ToString();
		}

		private static string GetCompletedItemState(HashSet<LogEventLevel> logLevels, HashSet<LogEventLevel> containerLogEventLevels)
		{
			ItemStatus itemStatus = IsErrorState(logLevels.Union(containerLogEventLevels).ToHashSet())
				? ItemStatus.Error
				: ItemStatus.Completed;

			return itemStatus.ToString();
		}

		private static string GetIdleItemState(HashSet<LogEventLevel> logLevels, HashSet<LogEventLevel> containerLogEventLevels)
		{
			if (!IsErrorState(logLevels.Union(containerLogEventLevels).ToHashSet()))
			{
				return null;
			}

			return ItemStatus.Error.ToString();
		}

		/// <summary>
		/// Only Error and Exception count as errors. A set holding just Warning is not an error
		/// state.
		/// </summary>
		private static bool IsErrorState(HashSet<LogEventLevel> logLevels)
		{
			return logLevels.Any(
				type => type == LogEventLevel.Error || type == LogEventLevel.Exception);
		}

		/// <summary>
		/// Logs only. The periodic task stays scheduled and runs again at the next interval.
		/// </summary>
		private void OnCollectorStatusUpdateError(object sender, ErrorEventArgs e)
		{
			Logger.Error(
				"Error during updating general status of the management server",
				e.GetException());
		}

		private static void OnCollectorStatusUpdateCanceled(object sender, EventArgs e)
		{
			LogUtils.LogOperationCanceled(Logger, "Status collectors update task");
		}

		/// <summary>
		/// Returns the names of managed object nodes that have a SPA collector node. These are the
		/// containers this host reports status for. The node collection wrapper disposes the nodes
		/// when its using block ends.
		/// </summary>
		private string[] GetCurrentContainerIds()
		{
			List<string> containerIds = new List<string>();

			using (IConfigurationRootNode configurationRootNode = resources.Get().GetConfigurationRootNode())
			{
				using (CustomResourceWrapper<ICollection<IACNode>> managedObjectNodes = new CustomResourceWrapper<ICollection<IACNode>>(
					       configurationRootNode.GetManagedObjectNodes(),
					       (nodes, managed) => Utils.Dispose<IACNode>(nodes, false)))
				{
					foreach (IACNode node in managedObjectNodes.Get())
					{
						using (ManagedObjectNode2 managedObjectNode = new ManagedObjectNode2(node, false))
						{
							using (var spaCollectorNode = managedObjectNode.TryGetSpaCollectorNode())
							{
								if (spaCollectorNode != null)
								{
									containerIds.Add(node.Name);
								}
							}
						}
					}
				}
			}

			return containerIds.ToArray();
		}

		/// <summary>
		/// Walks the live concurrent set and queues a run for each active container that has not
		/// been notified.
		/// </summary>
		private void ScheduleActiveContainersCollection()
		{
			foreach (string containerId in activeContainerIds)
			{
				ScheduleContainerCollectionIfNeeded(containerId);
			}
		}

		/// <summary>
		/// Queues an immediate, non-forced run only for a container that is active and absent from
		/// the notified set.
		/// </summary>
		private void ScheduleContainerCollectionIfNeeded(string containerId)
		{
			if (activeContainerIds.Contains(containerId) && !notifiedContainerIds.Contains(containerId))
			{
				Logger.InfoFormat(
					CultureInfo.InvariantCulture,
					"[{0}] Default data collection task scheduled on container change detection",
					new object[]
					{
						containerId
					});

				ScheduleDefaultDataCollectionTask(
					TimeSpan.Zero,
					containerId,
					CancellationToken,
					false);
			}
		}

		/// <summary>
		/// Before the service container exists this writes to suspendedLogWriter, so that reporting
		/// an early failure, possibly from building the container, does not try to build it again.
		/// </summary>
		private void HandleUnexpectedError(Exception exception)
		{
			IDataSetWriter<LogEventInfo> dataSetWriter;

			if (!resources.IsValueCreated)
			{
				dataSetWriter = suspendedLogWriter;
			}
			else
			{
				IDataSetWriter<LogEventInfo> logWriter = GetHealthProvider();
				dataSetWriter = logWriter;
			}

			HostLogUtils.LogCommonUnexpectedError(dataSetWriter, exception);
		}

		/// <summary>
		/// Records the error on the container's health provider, which builds the service container
		/// if needed.
		/// </summary>
		private void HandleUnexpectedError(Exception exception, string containerId)
		{
			HostLogUtils.LogUnexpectedError(GetHealthProvider(containerId), exception);
		}

		/// <summary>
		/// Each part is checked for null because a container disposed from CreateServiceContainer's
		/// catch block may have been only partly filled. The root node wrappers are disposed first,
		/// then the root node itself if it is disposable.
		/// </summary>
		private static void DisposeServiceContainer(ServiceContainer serviceContainer)
		{
			ContainerLogWriterFactory logWriterFactory = serviceContainer.GetLogWriterFactory();

			if (logWriterFactory != null)
			{
				logWriterFactory.Dispose();
			}

			HealthProviderProxy healthProvider = serviceContainer.GetHealthProvider();

			if (healthProvider != null)
			{
				healthProvider.Dispose();
			}

			serviceContainer.DisposeRootNodes();
			(serviceContainer.GetRootNode() as IDisposable)?.Dispose();
		}

		/// <summary>
		/// Creates a new manager on every call, reading from the product's managed objects
		/// configuration path.
		/// </summary>
		private static ConfigurationManager CreateConfigurationManager()
		{
			return new ConfigurationManager(ProductConfigurationHelper.GetManagedObjectsConfigurationPath());
		}

		/// <summary>
		/// This getter and the ones below return the fixed intervals, limits and delays declared in
		/// the fields above.
		/// </summary>
		private TimeSpan GetCollectorStatusUpdateInterval()
		{
			return collectorStatusUpdateInterval;
		}

		private TimeSpan GetSynchronizationInterval()
		{
			return synchronizationInterval;
		}

		private int GetMaxErrorCount()
		{
			return maxErrorCount;
		}

		private TimeSpan GetRetryDelay()
		{
			return retryDelay;
		}

		private TimeSpan GetLongRetryDelay()
		{
			return longRetryDelay;
		}

		private TimeSpan GetSynchronizationWaitTimeout()
		{
			return synchronizationWaitTimeout;
		}

		/// <summary>
		/// Holds the services produced by the initialization data. Configuration root node access
		/// goes through a thread-safe wrapper around a container wrapper. RefreshRootNodes swaps
		/// the container wrapper's target, so callers keep one object while the node underneath is
		/// replaced.
		/// </summary>
		private sealed class ServiceContainer
		{
			private IHostConfigurationManager<HostItemKey, SpaServiceConfiguration> hostConfigurationManager;
			private IConfigServer configServer;
			private IConfigSubscriptionsMgr subscriptionsManager;
			private ILicenseManager licenseManager;
			private ILockPolicy lockPolicy;
			private HealthProviderProxy healthProvider;
			private ContainerLogWriterFactory logWriterFactory;
			private IServicePingConfiguration pingConfiguration;
			private IAccountsCacheNode accountsCacheNode;
			private IDataPathResolver dataPathResolver;
			private IContextProvider<string, LogEventLevel> contextProvider;
			private IContextProvider<string, Dictionary<HostItemKey, LogEventLevel>> itemLevelsProvider;
			private IContextStorage<string, LogEventLevel> contextStorage;
			private readonly ILockPolicy updateLockPolicy;
			private volatile ConfigurationRootNodeContainerWrapper containerWrapper;
			private volatile ConfigurationRootNodeThreadSafeWrapper threadSafeWrapper;
			private readonly IHolder<IConfigurationRootNode> configurationRootNodeHolder;
			private readonly IContextCreationPolicy<IConfigurationRootNode, IRootNode> configurationRootNodeFactory;
			private readonly IHolder<IAuditArchiveRootNode> auditArchiveRootNodeHolder;
			private readonly IContextCreationPolicy<IAuditArchiveRootNode, IRootNode> auditArchiveRootNodeFactory;
			private IRootNode rootNode;

			/// <summary>
			/// Only stores the holders and factories and builds the two wrappers with false flags.
			/// No root node exists until SetRootNode triggers RefreshRootNodes.
			/// </summary>
			public ServiceContainer(
				ILockPolicy updateLockPolicy,
				IHolder<IConfigurationRootNode> configurationRootNodeHolder,
				IContextCreationPolicy<IConfigurationRootNode, IRootNode> configurationRootNodeFactory,
				IHolder<IAuditArchiveRootNode> auditArchiveRootNodeHolder,
				IContextCreationPolicy<IAuditArchiveRootNode, IRootNode> auditArchiveRootNodeFactory)
			{
				this.updateLockPolicy = updateLockPolicy;
				this.configurationRootNodeHolder = configurationRootNodeHolder;
				this.configurationRootNodeFactory = configurationRootNodeFactory;
				this.auditArchiveRootNodeHolder = auditArchiveRootNodeHolder;
				this.auditArchiveRootNodeFactory = auditArchiveRootNodeFactory;
				containerWrapper = new ConfigurationRootNodeContainerWrapper(false);
				threadSafeWrapper = new ConfigurationRootNodeThreadSafeWrapper(containerWrapper, updateLockPolicy, false);
			}

			public IRootNode GetRootNode()
			{
				return rootNode;
			}

			/// <summary>
			/// Root nodes are rebuilt only when a different root node reference is set. Setting the
			/// same one again does nothing.
			/// </summary>
			public void SetRootNode(IRootNode value)
			{
				if (rootNode != value)
				{
					rootNode = value;
					RefreshRootNodes();
				}
			}

			/// <summary>
			/// Returns the shared thread-safe wrapper, not a newly created node.
			/// </summary>
			public IConfigurationRootNode GetConfigurationRootNode()
			{
				return threadSafeWrapper;
			}

			public IHostConfigurationManager<HostItemKey, SpaServiceConfiguration> GetHostConfigurationManager()
			{
				return hostConfigurationManager;
			}

			public void SetHostConfigurationManager(IHostConfigurationManager<HostItemKey, SpaServiceConfiguration> value)
			{
				hostConfigurationManager = value;
			}

			public IConfigServer GetConfigServer()
			{
				return configServer;
			}

			public void SetConfigServer(IConfigServer value)
			{
				configServer = value;
			}

			public IConfigSubscriptionsMgr GetSubscriptionsManager()
			{
				return subscriptionsManager;
			}

			public void SetSubscriptionsManager(IConfigSubscriptionsMgr value)
			{
				subscriptionsManager = value;
			}

			public ILicenseManager GetLicenseManager()
			{
				return licenseManager;
			}

			public void SetLicenseManager(ILicenseManager value)
			{
				licenseManager = value;
			}

			public ILockPolicy GetLockPolicy()
			{
				return lockPolicy;
			}

			public void SetLockPolicy(ILockPolicy value)
			{
				lockPolicy = value;
			}

			public HealthProviderProxy GetHealthProvider()
			{
				return healthProvider;
			}

			public void SetHealthProvider(HealthProviderProxy value)
			{
				healthProvider = value;
			}

			public ContainerLogWriterFactory GetLogWriterFactory()
			{
				return logWriterFactory;
			}

			public void SetLogWriterFactory(ContainerLogWriterFactory value)
			{
				logWriterFactory = value;
			}

			public IServicePingConfiguration GetPingConfiguration()
			{
				return pingConfiguration;
			}

			public void SetPingConfiguration(IServicePingConfiguration value)
			{
				pingConfiguration = value;
			}

			public IAccountsCacheNode GetAccountsCacheNode()
			{
				return accountsCacheNode;
			}

			public void SetAccountsCacheNode(IAccountsCacheNode value)
			{
				accountsCacheNode = value;
			}

			public IDataPathResolver GetDataPathResolver()
			{
				return dataPathResolver;
			}

			public void SetDataPathResolver(IDataPathResolver value)
			{
				dataPathResolver = value;
			}

			public IContextProvider<string, LogEventLevel> GetContextProvider()
			{
				return contextProvider;
			}

			public void SetContextProvider(IContextProvider<string, LogEventLevel> value)
			{
				contextProvider = value;
			}

			public IContextProvider<string, Dictionary<HostItemKey, LogEventLevel>> GetItemLevelsProvider()
			{
				return itemLevelsProvider;
			}

			public void SetItemLevelsProvider(IContextProvider<string, Dictionary<HostItemKey, LogEventLevel>> value)
			{
				itemLevelsProvider = value;
			}

			public IContextStorage<string, LogEventLevel> GetContextStorage()
			{
				return contextStorage;
			}

			public void SetContextStorage(IContextStorage<string, LogEventLevel> value)
			{
				contextStorage = value;
			}

			/// <summary>
			/// Under the update lock, a configuration root node and an audit archive root node are
			/// created from the current root node. The configuration node goes to its holder and to
			/// the container wrapper, and the audit archive node goes to its holder. Each new node
			/// is detached from its resource wrapper only after it has been handed over. The log
			/// writer factory is pointed at the wrapper again when it exists.
			/// </summary>
			public void RefreshRootNodes()
			{
				using (AutoLock autoLock = new AutoLock(updateLockPolicy))
				{
					using (CustomResourceWrapper<IConfigurationRootNode> configurationRootNode =
						WrappersHelper.CreateResourceWrapper<IConfigurationRootNode>(configurationRootNodeFactory.Create(rootNode)))
					{
						configurationRootNodeHolder.Set(configurationRootNode.Get());
						containerWrapper.SetTarget(configurationRootNode.Get());
						configurationRootNode.Detach();

						if (GetLogWriterFactory() != null)
						{
							GetLogWriterFactory().ConfigurationRootNode = GetConfigurationRootNode();
						}
					}

					using (CustomResourceWrapper<IAuditArchiveRootNode> auditArchiveRootNode =
						WrappersHelper.CreateResourceWrapper<IAuditArchiveRootNode>(auditArchiveRootNodeFactory.Create(rootNode)))
					{
						auditArchiveRootNodeHolder.Set(auditArchiveRootNode.Get());
						auditArchiveRootNode.Detach();
					}
				}
			}

			/// <summary>
			/// Disposes the container wrapper and the thread-safe wrapper. The root node is
			/// disposed separately by DisposeServiceContainer.
			/// </summary>
			public void DisposeRootNodes()
			{
				containerWrapper?.Dispose();
				threadSafeWrapper?.Dispose();
			}
		}
	}
}

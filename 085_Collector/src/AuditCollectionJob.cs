/*
 * Runs one collector task for a container. The constructor wires health events, the event writer,
 * task state and host services. Run then reads task data, checks the license and performs the
 * task. PerformTask opens connections, starts the audit notifiers on a worker thread, and runs the
 * force, snapshot and mail step on the calling thread. It joins the worker before disposing the
 * node buffer and connection factory. Which steps run is decided by IsOperationSupported, which
 * combines the task's own operation type with defaults for daily and sync tasks.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Ellavan.SQLA.Collector.Common;
using Ellavan.SQLA.Collector.Configuration;
using Ellavan.SQLA.Collector.Mail;
using Ellavan.SQLA.Collector.Omits;
using Ellavan.SQLA.Common;
using Ellavan.SQLA.Common.ErrorReporting;
using Ellavan.SQLA.Common.ErrorReporting.Cache;
using Ellavan.SQLA.Common.Services;
using Ellavan.SQLA.Common.StateProvider;
using Ellavan.SQLA.EventsLibrary;
using Ellavan.SQLA.Helper.CS.ChangeProcessing.Interfaces;
using Ellavan.SQLA.Helper.CS.Configuration;
using Ellavan.SQLA.Helper.CS.License;
using Ellavan.SQLA.Library.DatabaseManagment;
using Ellavan.SQLA.Library.DataClassification;
using Ellavan.SQLA.Library.ServerSessions.Version2;
using Ellavan.SQLA.Sit.Manager;
using CancellationToken = Ellavan.Spa.Common.CancellationToken;

internal sealed class AuditCollectionJob : IDisposable
{
	private readonly string containerId;

	private readonly TaskContext taskParameters;

	private readonly ConfigSectionHandler config;

	private readonly EventWriter log;

	private readonly IHealthProvider health;

	/// <summary>
	/// Passed to every lock runner, notifier, processor and mail sender created here, so cancelling
	/// it reaches all of them.
	/// </summary>
	private readonly CancellationToken cancel;

	private ILicenseInfoProvider license;

	private TaskRunner mailer;

	private TaskStateProvider taskState;

	private HostServiceProvider managers;

	private DataClassificationPatcher dc;

	/// <summary>
	/// Created by GetTaskInfo; InitializeStateInformer, the mailer and the license check all read
	/// it, so GetTaskInfo has to run before them.
	/// </summary>
	private TaskInfo info;

	/// <summary>
	/// Stays null unless InitializeOmitsInformation ran; it is handed as is to the notifiers and
	/// the snapshot task.
	/// </summary>
	private IEnumerable<OmitElement> omits;

	/// <summary>
	/// Set only when OperationsExecuting starts the audit worker; WaitXmlDeletionThreadComplete
	/// joins it and skips the join while it is null.
	/// </summary>
	private Thread collectionWorkerThread;

	/// <summary>
	/// Operations a daily task gets even when its own operation type lacks them; a sync task gets
	/// these defaults too (see IsOperationSupported).
	/// </summary>
	private readonly OperationType _dailyTaskSupported =
		OperationType.Logons |
		OperationType.Dml |
		OperationType.RestoreBackup;

	/// <summary>
	/// Operations added by default only for daily tasks; sync and status tasks need them in their
	/// own operation type.
	/// </summary>
	private readonly OperationType _dailyAndSyncOrStatusTasksSupported =
		OperationType.SendMail |
		OperationType.Snapshot |
		OperationType.ForceSit;

	public AuditCollectionJob(string containerId, TaskContext taskParameters, ConfigSectionHandler config,
		CancellationToken cancel)
	{
		this.containerId = containerId;
		this.taskParameters = taskParameters;
		this.config = config;
		this.cancel = cancel;

		var eventMessageFactory = EventMessageFactory.GetInstance();
		var listener = new EventLogListener(eventMessageFactory);
		var omitList = new EventOmitList(eventMessageFactory);
		health = new HealthProvider(listener, omitList);
		log = EventWriter.GetEventWriter(health, containerId, Constants.SqlaCollectorLogId);
		taskState = new TaskStateProvider();
		// ManagersRequired reads config, so config must already be assigned above.
		managers = new HostServiceProvider(ManagersRequired(), log, cancel);
	}

	public void Dispose()
	{
		info?.Dispose();
		// ComputeMessage runs before the handler is removed and taskState is disposed, so it still
		// sees all events and the state; mailer is null when the task type was unknown.
		mailer?.ComputeMessage(health.GetAllEvents(), taskState.GetState());
		health.EventAdding -= taskState.ProcessLogRecord;
		taskState.Dispose();
		managers?.Dispose();
		dc?.Dispose();
	}

	public void Run()
	{
		Trace.TraceInformation("Start performing task");

		try
		{
			if (!InitializeTaskData())
			{
				return;
			}

			// A failed license check returns early above, so no connection or audit work is done
			// then.
			bool requiredModeIsRead = IsOperationSupported(_dailyTaskSupported | _dailyAndSyncOrStatusTasksSupported);
			if (requiredModeIsRead)
			{
				PerformTask();
			}
		}
		catch (Exception ex)
		{
			// Any failure in initialization or in the task is written as an error event here
			// instead of leaving Run.
			HandleTaskException(ex);
		}

		Trace.TraceInformation("Task performing finished");
	}

	private bool InitializeTaskData()
	{
		try
		{
			GetTaskInfo();
			InitializeStateInformer();
			InitializeLoggingForTask();

			if (!CheckLicense())
			{
				return false;
			}

			bool omitsRequired = IsOperationSupported(_dailyTaskSupported | _dailyAndSyncOrStatusTasksSupported);
			if (omitsRequired)
			{
				InitializeOmitsInformation();
			}

			Trace.TraceInformation("Task data initialized");
			return true;
		}
		catch (Exception ex)
		{
			Trace.TraceError(string.Format("Initialize fail with exception {0}", ex));
			// Rethrown so that Run's handler also writes the error event.
			throw;
		}
	}

	private bool CheckLicense()
	{
		this.license = new LicenseInfoProvider();

		bool licenseCheckFailed = license.IsExpired || license.IsUnavailable;
		if (!licenseCheckFailed)
		{
			return true;
		}

		Trace.TraceInformation("License check failed");

		// The expiry mail is sent only when mailing is supported; the task stops either way.
		bool notificationRequired = IsOperationSupported(OperationType.SendMail);
		if (notificationRequired)
		{
			LicenseMailer.SendLicenseExpiredMail(info, license, log, cancel);
		}

		return false;
	}

	private void InitializeLoggingForTask()
	{
		string taskType = GetTaskType();
		// An unknown task type leaves mailer null, which Dispose tolerates.
		bool taskIsUnknown = string.IsNullOrEmpty(taskType);
		if (taskIsUnknown)
		{
			return;
		}

		this.mailer = new TaskRunner(containerId, taskType, log, cancel);
		mailer.Initialize(info);
	}

	private string GetTaskType()
	{
		switch (taskParameters.GetTaskType())
		{
			case TaskType.Daily:
				return "Daily";
			case TaskType.Sync:
				return "SQL";
			case TaskType.Status:
				return "Status";
			default:
				return string.Empty;
		}
	}

	private void InitializeStateInformer()
	{
		taskState.Init(info.ScopeProvider, info.GetCommonPath(), info.ManagedObjectGuid);
		// Status tasks do not register the collector log id as a task.
		bool isNotStatusTask = (taskParameters.GetTaskType() != TaskType.Status);
		if (isNotStatusTask)
		{
			taskState.RegisterTasks(Constants.SqlaCollectorLogId);
		}

		// Subscribed before the notifier ids are registered; Dispose removes this handler.
		health.EventAdding += taskState.ProcessLogRecord;
		foreach (string task in GetRequiredNotifiers())
		{
			taskState.RegisterTasks(task);
		}
	}

	private void InitializeOmitsInformation()
	{
		var reader = new OmitsReader("omits.xml");
		omits = reader.ReadOmits();
	}

	private bool ManagersRequired()
	{
		// A missing maintenance section counts as disabled.
		bool managersRequired = config.MaintenanceConfiguration != null && config.MaintenanceConfiguration.Enabled;
		return managersRequired;
	}

	private bool IsDailyTask()
	{
		bool result = (this.taskParameters.GetTaskType() == TaskType.Daily);
		return result;
	}

	private bool IsSyncTask()
	{
		bool result = (this.taskParameters.GetTaskType() == TaskType.Sync);
		return result;
	}

	private bool IsStatusTask()
	{
		bool result = (this.taskParameters.GetTaskType() == TaskType.Status);
		return result;
	}

	private void GetTaskInfo()
	{
		this.info = new TaskInfo(this.containerId);
		log.Configure(info.ManagmentObjectName, info.ScopeProvider);

		this.info.ReadConfig();

		string commonPath = info.GetCommonPath();
		// Zero when no ErrorsThrottling section is given; a ThrottlingInterval of 60000, for
		// example, gives a one-minute window.
		TimeSpan timeFrame = TimeSpan.Zero;

		if (config?.ErrorsThrottling != null)
		{
			timeFrame = TimeSpan.FromMilliseconds(config.ErrorsThrottling.ThrottlingInterval);
		}

		// Stays null for any task type other than daily, sync or status, and is passed to
		// InitCache as null.
		IEventsCache cache = null;
		if (IsDailyTask())
		{
			cache = new DailyTaskEventsCache(commonPath, containerId, timeFrame);
		}
		else if (IsSyncTask() || IsStatusTask())
		{
			cache = new SyncTaskEventsCache(commonPath, containerId, timeFrame);
		}

		health.InitCache(cache);
	}

	private void PerformTask()
	{
		AuditNodeBuffer data = null;
		ConnectionFactory factory = null;

		try
		{
			// The host service is checked for every daily task, and for other tasks only when data
			// classification is enabled.
			bool isDataClassificationEnabled = IsDailyTask() || info.DataClassificationConfig.Enabled;
			if (isDataClassificationEnabled)
			{
				managers.CheckHostService();
			}

			if(IsDailyTask())
			{
				this.log.WriteStartTaskEvent();
				Thread.Sleep(TimeSpan.FromSeconds(1));
			}

			bool interactiveRequested = false;
			DataClassificationOmit dataClassificationOmit = new DataClassificationOmit();

			try
			{
				factory = InitializeConnection(dataClassificationOmit);
			}
			catch (Exception ex)
			{
				// A failed connection switches to interactive mode: factory stays null, no buffer
				// keys are added, and the audit and snapshot steps are skipped. Force collect and
				// mail can still run.
				interactiveRequested = true;
				this.HandleTaskException(ex);
			}


			data = ReadVaultData(interactiveRequested);

			bool dataClassificationEnabled = info.DataClassificationConfig.Enabled;
			if (dataClassificationEnabled)
			{
				// Kept in a field so Dispose releases it after the task.
				dc = new DataClassificationPatcher(
					containerId,
					managers,
					dataClassificationOmit,
					factory,
					log);
			}
			else
			{
				dc = null;
			}

			bool taskRequiresAudit = IsOperationSupported(_dailyTaskSupported) && !interactiveRequested;
			if (taskRequiresAudit)
			{
				// Starts the notifiers on a background thread and returns at once.
				OperationsExecuting(data, dc, factory);
			}

			bool forceSitRequested = IsOperationSupported(_dailyAndSyncOrStatusTasksSupported);
			if (forceSitRequested)
			{
				// Runs on this thread while the notifier worker may still be running.
				PerformSitOperation(data, dc, interactiveRequested, factory);
			}

			// Joins the notifier worker, so on the normal path the finally below disposes data and
			// factory only after the worker ends.
			WaitXmlDeletion();
		}
		finally
		{
			if (IsDailyTask())
			{
				// The completion event is written even when the task threw.
				this.log.WriteTaskCompletedEvent(health.GetAllEvents(taskState.GetState()));
			}

			if (data != null) data.Dispose();
			if (factory != null) factory.Dispose();
		}
	}

	private void WaitXmlDeletion()
	{
		bool operations = IsOperationSupported(_dailyTaskSupported);

		if (operations)
		{
			WaitXmlDeletionThreadComplete();
		}
	}

	private void OperationsExecuting(AuditNodeBuffer data, INodePatcher nodePatcher, 
		ConnectionFactory factory)
	{
		{
			Trace.TraceInformation("Start operations");
			// PerformOperationsAsync catches its own exceptions, since an exception on this thread
			// would not reach PerformTask's handlers.
			collectionWorkerThread = new Thread(() =>
				PerformOperationsAsync(data, nodePatcher, factory));
			collectionWorkerThread.Start();
		}
	}

	private void PerformOperationsAsync(AuditNodeBuffer data, INodePatcher nodePatcher, 
		ConnectionFactory factory)
	{
		try
		{
			// Takes the lock named by containerId, the same name the mail step in
			// PerformSitOperation uses.
			NamedLockRunner.RunExclusiveByName(this.containerId, cancel,
				() => GetAndDispatchNotifications(data, nodePatcher, factory));
		}
		catch (Exception ex)
		{
			Trace.TraceError(string.Format("Collector operations failed with exception {0}", ex));
			log.WriteErrorEvent(EventMessages.CollectorError, ex);
		}
	}

	private void WaitXmlDeletionThreadComplete()
	{
		if (collectionWorkerThread != null)
		{
			collectionWorkerThread.Join();
		}

		Trace.TraceInformation("Operations complete");
	}

	private void PerformSitOperation(AuditNodeBuffer data, INodePatcher nodePatcher,
		bool interactiveRequest, ConnectionFactory factory)
	{
		// A local function, so it can capture data, nodePatcher, interactiveRequest and factory
		// for the alias-locked run below.
		void PerformAsynchronousTask()
		{
			var finish = false;

			try
			{
				if (IsOperationSupported(OperationType.ForceSit))
				{
					ForceCollect();
				}

				bool snapshotRequired =
					this.IsOperationSupported(OperationType.Snapshot)
					&& !interactiveRequest;

				if (snapshotRequired)
				{
					SessionSaveTask container = new SessionSaveTask(this.info, this.health, data, factory, nodePatcher, this.omits, this.cancel);
					this.SafeInvoke(container);
					// Releases the snapshot notifier's key in the buffer once the snapshot is
					// done.
					data.ReleaseKey(container.NotifierId);
				}

			}
			catch (Exception ex)
			{
				// A failure in force collect or snapshot suppresses the mail but not the cache
				// reset.
				finish = true;
				Trace.TraceError(string.Format(
					@"Snapshot operations failed with exception {0}", ex));
			}

			NamedLockRunner.RunExclusiveByName(containerId, cancel, () =>
			{
				try
				{
					bool mailingRequired =
						!finish &&
						IsOperationSupported(OperationType.SendMail);

					if (mailingRequired)
					{
						SendNotificationMail(data);
					}
				}
				finally
				{
					// The cache is reset whether or not mail was sent or failed.
					this.health.ResetCache();
				}
			});
		}

		Trace.TraceInformation("Start snapshot operations");
		// The whole local function runs under the alias lock; inside it, the mail step also takes
		// the name lock.
		NamedLockRunner.RunExclusiveByAlias(containerId, cancel, PerformAsynchronousTask);
	}

	private void ForceCollect()
	{
		try
		{
			// Guid.Parse throws on a container id that is not a GUID; the catch below only traces
			// that.
			Forcer.ForceContainerOperationsOnForceCollect(Guid.Parse(containerId));
		}
		catch (Exception ex)
		{
			Trace.TraceError(string.Format("Force collect failed with exception {0}", ex));
		}
	}

	private AuditNodeBuffer ReadVaultData(bool interactivityRequest)
	{
		IEnumerable<string> requiredNotifiers = GetRequiredNotifiers();
		AuditNodeBuffer data = new AuditNodeBuffer(this.info, this.log);

		// Keys are added only when the connection succeeded; a daily task whose connection failed,
		// for example, gets an empty buffer.
		bool holderNotNeeded = interactivityRequest;
		if (!holderNotNeeded)
		{
			data.AddAllKeys(requiredNotifiers);
		}

		return data;
	}

	private IEnumerable<string> GetRequiredNotifiers()
	{
		// Ids are added in the order logon, snapshot, DML, restore. The same list feeds both
		// taskState registration and the buffer keys.
		List<string> notifierList = new List<string>();

		bool logonRequired = IsOperationSupported(OperationType.Logons);
		if (logonRequired)
		{
			notifierList.Add(TraceNotifier.TaskId);
		}

		bool snaphotRequired = IsOperationSupported(OperationType.Snapshot);
		if (snaphotRequired)
		{
			notifierList.Add(SessionSaveTask.TaskId);
		}

		bool dmlRequired = IsOperationSupported(OperationType.Dml);
		if (dmlRequired)
		{
			notifierList.Add(DmlAuditNotifier.TaskId);
		}

		bool restoreRequired = IsOperationSupported(OperationType.RestoreBackup);
		if (restoreRequired)
		{
			notifierList.Add(RestoreHistoryCollector.TaskId);
		}

		IEnumerable<string> result = notifierList;
		return result;
	}

	private ConnectionFactory InitializeConnection(DataClassificationOmit dataClassificationOmit)
	{
		// Retrying defaults to true when there is no maintenance section.
		bool retrySqlConnections = true;
		if (config?.MaintenanceConfiguration != null)
		{
			retrySqlConnections = config.MaintenanceConfiguration.RetryWarningConnectionProcessing;
		}

		ServerCollectionTask provider = new ServerCollectionTask(
			this.info,
			this.managers,
			dataClassificationOmit,
			retrySqlConnections,
			IsDailyTask(),
			this.health,
			this.taskState,
			this.log,
			this.cancel);
		// Exceptions from Execute propagate to PerformTask, which then switches to interactive
		// mode.
		provider.Execute();

		ConnectionFactory result = provider.GetConnectionFactory();
		return result;
	}

	private void SendNotificationMail(AuditNodeBuffer data)
	{
		try
		{
			// Returning here still runs the finally, so storages are purged even when no mail is
			// sent.
			if (!info.HasRecipients)
			{
				return;
			}

			// Only enabled admin addresses receive the report.
			IEnumerable<string> addresses = info.LstAdminAddrs
				.Where(address => address.Enabled)
				.Select(address => address.Address);

			using (LicenseMailSender sender = new LicenseMailSender(XsltPack.Normal, info.ManagedObjectGuid, log, addresses, data, cancel))
			{
				sender.Prepare(info, license);
				sender.AddReport(info, license, false, health.GetAllEvents(taskState.GetState()));
				sender.Send();
			}
		}
		finally
		{
			data.PurgeStorages();
		}
	}

	private void HandleTaskException(Exception ex)
	{
		Trace.TraceError(@"Background task failed: " + ex);
		this.log.WriteErrorEvent(EventMessages.CollectorError, ex);
	}

	/// <summary>
	/// Here factory is the node buffer and dbFactory is the connection factory.
	/// </summary>
	private void GetAndDispatchNotifications(AuditNodeBuffer factory, INodePatcher nodePatcher, ConnectionFactory dbFactory)
	{
		EventChangeProcessor processor = new EventChangeProcessor(info, log, factory, nodePatcher, cancel);
		try
		{
			List<INotifier> notifierList = new List<INotifier>();

			bool logonRequired = IsOperationSupported(OperationType.Logons);
			if (logonRequired)
			{
				notifierList.Add(new TraceNotifier(info, health, dbFactory, cancel));
			}

			bool dmlRequired = IsOperationSupported(OperationType.Dml);
			if (dmlRequired)
			{
				notifierList.Add(new DmlAuditNotifier(info, health, factory, dbFactory, nodePatcher, omits, cancel));
			}

			bool restoreRequired = IsOperationSupported(OperationType.RestoreBackup);
			if (restoreRequired)
			{
				notifierList.Add(new RestoreHistoryCollector(info, health, factory, dbFactory, nodePatcher, omits, cancel));
			}

			// Only notifiers that also implement IEventNotifier feed the change processor, which
			// then runs on its own thread.
			List<IEventNotifier> conversionPerforming = notifierList.OfType<IEventNotifier>().ToList();
			Thread conversionPerformerThread = null;
			bool conversionIsRequired = CollectionHelper.HasListItems(conversionPerforming);
			if (conversionIsRequired)
			{
				processor.Init(conversionPerforming);
				conversionPerformerThread = new Thread(processor.StartProcessing);
				conversionPerformerThread.Start();
			}

			IEnumerable<Action> enumerable = notifierList.Select(notifier => new Action(() => this.SafeInvoke(notifier)));
			// Each notifier runs through SafeInvoke in its own asynchronous delegate call, and the
			// wait handles are collected so all of them can be awaited.
			var handles = enumerable.Select(action => action.BeginInvoke(null, null).AsyncWaitHandle).ToArray();
			if (conversionPerformerThread != null)
			{
				// The processor thread is joined before waiting on the notifier handles, and keys
				// are released only after both have finished.
				conversionPerformerThread.Join();
			}

			WaitHandle.WaitAll(handles);
			foreach (var notifier in notifierList)
			{
				factory.ReleaseKey(notifier.NotifierId);
			}
		}
		finally
		{
			((IDisposable)processor).Dispose();
		}
	}

	private void SafeInvoke(INotifier notifier)
	{
		string id = notifier.NotifierId;
		try
		{
			string startMessage = @"Performing notifier: " + id;
			Trace.TraceInformation(startMessage);
			notifier.Run();
			return;
		}
		catch (OperationCanceledException)
		{
			string canceledMessage = @"Notifier performing was canceled: " + id;
			Trace.TraceInformation(canceledMessage);
			return;
		}
		catch (Exception ex)
		{
			// Other failures are traced and logged but not rethrown, so one notifier's failure
			// does not stop the others.
			Trace.TraceError(string.Format(@"Notifier ({0}) execution failed with exception  = {1}", id, ex));
			log.WriteErrorEvent(EventMessages.CollectorError, ex);
		}
	}

	private bool IsOperationSupported(OperationType taskType)
	{
		bool supported = OperationTypeHelper.HasOperation(this.taskParameters.GetOperationType(), taskType);
		bool result;
		if (supported)
		{
			result = true;
		}
		else
		{
			bool daily = IsDailyTask();
			if (daily)
			{
				// For a daily task whose own type lacks Snapshot, a Snapshot check still passes
				// through the second field. A sync task gets only the first field's defaults, and
				// a status task gets nothing beyond its own type.
				result = 
					OperationTypeHelper.HasOperation(_dailyTaskSupported, taskType) || 
					OperationTypeHelper.HasOperation(_dailyAndSyncOrStatusTasksSupported, taskType);
			}
			else
			{
				bool sync = IsSyncTask();
				result = sync && OperationTypeHelper.HasOperation(_dailyTaskSupported, taskType);
			}
		}

		return result;
	}
}

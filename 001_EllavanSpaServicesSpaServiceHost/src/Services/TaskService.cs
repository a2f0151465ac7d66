/*
 * Runs the daily data collection for one container across its configured hosts, then builds and
 * emails a change summary report. Execute marks every host unreachable, starts a collection task
 * on each host's service provider and stores each returned report parameter set in a shared cache.
 * It then polls each host until none reports Running, and finally turns the cache into ReportJob
 * items for the email report. A license check at the start can swap the whole run for a license
 * expired email. Other public methods answer status and log level queries per container or per
 * host from the same provider dictionary, so Dispose must come last.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using Common.Logging;
using Ellavan.AuditCore;
using Ellavan.Common.DataPathResolver;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Configurations;
using Ellavan.Spa.Common.ContextProvider;
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Common.Core.Configurations;
using Ellavan.Spa.Common.Core.Configurations.Interfaces;
using Ellavan.Spa.Common.Core.Health;
using Ellavan.Spa.Common.Core.License;
using Ellavan.Spa.Common.Core.Logging;
using Ellavan.Spa.Common.Core.Reports;
using Ellavan.Spa.Common.Core.Reports.Email;
using Ellavan.Spa.Common.Core.Tasks;
using Ellavan.Spa.Common.Data;
using Ellavan.Spa.Common.Helpers;
using Ellavan.Spa.Common.Services;
using Ellavan.Spa.Common.Storage;
using Ellavan.Spa.Core;
using Ellavan.Spa.Core.Common;
using Ellavan.Spa.Core.Common.Configurations;
using Ellavan.Spa.Core.Common.Configurations.Nodes;
using Ellavan.Spa.Core.Configurations;
using Ellavan.Spa.Core.Logging;
using Ellavan.Spa.Core.Reports;
using Ellavan.Spa.Core.Reports.Email;
using Ellavan.Spa.Core.Services;
using Ellavan.Spa.Services.Interfaces;
using Ellavan.Spa.Services.SpaServiceHost.Clients;
using Ellavan.Spa.Services.SpaServiceHost.Configurations;
using CollectorNode2 = Ellavan.Spa.Common.Core.Configurations.Nodes.CollectorNode2;
using ConfigurationHelper = Ellavan.Spa.Common.Core.Configurations.ConfigurationHelper;
using CoreConfigurationHelper = Ellavan.Spa.Core.Common.Configurations.ConfigurationHelper;
using HostConfigurationHelper = Ellavan.Spa.Common.Core.Configurations.HostConfigurationHelper;
using ServiceHostConfigurationHelper = Ellavan.Spa.Services.SpaServiceHost.Configurations.HostConfigurationHelper;
using IServiceProvider = Ellavan.Spa.Services.SpaServiceHost.Clients.IServiceProvider;
using LogEventLevel = Ellavan.Spa.Common.Core.Logging.LogEventLevel;
using ServiceLogEventLevel = Ellavan.Spa.Services.Interfaces.LogEventLevel;
using ServiceConfiguration = Ellavan.Spa.Core.Configurations.Interfaces.Configuration;
using TaskStatus = Ellavan.Spa.Services.Interfaces.TaskStatus;
using EmailReportType = Ellavan.Spa.Common.Core.Configurations.Interfaces.EmailReportType;

namespace Ellavan.Spa.Services.SpaServiceHost.Services
{
	internal sealed partial class TaskService : IDisposable
	{
		/// <summary>
		/// Raised synchronously from InternalExecute after all hosts are put in the unreachable set
		/// and before the report configuration is read.
		/// </summary>
		public event EventHandler OnDefaultDataCollectionStarted;
		private static readonly ILog s_Log = LogManager.GetCurrentClassLogger();
		/// <summary>
		/// Every value of the LogEventLevel enum. SendEmailReport passes it to each health
		/// provider's SetReportedLogLevels.
		/// </summary>
		private static readonly HashSet<LogEventLevel> s_LogLevels = Enum.GetValues(typeof(LogEventLevel)).Cast<LogEventLevel>().ToHashSet();

		private readonly string m_ContainerId;
		private readonly IManagedObjectNode m_CollectorNode;
		private readonly ILicenseManager m_Lm;
		private readonly IHealthDataProvider m_HealthDataProvider;
		private readonly IStorage<LogEventLevel> m_LevelsStorage;
		private readonly IContextProvider<string, LogEventLevel> m_LevelsProvider;
		private readonly IContextProvider<string, Dictionary<HostItemKey, LogEventLevel>> m_LevelsProvider2;
		private readonly RepositoryConfiguration m_RepositoryConfiguration;
		private readonly HostLogEventFactory m_HostLogEventFactory;
		private readonly CancellationToken m_CancellationToken;
		private readonly Func<HostItemKey, IHealthDataProvider> m_HealthDataFactory;
		private readonly Func<Dictionary<HostItemKey, HashSet<LogEventLevel>>> m_GetReportedLogLevels;
		private readonly IHostConfigurationManager<HostItemKey, SpaServiceConfiguration> m_HostConfigurationManager;
		/// <summary>
		/// Shared with the caller. GetContainerTaskStatus reports Running while the container id is
		/// in this set.
		/// </summary>
		private readonly ConcurrentSet<string> m_ActiveTasks;
		/// <summary>
		/// Shared with the caller. InternalExecute adds every active host key to it, and
		/// GetItemTaskStatus answers Running for any key it holds.
		/// </summary>
		private readonly ConcurrentSet<HostItemKey> m_UnreachableServices;
		/// <summary>
		/// Maps each host key to the client used to reach that host's task and health services. It
		/// is set once by a constructor through SetActiveServices.
		/// </summary>
		private IDictionary<HostItemKey, IServiceProvider> m_ActiveServices;
		/// <summary>
		/// True only when this instance built the providers itself, so Dispose knows whether to
		/// dispose them or only clear the map.
		/// </summary>
		private bool m_ActiveServicesNeedDispose;

		public TaskService(string containerId,
			IManagedObjectNode collectorNode,
			IDataPathResolver dataPathResolver,
			IHostConfigurationManager<HostItemKey, SpaServiceConfiguration> hostConfigurationManager,
			ConfigurationManager spaServiceConfigurationManager,
			ILicenseManager lm,
			IHealthDataProvider healthDataProvider,
			IStorage<LogEventLevel> levelsStorage,
			IContextProvider<string, LogEventLevel> levelsProvider,
			IContextProvider<string, Dictionary<HostItemKey, LogEventLevel>> ls2,
			Func<Dictionary<HostItemKey, HashSet<LogEventLevel>>> getReportedLogLevels,
			Func<HostItemKey, IHealthDataProvider> healthDataFactory,
			ConcurrentSet<string> activeTasks,
			ConcurrentSet<HostItemKey> unreachableServices,
			ICreationPolicy<ITimerTaskScheduler> taskSchedulerCreationPolicy,
			IThreadingModel serviceThreadingModel,
			CancellationToken cancellationToken,
			IServicePingConfiguration servicePingConfiguration = null)
		{
			m_ContainerId = containerId;
			m_CollectorNode = collectorNode;
			m_Lm = lm;
			m_HealthDataProvider = healthDataProvider;
			m_LevelsStorage = levelsStorage;
			m_LevelsProvider = levelsProvider;
			m_LevelsProvider2 = ls2;
			m_CancellationToken = cancellationToken;
			m_HostConfigurationManager = hostConfigurationManager;
			m_HealthDataFactory = healthDataFactory;
			m_GetReportedLogLevels = getReportedLogLevels;
			m_ActiveTasks = activeTasks;
			m_UnreachableServices = unreachableServices;
			m_HostLogEventFactory = new HostLogEventFactory();
			// The repository store path read here is later combined with the container id to build
			// the email data folder.
			m_RepositoryConfiguration = CommonConfigurationHelper.GetRepositoryConfiguration(dataPathResolver);

			// Providers built here belong to this instance, so they are disposed in Dispose.
			SetActiveServices(GetActiveServices(hostConfigurationManager, spaServiceConfigurationManager, servicePingConfiguration), true);
		}

		/// <summary>
		/// Wraps providers supplied by the caller. It copies the dictionary so that clearing it in
		/// Dispose leaves the caller's map intact, and it never disposes the providers. Every other
		/// field keeps its default value.
		/// </summary>
		public TaskService(IDictionary<HostItemKey, IServiceProvider> activeServices)
		{
			if (activeServices == null)
			{
				throw new ArgumentNullException(nameof(activeServices));
			}

			SetActiveServices(new Dictionary<HostItemKey, IServiceProvider>(activeServices), false);
		}

		private void SetActiveServices(IDictionary<HostItemKey, IServiceProvider> services, bool needDispose)
		{
			if (services == null)
			{
				throw new ArgumentNullException(nameof(services));
			}

			m_ActiveServices = services;
			m_ActiveServicesNeedDispose = needDispose;
		}

		public DefaultDataCollectionTaskResult ExecuteDefaultDataCollectionTask(bool tryAgentDeploy)
		{
			return Execute(tryAgentDeploy);
		}

		/// <summary>
		/// Runs InternalExecute with a zero timer interval. Cancellation becomes a result built
		/// with true and no levels. Any other failure is logged to the container health data and
		/// rethrown.
		/// </summary>
		public DefaultDataCollectionTaskResult Execute(bool tryAgentDeploy)
		{
			try
			{
				var reportedLevels = InternalExecute(TimeSpan.Zero, tryAgentDeploy);

				var result = new DefaultDataCollectionTaskResult(false);
				result.ReportedLogLevels.Assign(reportedLevels);
				return result;
			}
			catch (OperationCanceledException)
			{
				LogUtils.LogOperationCanceled(s_Log);
				return new DefaultDataCollectionTaskResult(true);
			}
			catch (Exception reason)
			{
				HostLogUtils.LogUnexpectedError(m_HealthDataProvider, reason);
				throw;
			}
		}

		/// <summary>
		/// Steps run in order: mark hosts unreachable, raise the event, resolve the enabled
		/// recipients and the email folder, check the license, start collection on every host, wait
		/// for all of them, then report. If the license check fails, an empty level set comes back
		/// and no collection starts.
		/// </summary>
		private HashSet<LogEventLevel> InternalExecute(TimeSpan timerInterval, bool tryAgentDeploy)
		{
			EnsureActiveServices(m_ActiveServices.Keys);

			OnDefaultDataCollectionStarted?.Invoke(this, EventArgs.Empty);

			var reportConfiguration = GetReportConfiguration();
			// Only enabled recipients are kept. Addresses are compared without case, so "A@x" and
			// "a@x" count as one recipient.
			var recipients = new HashSet<string>(reportConfiguration.Recipients.Where(x => x.Value.Enabled).Select(x => x.Value.Email), StringComparer.OrdinalIgnoreCase);
			var emailDataFolder = GetEmailDataFolder(m_RepositoryConfiguration.StoreDataPath, m_ContainerId);

			if (!CheckRecipients(recipients, emailDataFolder))
			{
				return new HashSet<LogEventLevel>();
			}

			var isLicenseExpired = GetIsLicenseExpired();
			var serviceCache = new Dictionary<HostItemKey, ChangeSummaryReportParameters>();
			HashSet<LogEventLevel> reportedLevels;

			try
			{
				s_Log.DebugFormat("Data collection task for the container [{0}] started", m_ContainerId);

				// Each action is built lazily and writes its host's result into serviceCache under
				// its key. The keys come from a dictionary, so the Add calls cannot collide.
				ExceptionHelper.ExecuteWithCollectAllException<Exception>(m_ActiveServices.Select(x => CreateLazyRunDataCollectionAction(x, timerInterval, tryAgentDeploy, serviceCache)), "Start data collection task for the container failed");

				s_Log.DebugFormat("Wait till data collection task for the container [{0}] is complete", m_ContainerId);

				WaitDataCollectionComplete(m_ActiveServices);
			}
			finally
			{
				// Sits in the finally block so a report is tried even when starting or waiting
				// failed. If cancellation was requested, this throws first, no report is made, and
				// the OperationCanceledException replaces any earlier exception.
				m_CancellationToken.ThrowIfCancellationRequested();
				s_Log.DebugFormat("Start report generation for the container [{0}]", m_ContainerId);
				reportedLevels = GenerateReport(serviceCache, reportConfiguration.EmailReportType, recipients, isLicenseExpired, emailDataFolder);
			}

			return reportedLevels;
		}

		private void EnsureActiveServices(IEnumerable<HostItemKey> keys)
		{
			foreach (var key in keys)
			{
				m_UnreachableServices.Add(key);
			}
		}

		/// <summary>
		/// Builds a disposable CollectorNode2 around the collector's node and returns
		/// CollectWorkstation's answer. The finally block disposes the node even when construction
		/// or the call throws.
		/// </summary>
		private bool GetIsLicenseExpired()
		{
			CollectorNode2 collectorNode = null;
			try
			{
				collectorNode = new CollectorNode2(m_CollectorNode.GetSpaCollectorNode(), true);

				return ConfigurationHelper.CollectWorkstation(collectorNode, true, false);
			}
			finally
			{
				collectorNode?.Dispose();
			}
		}

		/// <summary>
		/// A report is produced only when CheckTimeForProcessing finds the service configuration
		/// enabled. Failures other than cancellation are logged and swallowed. Cancellation is
		/// passed to ExecuteNoThrowAction as the one exception type to let through. Without a
		/// report, an empty set is returned.
		/// </summary>
		private HashSet<LogEventLevel> GenerateReport(
			IDictionary<HostItemKey, ChangeSummaryReportParameters> serviceCache,
			EmailReportType emailReportType,
			HashSet<string> recipients,
			bool isLicenseExpired,
			string emailDataFolder)
		{

			HashSet<LogEventLevel> reportedLevels = null;
			if (CheckTimeForProcessing())
			{
				ActionHelper.ExecuteNoThrowAction(() => reportedLevels = GenerateReportAsync(serviceCache, emailReportType, recipients, isLicenseExpired, emailDataFolder), ex => HandleExceptionForScheduledEvents("Send email report task failed", ex), typeof(OperationCanceledException));
			}
			return reportedLevels ?? new HashSet<LogEventLevel>();
		}

		/// <summary>
		/// Builds one ReportJob for each cached host whose collection call returned parameters.
		/// Hosts that failed are cached as null and are skipped here. If any job fails to build,
		/// the jobs already created are disposed before the exception is rethrown.
		/// </summary>
		private ICollection<ReportJob> GetChangeItems(IDictionary<HostItemKey, ChangeSummaryReportParameters> serviceCache)
		{
			var result = new List<ReportJob>();

			try
			{
				var parameters = serviceCache.Where(x => x.Value != null);
				foreach (var itemParameters in parameters)
				{
					// A health provider is opened on the host's own HealthDataPath,
					// single-threaded, with a writer that discards output. Detach below is how
					// that provider reaches the job.
					using (var healthDataProvider = WrappersHelper.CreateResourceWrapper<IHealthDataProvider>(HealthDataProviderFactory.GetDefault(HealthDataProviderFactory.GetDefaultStorageAccessor(itemParameters.Value.HealthDataPath), new SingleThreadedModel(), new NullDataSetWriter<LogEventInfo>())))
					{
						var reportData = RepositoryReportBuilder.GetReport(itemParameters.Value, m_HealthDataProvider, m_HostLogEventFactory, true);
						var key = new HostItemKey(itemParameters.Key);
						var changeItems = new ReportJob(GetProductName(key), key, healthDataProvider.Detach(), reportData);
						result.Add(changeItems);
					}
				}
			}
			catch
			{
				Utils.Dispose(result, false);
				throw;
			}

			return result;
		}

		/// <summary>
		/// Polls every host about once a second on a private copy of the map and drops each host
		/// whose status is no longer Running. Example: with three hosts where one call fails, the
		/// failing host's status is null, so it leaves on the first pass. The wait on the token's
		/// handle ends early on cancellation, and the next line then throws.
		/// </summary>
		private void WaitDataCollectionComplete(IDictionary<HostItemKey, IServiceProvider> activeServices)
		{
			var services = new Dictionary<HostItemKey, IServiceProvider>(activeServices);
			var delayTime = TimeSpan.FromSeconds(1);
			while (services.Any())
			{
				m_CancellationToken.WaitHandle.WaitOne(delayTime);
				m_CancellationToken.ThrowIfCancellationRequested();
				services.RemoveWhere(x => IsDataCollectionFinished(services[x], x));
			}
		}

		private bool IsDataCollectionFinished(IServiceProvider serviceProvider, HostItemKey key)
		{
			var status = GetDefaultDataCollectionTaskStatus(serviceProvider, key);
			// A null status means the status call failed. That host counts as finished, so one
			// unreachable host cannot hold up the wait forever.
			return !status.HasValue || status.Value != TaskStatus.Running;
		}

		/// <summary>
		/// Returns the host's report parameters. Any failure except cancellation is logged, written
		/// as a connect error to that host's health data, and turned into null, which
		/// GetChangeItems then skips.
		/// </summary>
		private ChangeSummaryReportParameters RunDataCollectionTask(IServiceProvider serviceProvider, TimeSpan timerInterval, bool tryAgentDeploy, HostItemKey key)
		{
			try
			{
				using (var wrapper = GetTaskService(serviceProvider))
				{
					return wrapper.Get().ScheduleDefaultDataCollectionTask(timerInterval, tryAgentDeploy);
				}
			}
			catch (OperationCanceledException)
			{
				// Cancellation is rethrown, and a failed ping also reaches here because
				// GetTaskService turns it into OperationCanceledException.
				throw;
			}
			catch (Exception ex)
			{
				s_Log.Error($"Host '{key}' is unavailable. Cause: {ex}");
				m_HealthDataFactory(key).AppendRecord(HostEventsHelper.GetConnectItemError(key.ItemValue, ex.Message));
				return null;
			}
		}

		/// <summary>
		/// Asks the host whether an agent deployment is running. When the host cannot be reached,
		/// it records the error and answers false.
		/// </summary>
		private bool GetIsActive(IServiceProvider serviceProvider, HostItemKey key)
		{
			try
			{
				using (var wrapper = GetTaskService(serviceProvider))
				{
					return wrapper.Get().IsAgentDeploying();
				}
			}
			catch (OperationCanceledException)
			{
				throw;
			}
			catch (Exception ex)
			{
				s_Log.Error($"Host '{key}' is unavailable. Cause: {ex}");
				m_HealthDataFactory(key).AppendRecord(HostEventsHelper.GetConnectItemError(key.ItemValue, ex.Message));
				return false;
			}
		}

		private TaskStatus? GetDefaultDataCollectionTaskStatus(IServiceProvider serviceProvider, HostItemKey key)
		{
			try
			{
				using (var wrapper = GetTaskService(serviceProvider))
				{
					return wrapper.Get().GetDefaultDataCollectionTaskStatus();
				}
			}
			catch (OperationCanceledException)
			{
				throw;
			}
			catch (Exception ex)
			{
				s_Log.Error($"Host '{key}' is unavailable. Cause: {ex}");
				m_HealthDataFactory(key).AppendRecord(HostEventsHelper.GetConnectItemError(key.ItemValue, ex.Message));
				return null;
			}
		}

		/// <summary>
		/// Same error handling as GetDefaultDataCollectionTaskStatus, but it asks for the
		/// synchronization task status.
		/// </summary>
		private TaskStatus? GetItemsTaskStatus(IServiceProvider serviceProvider, HostItemKey key)
		{
			try
			{
				using (var wrapper = GetTaskService(serviceProvider))
				{
					return wrapper.Get().GetSynchronizationTaskStatus();
				}
			}
			catch (OperationCanceledException)
			{
				throw;
			}
			catch (Exception ex)
			{
				s_Log.Error($"Host '{key}' is unavailable. Cause: {ex}");
				m_HealthDataFactory(key).AppendRecord(HostEventsHelper.GetConnectItemError(key.ItemValue, ex.Message));
				return null;
			}
		}

		/// <summary>
		/// Keeps only the levels whose event count is not zero. If the host cannot be reached, the
		/// set holds just UnreachableService, so callers still see a level for that host.
		/// </summary>
		private HashSet<ServiceLogEventLevel> GetServiceLogLevels(IServiceProvider serviceProvider, HostItemKey key)
		{
			try
			{
				using (var wrapper = GetHealthService(serviceProvider))
				{
					return wrapper.Get().GetLogEventsSummary().Where(x => x.Value != 0).Select(x => x.Key).ToHashSet();
				}
			}
			catch (OperationCanceledException)
			{
				throw;
			}
			catch (Exception ex)
			{
				s_Log.Error($"Host '{key}' is unavailable. Cause: {ex}");
				m_HealthDataFactory(key).AppendRecord(HostEventsHelper.GetConnectItemError(key.ItemValue, ex.Message));
				return new HashSet<ServiceLogEventLevel> { ServiceLogEventLevel.UnreachableService };
			}
		}

		/// <summary>
		/// Running while the container id is in the shared active set, Completed once the health
		/// data says the daily task finished, and null otherwise.
		/// </summary>
		public TaskStatus? GetContainerTaskStatus()
		{
			if (m_ActiveTasks.Contains(m_ContainerId))
			{
				return TaskStatus.Running;
			}

			if (m_HealthDataProvider.IsDailyTaskHasBeenCompleted())
			{
				return TaskStatus.Completed;
			}

			return null;
		}

		/// <summary>
		/// Joins the nonzero levels from the container health summary with the single level stored
		/// for the container. The stored value is always included, even when it is the enum
		/// default.
		/// </summary>
		public HashSet<LogEventLevel> GetContainerLevels()
		{
			return LoadLevels().Concat(GetReportLevels().ToEnumerable()).ToHashSet();
		}

		private HashSet<LogEventLevel> LoadLevels()
		{
			return m_HealthDataProvider.GetLogEventsSummary().Where(x => x.Value != 0).Select(x => x.Key).ToHashSet();
		}

		private LogEventLevel GetReportLevels()
		{
			return m_LevelsProvider.Get(m_ContainerId);
		}

		public Dictionary<HostItemKey, HashSet<LogEventLevel>> GetItemsLevels()
		{
			// Contacts each host in turn. An unreachable host still gets an entry, filled by the
			// fallback in GetServiceLogLevels.
			return m_ActiveServices.ToDictionary(x => x.Key, x => GetItemLogLevels(x.Value, x.Key));
		}

		public Dictionary<HostItemKey, TaskStatus?> GetItemsTaskStatus()
		{
			return m_ActiveServices.ToDictionary(x => x.Key, x => GetItemTaskStatus(x.Value, x.Key));
		}

		/// <summary>
		/// Keys still in the unreachable set report Running before any remote call is made.
		/// Otherwise only Running and Completed pass through, and any other status, or a failed
		/// call, gives null.
		/// </summary>
		private TaskStatus? GetItemTaskStatus(IServiceProvider serviceProvider, HostItemKey key)
		{
			if (m_UnreachableServices.Contains(key))
			{
				return TaskStatus.Running;
			}

			var status = GetDefaultDataCollectionTaskStatus(serviceProvider, key);
			if (status == TaskStatus.Running)
			{
				return TaskStatus.Running;
			}

			if (status == TaskStatus.Completed)
			{
				return TaskStatus.Completed;
			}

			return null;
		}

		private HashSet<LogEventLevel> GetItemLogLevels(IServiceProvider serviceProvider, HostItemKey key)
		{
			// Host-reported levels, converted to the local enum, plus the stored level for this
			// key. When the key is not stored, TryGetValue supplies default(LogEventLevel), and
			// that value is still added.
			return GetLogLevels(serviceProvider, key).Concat(GetLevels(key).ToEnumerable()).ToHashSet();
		}

		private HashSet<LogEventLevel> GetLogLevels(IServiceProvider serviceProvider, HostItemKey key)
		{
			return new HashSet<LogEventLevel>(GetServiceLogLevels(serviceProvider, key).Select(Core.Services.TypeConverter.Convert));
		}

		private LogEventLevel GetLevels(HostItemKey key)
		{
			// The stored map is looked up by the key's container id, then by the full key.
			return m_LevelsProvider2.Get(key.ContainerId).TryGetValue(key, default(LogEventLevel));
		}

		public void Dispose()
		{
			// Only providers built by the first constructor are disposed. The map is cleared in
			// both cases, so later item queries find no hosts.
			if (m_ActiveServicesNeedDispose)
			{
				Utils.Dispose(m_ActiveServices.Values, false);
			}
			m_ActiveServices.Clear();
		}

		#region email generation part

		/// <summary>
		/// Nothing runs until the returned action is invoked. The key, provider and cache are
		/// captured, so each action writes only its own host's entry.
		/// </summary>
		private Action CreateLazyRunDataCollectionAction(KeyValuePair<HostItemKey, IServiceProvider> itemKeyProviderPair, TimeSpan timerInterval, bool tryAgentDeploy, IDictionary<HostItemKey, ChangeSummaryReportParameters> serviceCache)
		{
			return () => serviceCache.Add(itemKeyProviderPair.Key, RunDataCollectionTask(itemKeyProviderPair.Value, timerInterval, tryAgentDeploy, itemKeyProviderPair.Key));
		}

		/// <summary>
		/// Passes the full level set to each health provider's SetReportedLogLevels and keeps what
		/// comes back. If sending fails, the catch block hands those same sets to
		/// SetNotReportedLogLevels and saves the stored levels back, so the next run can report
		/// them again.
		/// </summary>
		private HashSet<LogEventLevel> SendEmailReport(
			ICollection<ReportJob> changeItems,
			bool isLimitedMode,
			HashSet<string> recipients,
			EmailReportType emailReportType,
			string emailDataFolder)
		{
			s_Log.Info("AuditCore email report generation is running...");

			var emailHelper = GetEmailReportHelper(recipients, emailDataFolder);
			var handler = new SendEmailHandler(m_HostLogEventFactory, m_HealthDataProvider);
			var containerReportedLevels = m_HealthDataProvider.SetReportedLogLevels(s_LogLevels);
			// Keyed by host key. Two jobs with the same key would make ToDictionary throw before
			// the try block starts.
			var itemsReportedLevels = changeItems.ToDictionary(x => x.GetItemKey(), x => x.GetHealthProvider().SetReportedLogLevels(s_LogLevels));
			var otherItemsReportedLevels = m_GetReportedLogLevels();
			var itemsLevels = itemsReportedLevels.SelectMany(x => x.Value).Union(otherItemsReportedLevels.SelectMany(x => x.Value));
			var loadReportLogLevels = m_LevelsStorage.Load();
			// The returned set joins the item levels, the levels from other hosts, the container
			// levels and the single stored level.
			var reportedLevels = itemsLevels.Union(containerReportedLevels).Union(loadReportLogLevels.ToEnumerable()).ToHashSet();
			try
			{
				emailHelper.EmailSended += handler.OnEmailSended;
				// GetIACNodes is wrapped without being called, so report nodes are built only when
				// the email helper asks for them.
				var storageAccessorCreationPolicy = new CreationPolicyAdapter<IEnumerable<IACNode>>(() => GetIACNodes(changeItems));
				changeItems.ToDictionary(x => x.GetItemKey().ItemId, x => x.GetHealthProvider());

				// The email goes out only if there is at least one job or at least one entry from
				// m_GetReportedLogLevels. Otherwise generation is just logged as skipped, but the
				// levels are still returned.
				if (itemsReportedLevels.Any() || otherItemsReportedLevels.Any())
				{
					emailHelper.SendReport(storageAccessorCreationPolicy, isLimitedMode, emailReportType, reportedLevels);
					s_Log.Info("AuditCore email report generation is complete");
				}
				else
				{
					s_Log.Info("Email report generation is skipped");
				}

				return reportedLevels;
			}
			catch
			{
				m_HealthDataProvider.SetNotReportedLogLevels(containerReportedLevels);

				foreach (var changeItem in changeItems)
				{
					changeItem.GetHealthProvider().SetNotReportedLogLevels(itemsReportedLevels[changeItem.GetItemKey()]);
				}

				m_LevelsStorage.Save(loadReportLogLevels);
				throw;
			}
			finally
			{
				// Runs on every exit path, so the handler never stays attached to the helper.
				emailHelper.EmailSended -= handler.OnEmailSended;
			}
		}

		/// <summary>
		/// Lazy iterator. Each job's report data is read only when the enumeration reaches it, and
		/// cancellation is checked before each node is yielded, so a long enumeration stops
		/// quickly.
		/// </summary>
		private IEnumerable<IACNode> GetIACNodes(IEnumerable<ReportJob> changeItems)
		{
			var manObj = new CoreConfigurationHelper().GetManagedObject(m_CollectorNode);
			foreach (var changeItem in changeItems)
			{
				var reportDataReader = new EmailChangeItemsFactory<string, long>(changeItem.GetReportData().Get(), new Guid(ProductInfo.Get().CollectorId), manObj, changeItem.GetDisplayName(), m_HealthDataProvider, CultureInfo.InvariantCulture, m_HostLogEventFactory);

				var fallback = reportDataReader.Create();

				foreach (var node in fallback)
				{
					m_CancellationToken.ThrowIfCancellationRequested();
					yield return node;
				}
			}
		}

		/// <summary>
		/// Creates a provider only for configured items of this container that still appear among
		/// the collector node's items. Items that are missing are logged and skipped. On any
		/// failure, the providers created so far are disposed before the exception is rethrown.
		/// </summary>
		private IDictionary<HostItemKey, IServiceProvider> GetActiveServices(IHostConfigurationManager<HostItemKey, SpaServiceConfiguration> hostConfigurationManager, ConfigurationManager spaServiceConfigurationManager, IServicePingConfiguration servicePingConfiguration)
		{
			var result = new Dictionary<HostItemKey, IServiceProvider>();

			try
			{
				var containerItems = hostConfigurationManager.GetItems().Where(x => x.Key.ContainerId == m_ContainerId).ToList();
				var managedObjectItemKeys = ServiceHostConfigurationHelper.GetItems(m_CollectorNode);
				foreach (var configItem in containerItems)
				{
					if (managedObjectItemKeys.Contains(configItem.Key))
					{
						var serviceConfiguration = spaServiceConfigurationManager.GetItemConfiguration(m_CollectorNode, configItem, new NoLockPolicy(), true);
						var serviceProvider = Factory.GetServiceProvider(serviceConfiguration.ProviderConfigFile, servicePingConfiguration, m_CancellationToken);
						result.Add(configItem.Key, serviceProvider);
					}
					else
					{
						s_Log.DebugFormat(CultureInfo.InvariantCulture, "Item [{0}] was removed, cannot load its configuration", configItem);
					}
				}
			}
			catch
			{
				Utils.Dispose(result.Values, false);
				throw;
			}

			return result;
		}

		private string GetProductName(HostItemKey key)
		{
			// Uses the configured display name, and falls back to the key's ItemValue when the
			// item is not found or has no name.
			return m_HostConfigurationManager.TryGetItemByKey(key)?.DisplayName ?? key.ItemValue;
		}

		/// <summary>
		/// A failed ping becomes OperationCanceledException. Every caller rethrows that type
		/// instead of logging it as a host error.
		/// </summary>
		private static CustomResourceWrapper<ITaskService> GetTaskService(IServiceProvider key)
		{
			try
			{
				return key.GetTaskService();
			}
			catch (PingServiceFailedException ex)
			{
				throw new OperationCanceledException(Catalog.ServiceUnavailable, ex);
			}
		}

		private static CustomResourceWrapper<IHealthService> GetHealthService(IServiceProvider key)
		{
			try
			{
				return key.GetHealthService();
			}
			catch (PingServiceFailedException ex)
			{
				throw new OperationCanceledException(Catalog.OperationCanceled, ex);
			}
		}

		private void HandleExceptionForScheduledEvents(string errorMessage, Exception ex)
		{
			ExceptionHelper.LogException(s_Log, ex, errorMessage);
			LogUtils.LogEvent(m_HealthDataProvider, m_HostLogEventFactory.GetSendEmailUnexpectedError(ex.Message));
		}

		/// <summary>
		/// With an invalid license, it may send the license expired email (only when processing is
		/// enabled, and without throwing) and returns false so that no collection runs.
		/// </summary>
		private bool CheckRecipients(HashSet<string> recipients, string emailDataFolder)
		{
			var isLicenseValid = IsLicenseValid();

			if (!isLicenseValid)
			{
				s_Log.InfoFormat("Email report for the container [{0}] will not be generated because the current license is EXPIRED. Errors on unreachable Hosts will not be reported", m_ContainerId);
				if (CheckTimeForProcessing())
				{
					ActionHelper.ExecuteNoThrowAction(() => SendExpiredLicenseReport(recipients, emailDataFolder), ex => HandleExceptionForScheduledEvents("Send License Expired report task failed", ex));
				}

				return false;
			}

			return true;
		}

		/// <summary>
		/// Valid only when the license is neither expired nor unavailable. The license is fetched
		/// once for each check.
		/// </summary>
		private bool IsLicenseValid()
		{
			if (m_Lm.GetLicense().IsExpired)
			{
				return false;
			}

			return !m_Lm.GetLicense().IsUnavailable;
		}

		/// <summary>
		/// Loads a fresh service configuration from the collector node on every call and returns
		/// its Enabled flag.
		/// </summary>
		private bool CheckTimeForProcessing()
		{
			var configurationHelper = new CoreConfigurationHelper();
			var configuration = new ServiceConfiguration(string.Empty);
			configurationHelper.Load(m_CollectorNode, configuration, string.Empty, false);
			return configuration.Enabled;
		}

		/// <summary>
		/// The handler is attached only for the duration of the send and detached in finally, as in
		/// SendEmailReport.
		/// </summary>
		private void SendExpiredLicenseReport(HashSet<string> recipients, string emailDataFolder)
		{
			s_Log.Info("License Expired report generation is running...");
			var emailHelper = GetEmailReportHelper(recipients, emailDataFolder);
			var handler = new SendEmailHandler(m_HostLogEventFactory, m_HealthDataProvider);

			try
			{
				emailHelper.EmailSended += handler.OnEmailSended;
				emailHelper.SendExpiredLicenseReport();
				s_Log.Info("License Expired report generation is complete");
			}
			finally
			{
				emailHelper.EmailSended -= handler.OnEmailSended;
			}
		}

		private EmailReportHelper GetEmailReportHelper(HashSet<string> recipients, string emailDataFolder)
		{
			var computerName = NetworkHelper.GetCurrentComputerName();
			return new EmailReportHelper(recipients, m_ContainerId, computerName, emailDataFolder, m_Lm, ProductInfo.Get(), Catalog.PasswordExpirationAlertSubject, m_CancellationToken);
		}

		private ReportConfiguration GetReportConfiguration()
		{
			return HostConfigurationHelper.GetReportConfiguration(m_CollectorNode);
		}

		/// <summary>
		/// Example: for container "C1" on Windows, the suffix is "C1\Bin". That suffix is combined
		/// with the repository path and sub-product name, then mapped to a temp folder and to the
		/// email folder inside it.
		/// </summary>
		private static string GetEmailDataFolder(string repositoryPath, string containerId)
		{
			var binSuffix = $"{containerId}{Path.DirectorySeparatorChar}Bin";
			return CommonConfigurationHelper.GetEmailDataFolder(CommonConfigurationHelper.GetTempDataFolder(CommonConfigurationHelper.GetManagedObjectDataPath(repositoryPath, binSuffix, ProductInfo.Get().SubProductName)));
		}
		#endregion

		/// <summary>
		/// Holds one host's display name, key, detached health provider and report data for the
		/// email step. Dispose releases the health provider and the report data.
		/// </summary>
		private sealed class ReportJob : IDisposable
		{
			private readonly string m_DisplayName;
			private readonly HostItemKey m_ItemKey;
			private readonly IHealthDataProvider m_HealthDataProvider;
			private readonly CustomResourceWrapper<IReportData<string, long>> m_ReportData;

			public ReportJob(string displayName, HostItemKey itemKey, IHealthDataProvider healthDataProvider, CustomResourceWrapper<IReportData<string, long>> reportData)
			{
				m_DisplayName = displayName;
				m_ItemKey = itemKey;
				m_HealthDataProvider = healthDataProvider;
				m_ReportData = reportData;
			}

			public string GetDisplayName()
			{
				return m_DisplayName;
			}

			public HostItemKey GetItemKey()
			{
				return m_ItemKey;
			}

			public IHealthDataProvider GetHealthProvider()
			{
				return m_HealthDataProvider;
			}

			public CustomResourceWrapper<IReportData<string, long>> GetReportData()
			{
				return m_ReportData;
			}

			/// <summary>
			/// The health provider is cast to IDisposable before being disposed, then the report
			/// data wrapper is disposed.
			/// </summary>
			public void Dispose()
			{
				((IDisposable)GetHealthProvider()).Dispose();
				GetReportData().Dispose();
			}
		}
	}
}

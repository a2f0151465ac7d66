/*
 * Builds and emails change-summary reports for the monitored tenant hosts, or gathers log levels
 * without sending mail. RunReport picks one of two paths from the product info. On the SharePoint
 * path, a license check comes first. Each configured host is then locked, a data collection task
 * is scheduled on it, and all tasks are awaited before the report emails are sent. On the Teams
 * path, the tasks are scheduled and awaited the same way, and the per-tenant report items are
 * built and disposed without sending mail. Both RunReport paths unlock the hosts and release the
 * task wrappers in finally blocks. SendReport and OnCollectReportLevels merge levels from the
 * health data, the status provider and each host into a HostLogLevelResult.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Common.Logging;
using Ellavan.AuditCore;
using Ellavan.Common.DataPathResolver;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Collections;
using Ellavan.Spa.Common.ContextFactory;
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Common.Core.Configurations;
using Ellavan.Spa.Common.Core.Configurations.Interfaces;
using Ellavan.Spa.Common.Core.Health;
using Ellavan.Spa.Common.Core.License;
using Ellavan.Spa.Common.Core.Logging;
using Ellavan.Spa.Common.Core.Reports.Email;
using Ellavan.Spa.Common.Core.Tasks;
using Ellavan.Spa.Common.Data;
using Ellavan.Spa.Common.Helpers;
using Ellavan.Spa.Common.UserAgent.Interfaces;
using Ellavan.O365.SharePoint.Interfaces.ManagementApi;
using Ellavan.O365.Spa.Core;
using Ellavan.O365.Spa.Core.Configurations.Interfaces.Nodes;
using Ellavan.O365.Spa.Core.Configurations.Nodes;
using Ellavan.O365.Spa.Core.Instance;
using Ellavan.O365.Spa.Core.Logging;
using Ellavan.O365.Spa.Core.Reports;
using Ellavan.O365.Spa.Core.Reports.Email;
using InstanceConfiguration = Ellavan.O365.Spa.Core.Configurations.InstanceConfiguration;

internal sealed partial class EmailReportScheduler
{
	private static readonly ILog Log = LogManager.GetCurrentClassLogger();

	private readonly IDataPathResolver _dataPathResolver;

	private readonly IManagedObject _managedObject;

	private readonly IManagedObjectNode _managedObjectNode;

	private readonly ConcurrentDictionary<HostItemKey, IInstanceHost> _monitoringHosts;

	private readonly IHostConfigurationManager<HostItemKey, InstanceConfiguration> _monitoringHostsManager;

	private readonly ILicenseManager _licenseManager;

	private readonly CancellationToken _cancellationToken;

	private readonly DateTime _timeStamp;

	private readonly IHostLogEventFactory _logEventFactory;

	private readonly IHealthDataProvider _healthDataProvider;

	private readonly IContextFactory<IHealthDataProvider, HostItemKey> _healthDataProviderFactory;

	private readonly Ellavan.Spa.Common.Sit.StatusStorage.StatusProvider.IStatusProvider _statusProvider;

	private readonly IUserAgentProcessor<string> _userAgentProcessor;

	/// <summary>
	/// Every value of LogEventLevel, built once. SendReport copies it before passing it to
	/// SetReportedLogLevels.
	/// </summary>
	private static readonly HashSet<LogEventLevel> AllPossibleLogLevels = EnumExtensions.GetValues<LogEventLevel>().ToHashSet();

	public EmailReportScheduler(IDataPathResolver dataPathResolver, IManagedObject managedObject, IManagedObjectNode managedObjectNode, ConcurrentDictionary<HostItemKey, IInstanceHost> monitoringHosts, IHostConfigurationManager<HostItemKey, InstanceConfiguration> monitoringHostsManager, Ellavan.Spa.Common.Core.License.ILicenseManager licenseManager, IHealthDataProvider healthDataProvider, IContextFactory<IHealthDataProvider, HostItemKey> healthDataProviderFactory, Ellavan.Spa.Common.Sit.StatusStorage.StatusProvider.IStatusProvider statusProvider, IUserAgentProcessor<string> userAgentProcessor, DateTime timeStamp, Ellavan.Spa.Common.CancellationToken cancellationToken, IHostLogEventFactory logEventFactory)
	{
		_dataPathResolver = dataPathResolver;
		_managedObject = managedObject;
		_managedObjectNode = managedObjectNode;
		_monitoringHosts = monitoringHosts;
		_monitoringHostsManager = monitoringHostsManager;
		_licenseManager = licenseManager;
		_healthDataProvider = healthDataProvider;
		_healthDataProviderFactory = healthDataProviderFactory;
		_statusProvider = statusProvider;
		_userAgentProcessor = userAgentProcessor;
		_cancellationToken = cancellationToken;
		_timeStamp = timeStamp;
		_logEventFactory = logEventFactory;
	}

	/// <summary>
	/// Runs the report. Cancellation is logged and returns a result constructed with true. Any
	/// other exception is written to the health data and then rethrown.
	/// </summary>
	public HostLogLevelResult RunReport()
	{
		try
		{
			return OnProcess();
		}
		catch (OperationCanceledException)
		{
			LogUtils.LogOperationCanceled(Log);
			return new HostLogLevelResult(true);
		}
		catch (Exception e)
		{
			OnUnexpectedException(e);
			throw;
		}
	}

	/// <summary>
	/// Same error handling as RunReport, but it only collects log levels through
	/// OnCollectReportLevels and sends no email.
	/// </summary>
	public HostLogLevelResult RunCollectionReport()
	{
		try
		{
			return OnCollectReportLevels();
		}
		catch (OperationCanceledException)
		{
			LogUtils.LogOperationCanceled(Log);
			return new HostLogLevelResult(true);
		}
		catch (Exception e)
		{
			OnUnexpectedException(e);
			throw;
		}
	}

	/// <summary>
	/// Only records the error in the health data provider; the callers rethrow the exception
	/// themselves.
	/// </summary>
	private void OnUnexpectedException(Exception e)
	{
		var healthDataWriter = _healthDataProvider;
		HostLogUtils.LogUnexpectedError(healthDataWriter, e, false);
	}

	private HostLogLevelResult OnProcess()
	{
		return ProductInfo.Get().IsTeams ? OnProcessTeams() : OnProcessSpo();
	}

	private HostLogLevelResult OnProcessSpo()
	{
		// Recipients are matched case-insensitively, so "A@x" and "a@x" count as one address.
		// Disabled recipients are dropped before the set is filled.
		SystemInfoLogger.LogCommonInfo(ProductInfo.Get());

		RepositoryConfiguration repositoryConfiguration = CommonConfigurationHelper.GetRepositoryConfiguration(_dataPathResolver);
		ReportConfiguration reportConfiguration = GetReportConfiguration();
		HashSet<string> recipientEmails = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
		recipientEmails.Assign(reportConfiguration.Recipients.Where((KeyValuePair<Guid, Recipient> item) => item.Value.Enabled).Select((KeyValuePair<Guid, Recipient> item) => item.Value.Email));

		string emailFolder = GetEmailFolder(repositoryConfiguration.Path);
		// When the license check fails, the expired-license email is sent instead, and no host is
		// locked and no task is scheduled.
		if (!IsConditionalToGetAndSendReport(recipientEmails, emailFolder)) return new HostLogLevelResult(false);

		_cancellationToken.ThrowIfCancellationRequested();
		bool isLocal = IsNodeMachine();

		var hostList = new List<IInstanceHost>();
		var tasksByOrganization = new Dictionary<ReferenceCountWrapper<Task>, KeyValuePair<string, ChangeSummaryReportParameters>>();

		try
		{
			// Hosts with no configuration are skipped. A host is added to hostList only after Lock
			// returns, so the finally block unlocks only hosts that were locked.
			foreach (KeyValuePair<HostItemKey, IInstanceHost> item in _monitoringHosts)
			{
				InstanceConfiguration instanceConfig = _monitoringHostsManager.TryGetItemByKey(item.Key);

				if (instanceConfig != null)
				{
					item.Value.Lock();
					hostList.Add(item.Value);

					ChangeSummaryReportParameters changeSummaryReportParameters = CreateReportParameters(repositoryConfiguration.Path, instanceConfig, _timeStamp, GetItemName(item.Key));
					// A zero delay asks the task manager to start the collection at once. The
					// returned wrapper is released in the finally block.
					var taskWrapper = item.Value.GetTaskManager().ScheduleDefaultDataCollectionTask(TimeSpan.Zero, changeSummaryReportParameters, _cancellationToken);

					tasksByOrganization.Add(taskWrapper, new KeyValuePair<string, ChangeSummaryReportParameters>(instanceConfig.TenantName, changeSummaryReportParameters));
				}
			}

			// Blocks until every collection task ends. The cancellation check after it stops a
			// cancelled run before any email goes out.
			WaitTasks(tasksByOrganization.Keys);
			_cancellationToken.ThrowIfCancellationRequested();
			return SendReportEmails(tasksByOrganization.Values, reportConfiguration.EmailReportType, recipientEmails, isLocal, emailFolder);
		}
		finally
		{
			hostList.ForEach(p => p.Unlock());
			tasksByOrganization.ForEach(p => p.Key.Release());
		}
	}

	/// <summary>
	/// Same host locking and task scheduling as OnProcessSpo, with no recipient or license check.
	/// Afterwards it builds the per-tenant report items and disposes them at once.
	/// </summary>
	private HostLogLevelResult OnProcessTeams()
	{
		SystemInfoLogger.LogCommonInfo(ProductInfo.Get());

		RepositoryConfiguration repositoryConfiguration = CommonConfigurationHelper.GetRepositoryConfiguration(_dataPathResolver);
		_cancellationToken.ThrowIfCancellationRequested();

		_ = IsNodeMachine();
		var hostList = new List<IInstanceHost>();
		var tasksByOrganization = new Dictionary<ReferenceCountWrapper<Task>, KeyValuePair<string, ChangeSummaryReportParameters>>();

		try
		{
			foreach (KeyValuePair<HostItemKey, IInstanceHost> item in _monitoringHosts)
			{
				InstanceConfiguration instanceConfig = _monitoringHostsManager.TryGetItemByKey(item.Key);

				if (instanceConfig != null)
				{
					item.Value.Lock();
					hostList.Add(item.Value);

					ChangeSummaryReportParameters changeSummaryReportParameters = CreateReportParameters(repositoryConfiguration.Path, instanceConfig, _timeStamp, GetItemName(item.Key));
					var taskWrapper = item.Value.GetTaskManager().ScheduleDefaultDataCollectionTask(TimeSpan.Zero, changeSummaryReportParameters, _cancellationToken);

					tasksByOrganization.Add(taskWrapper, new KeyValuePair<string, ChangeSummaryReportParameters>(instanceConfig.TenantName, changeSummaryReportParameters));
				}
			}

			WaitTasks(tasksByOrganization.Keys);
			_cancellationToken.ThrowIfCancellationRequested();

			// A failure while building the report items is logged at info level and swallowed, so
			// this path still returns a result constructed with false.
			try
			{
				Log.Info(ResourceStringDecoder.GetString(2078700404));
				Utils.Dispose(UpdateReportLogLevels(tasksByOrganization.Values), false);
			}
			catch (Exception ex)
			{
				Log.Info(string.Format(ResourceStringDecoder.GetString(2078700379), ex));
			}

			return new HostLogLevelResult(false);
		}
		finally
		{
			hostList.ForEach(p => p.Unlock());
			tasksByOrganization.ForEach(p => p.Key.Release());
		}
	}

	private ReportConfiguration GetReportConfiguration()
	{
		ReportConfiguration reportConfiguration = Ellavan.Spa.Common.Core.Configurations.HostConfigurationHelper.GetReportConfiguration(_managedObjectNode);

		return reportConfiguration;
	}

	private bool IsNodeMachine()
	{
		// The collector node wrapper is disposed when the block ends. The returned flag comes from
		// ConfigurationHelper.CollectWorkstation.
		using (var monitoringNode = new CollectorNode2(_managedObjectNode.GetSpaOnlineCollectorNode(true), true))
		{
			bool isLocal = ConfigurationHelper.CollectWorkstation(monitoringNode, true, false);

			return isLocal;
		}
	}

	/// <summary>
	/// Each instance gets its own folder under the data path. Every host shares the run's
	/// timestamp, so report folders made in the same run carry the same time.
	/// </summary>
	private static ChangeSummaryReportParameters CreateReportParameters(string dataPath, InstanceConfiguration instanceConfig, DateTime commonTimeStamp, string shortName)
	{
		string managedObjectDataPath = CommonConfigurationHelper.GetManagedObjectDataPath(dataPath, ((HostItemConfiguration<HostItemKey>)instanceConfig).FolderName, ProductInfo.Get().SubProductName);
		string tempPath = CommonConfigurationHelper.GetTempDataFolder(managedObjectDataPath);

		ReportDataManager reportDataManager = new ReportDataManager(tempPath);
		var reportFolderData = reportDataManager.CreateReport(commonTimeStamp);
		string reportFolder = reportFolderData.GetFolder();

		// The health data file name is taken from the new report folder, and the parameters carry
		// the instance key for later grouping.
		return new ChangeSummaryReportParameters(((HostItemConfiguration<HostItemKey>)instanceConfig).Key, tempPath, HealthDataProviderFactory.GetDefaultFileName(reportFolder), commonTimeStamp);
	}

	/// <summary>
	/// The container name is formatted with the invariant culture from the managed object name,
	/// which keeps the folder name the same across locales.
	/// </summary>
	private string GetEmailFolder(string dataPath)
	{
		string containerName = string.Format(CultureInfo.InvariantCulture, ResourceStringDecoder.GetString(2078700203), _managedObject.Name);
		string managedObjectDataPath = CommonConfigurationHelper.GetManagedObjectDataPath(dataPath, containerName, ProductInfo.Get().SubProductName);
		string tempPath = CommonConfigurationHelper.GetTempDataFolder(managedObjectDataPath);

		return CommonConfigurationHelper.GetEmailDataFolder(tempPath);
	}

	/// <summary>
	/// Copies the wrappers into a single-threaded collection for TaskUtils.WaitAllTasks. A timeout
	/// of -1 ms is the infinite TimeSpan, so only cancellation or task completion ends the wait.
	/// The collection is cleared in finally even if the wait throws.
	/// </summary>
	private void WaitTasks(ICollection<ReferenceCountWrapper<Task>> tasks)
	{
		ReferenceCountWrapperCollection<Task> waitCollection = new ReferenceCountWrapperCollection<Task>(new SingleThreadedModel());
		try
		{
			tasks.ForEach(waitCollection.Add);
			TaskUtils.WaitAllTasks(waitCollection, TimeSpan.FromMilliseconds(-1), _cancellationToken, Log);
		}
		finally
		{
			waitCollection.Clear();
		}
	}

	/// <summary>
	/// The result stays null if OnSendReportEmails throws. Errors passed to the callback are logged
	/// with context, and in that case a result constructed with false is returned.
	/// OperationCanceledException is handed to the helper as a separate type argument.
	/// </summary>
	private HostLogLevelResult SendReportEmails(IEnumerable<KeyValuePair<string, ChangeSummaryReportParameters>> tasksByOrganization, EmailReportType emailReportType, HashSet<string> recipientEmails, bool isLocal, string emailFolder)
	{
		HostLogLevelResult result = default;

		ActionHelper.ExecuteNoThrowAction(() =>
		{
			result = OnSendReportEmails(tasksByOrganization, emailReportType, recipientEmails, isLocal, emailFolder);
		}, e =>
		{
			OnUnexpectedException(e, ResourceStringDecoder.GetString(2078700543));
		}, typeof(OperationCanceledException));

		return result ?? new HostLogLevelResult(false);
	}

	/// <summary>
	/// Returns true only when the license is neither expired nor unavailable. Otherwise it tries to
	/// send the expired-license email, logs any failure through the callback, and returns false.
	/// </summary>
	private bool IsConditionalToGetAndSendReport(HashSet<string> recipientEmails, string emailFolder)
	{
		if (!IsConditionalToSendExpiredLicenseEmail())
		{
			ActionHelper.ExecuteNoThrowAction(() => SendExpiredLicenseEmail(recipientEmails, emailFolder), e => OnUnexpectedException(e, ResourceStringDecoder.GetString(2078700483)), new Type[0]);
			return false;
		}

		return true;
	}

	/// <summary>
	/// The handler is attached only for this send and detached in finally, so the helper holds no
	/// reference to it afterwards.
	/// </summary>
	private void SendExpiredLicenseEmail(HashSet<string> recipientEmails, string emailFolder)
	{
		Log.Info(ResourceStringDecoder.GetString(2078700183));

		EmailReportHelper emailReportSender = GetEmailReportHelper(recipientEmails, emailFolder);
		SendEmailHandler emailReportEmailHandler = new SendEmailHandler(_logEventFactory, _healthDataProvider);

		try
		{
			emailReportSender.EmailSended += emailReportEmailHandler.OnEmailSended;
			emailReportSender.SendExpiredLicenseReport();
			Log.Info(ResourceStringDecoder.GetString(2078700262));
		}
		finally
		{
			emailReportSender.EmailSended -= emailReportEmailHandler.OnEmailSended;
		}
	}

	private EmailReportHelper GetEmailReportHelper(HashSet<string> recipientEmails, string emailFolder)
	{
		string serverName = NetworkHelper.GetCurrentComputerName();

		// The helper is built fresh for each send with the current machine name, the managed
		// object name and the license manager.
		return new EmailReportHelper(recipientEmails, _managedObject.Name, serverName, emailFolder, _licenseManager, ProductInfo.Get(), ResourceStringDecoder.GetString(2078700082), _cancellationToken);
	}

	/// <summary>
	/// Marks every log level as reported and merges the global, container and per-host levels. It
	/// then sends the report and returns those levels. If sending fails, the levels are marked not
	/// reported again before the exception is rethrown.
	/// </summary>
	private HostLogLevelResult SendReport(ICollection<TenantReportItem> items, bool isLocal, HashSet<string> recipientEmails, EmailReportType emailReportType, string emailFolder)
	{
		Log.Info(ResourceStringDecoder.GetString(2078700045));

		EmailReportHelper emailReportSender = GetEmailReportHelper(recipientEmails, emailFolder);
		SendEmailHandler emailReportEmailHandler = new SendEmailHandler(_logEventFactory, _healthDataProvider);

		HashSet<LogEventLevel> possibleLevels = new HashSet<LogEventLevel>(AllPossibleLogLevels);
		// commonLevels joins the levels returned by SetReportedLogLevels with the common and
		// container statuses from the status provider.
		HashSet<LogEventLevel> commonLevels = _healthDataProvider.SetReportedLogLevels(possibleLevels)
			.Union(_statusProvider.GetCommonStatus())
			.Union(_statusProvider.GetContainerStatus(_managedObject.Name))
			.ToHashSet();

		// ToDictionary throws if two items share a host key. The catch block below depends on this
		// map to restore each host's levels.
		Dictionary<HostItemKey, HashSet<LogEventLevel>> levelsByHost = items.ToDictionary(entry => entry.GetHostKey(), entry => entry.GetHealthProvider().SetReportedLogLevels(possibleLevels));
		// For each existing health provider, only levels with a nonzero event count are kept. For
		// example, a summary of {Warning: 3, Error: 0} yields only Warning.
		Dictionary<HostItemKey, IEnumerable<LogEventLevel>> providerLevels = _healthDataProviderFactory.GetExisting().ToDictionary(pair => pair.Key, pair => pair.Value.GetLogEventsSummary().Where(summary => summary.Value != 0u).Select(summary => summary.Key));
		Dictionary<HostItemKey, LogEventLevel> itemLevelMap = _statusProvider.GetItemsLevelMap(_managedObject.Name);

		// Every host key found in any of the three sources gets one merged set. Missing keys fall
		// back to an empty set, an empty sequence, or default(LogEventLevel).
		Dictionary<HostItemKey, HashSet<LogEventLevel>> hostLevels = levelsByHost.Keys.Union(providerLevels.Keys).Union(itemLevelMap.Keys).ToDictionary(
			key => key,
			key => levelsByHost.TryGetValue(key, new HashSet<LogEventLevel>())
				.Union(providerLevels.TryGetValue(key, Enumerable.Empty<LogEventLevel>()))
				.Union(itemLevelMap.TryGetValue(key, default(LogEventLevel)))
				.ToHashSet());

		LogEventLevel mailStatus = _statusProvider.GetContainerMailStatus(_managedObject.Name);
		// The levels sent with the email are the union of all host levels, the common levels and
		// the container mail status.
		HashSet<LogEventLevel> reportedLevels = hostLevels.SelectMany(pair => pair.Value)
			.Union(commonLevels)
			.Union(mailStatus)
			.ToHashSet();

		try
		{
			emailReportSender.EmailSended += emailReportEmailHandler.OnEmailSended;

			// The audit nodes are produced lazily through the adapter, so CreateAuditRecords runs
			// only when the sender asks for the records.
			var changeNodesPolicy = new CreationPolicyAdapter<IEnumerable<IACNode>>(() => CreateAuditRecords(items));
			emailReportSender.SendReport(changeNodesPolicy, isLocal, emailReportType, reportedLevels);
			Log.Info(ResourceStringDecoder.GetString(2078700145));

			// Only the mail status read before sending is cleared, and only after the send
			// succeeded.
			_statusProvider.ClearContainerMailStatus(_managedObject.Name, mailStatus);
			return CreateResult(commonLevels, hostLevels);
		}
		catch
		{
			// Sets the common levels and each item's own levels back to not reported, so a later
			// run can report them again.
			_healthDataProvider.SetNotReportedLogLevels(commonLevels);
			foreach (TenantReportItem item in items)
			{
				item.GetHealthProvider().SetNotReportedLogLevels(levelsByHost[item.GetHostKey()]);
			}

			throw;
		}
		finally
		{
			emailReportSender.EmailSended -= emailReportEmailHandler.OnEmailSended;
		}
	}

	/// <summary>
	/// Builds the same kind of result as SendReport without sending mail. It reads the not-reported
	/// levels instead of setting them, and takes the per-host levels from each task manager's
	/// current status.
	/// </summary>
	private HostLogLevelResult OnCollectReportLevels()
	{
		HashSet<LogEventLevel> commonLevels = _healthDataProvider.GetNotReportedLogLevels()
			.Union(_statusProvider.GetCommonStatus())
			.Union(_statusProvider.GetContainerStatus(_managedObject.Name))
			.ToHashSet();

		Dictionary<HostItemKey, IEnumerable<LogEventLevel>> providerLevels = _healthDataProviderFactory.GetExisting().ToDictionary(pair => pair.Key, pair => pair.Value.GetLogEventsSummary().Where(summary => summary.Value != 0u).Select(summary => summary.Key));
		Dictionary<HostItemKey, HashSet<LogEventLevel>> reportedLevelsByHost = GetCurrentHostStatuses();
		Dictionary<HostItemKey, LogEventLevel> mailStatusByHost = _statusProvider.GetItemsLevelMap(_managedObject.Name);

		// The merge matches SendReport: the key union comes from the three maps, and absent keys
		// use the same fallbacks.
		Dictionary<HostItemKey, HashSet<LogEventLevel>> hostLevels = providerLevels.Keys.Union(reportedLevelsByHost.Keys).Union(mailStatusByHost.Keys).ToDictionary(
			key => key,
			key => providerLevels.TryGetValue(key, Enumerable.Empty<LogEventLevel>())
				.Union(reportedLevelsByHost.TryGetValue(key, new HashSet<LogEventLevel>()))
				.Union(mailStatusByHost.TryGetValue(key, default(LogEventLevel)))
				.ToHashSet());

		HostLogLevelResult result = new HostLogLevelResult(false);
		SetExtensions.AddRange(result.ReportedLogLevels, commonLevels);
		EnumerableExtensions.AddRange(result.GetHostLogLevels(), hostLevels);
		return result;
	}

	/// <summary>
	/// Locks every monitored host, configured or not, just long enough to read its task manager's
	/// status. All locked hosts are unlocked in finally.
	/// </summary>
	private Dictionary<HostItemKey, HashSet<LogEventLevel>> GetCurrentHostStatuses()
	{
		var statuses = new Dictionary<HostItemKey, HashSet<LogEventLevel>>();
		var hostList = new List<IInstanceHost>();

		try
		{
			foreach (KeyValuePair<HostItemKey, IInstanceHost> item in _monitoringHosts)
			{
				item.Value.Lock();
				hostList.Add(item.Value);
				statuses.Add(item.Key, item.Value.GetTaskManager().GetCurrentStatus());
			}
		}
		finally
		{
			hostList.ForEach(p => p.Unlock());
		}

		return statuses;
	}

	private static HostLogLevelResult CreateResult(HashSet<LogEventLevel> reportedLevels, IDictionary<HostItemKey, HashSet<LogEventLevel>> hostLevels)
	{
		HostLogLevelResult result = new HostLogLevelResult(false);
		SetExtensions.AddRange(result.ReportedLogLevels, reportedLevels);
		EnumerableExtensions.AddRange(result.GetHostLogLevels(), hostLevels);
		return result;
	}

	/// <summary>
	/// An iterator: each tenant's report is turned into change items one at a time. Cancellation is
	/// checked before each yield, so a long enumeration stops between items.
	/// </summary>
	private IEnumerable<IACNode> CreateAuditRecords(IEnumerable<TenantReportItem> recoveredData)
	{
		foreach (var wrappers in recoveredData)
		{
			IReportDataItem<string, AuditRecord, long> report = wrappers.GetReportResource().Get();

			var changeItems = new EmailChangeItemsFactory<string, long>(GetAuditedSystemId(), _managedObject, wrappers.GetTenantName(), wrappers.GetHostKey().ItemValue, report, _healthDataProvider, _logEventFactory, _userAgentProcessor).Create();
			foreach (var changeItem in changeItems)
			{
				_cancellationToken.ThrowIfCancellationRequested();
				yield return changeItem;
			}
		}
	}

	private static Guid GetAuditedSystemId()
	{
		// The Guid constructor parses the node's Name, so a Name that is not in a Guid format
		// throws a FormatException here.
		return new Guid(AuditedSystems.SpaOnlineCollectorNode.Name);
	}

	private bool IsConditionalToSendExpiredLicenseEmail()
	{
		return !_licenseManager.GetLicense().IsExpired
			   && !_licenseManager.GetLicense().IsUnavailable;
	}

	/// <summary>
	/// Builds one TenantReportItem per tenant. Each item gets the detached per-tenant health
	/// provider and owns it. If any step throws, the items built so far are disposed before the
	/// exception is rethrown.
	/// </summary>
	private ICollection<TenantReportItem> UpdateReportLogLevels(IEnumerable<KeyValuePair<string, ChangeSummaryReportParameters>> tasksByOrganization)
	{
		List<TenantReportItem> reportLogLevels = new List<TenantReportItem>();
		try
		{
			foreach (KeyValuePair<string, ChangeSummaryReportParameters> item in tasksByOrganization)
			{
				using (var healthDataProvider = WrappersHelper.CreateResourceWrapper(HealthDataProviderFactory.GetDefault(HealthDataProviderFactory.GetDefaultStorageAccessor(item.Value.HealthDataPath), new SingleThreadedModel(), new NullDataSetWriter<LogEventInfo>())))
				{
					// The report is built from the task parameters, and the final true is passed
					// through to EmailReportDataBuilder.
					var report = EmailReportDataBuilder.GetReport(item.Value, _healthDataProvider, _logEventFactory, true);

					var record = new TenantReportItem(item.Value.Key, item.Key, healthDataProvider.Detach(), report);

					reportLogLevels.Add(record);
				}
			}

			return reportLogLevels;
		}
		catch
		{
			Utils.Dispose(reportLogLevels, false);
			throw;
		}
	}

	/// <summary>
	/// Prefers the configured display name and falls back to the key's item value when there is no
	/// configuration or no display name.
	/// </summary>
	private string GetItemName(HostItemKey key)
	{
		InstanceConfiguration configItem = _monitoringHostsManager.TryGetItemByKey(key);
		return configItem?.DisplayName ?? key.ItemValue;
	}

	/// <summary>
	/// Logs the exception with its context string and also writes a send-email error event, built
	/// from the exception message, to the health data.
	/// </summary>
	private void OnUnexpectedException(Exception e, string context)
	{
		ExceptionHelper.LogException(Log, e, context);
		LogUtils.LogEvent(_healthDataProvider, _logEventFactory.GetSendEmailUnexpectedError(e.Message));
	}

	/// <summary>
	/// Holds one tenant's host key, tenant name, health provider and report. Disposing the item
	/// disposes both the provider and the report.
	/// </summary>
	private sealed class TenantReportItem : IDisposable
	{
		private readonly HostItemKey _contextId;
		private readonly string _organizationName;
		private readonly IHealthDataProvider _healthDataProvider;
		private readonly CustomResourceWrapper<IReportDataItem<string, AuditRecord, long>> _report;

		public TenantReportItem(HostItemKey contextId, string organizationName, IHealthDataProvider healthDataProvider, CustomResourceWrapper<IReportDataItem<string, AuditRecord, long>> report)
		{
			_contextId = contextId;
			_organizationName = organizationName;
			_healthDataProvider = healthDataProvider;
			_report = report;
		}

		public HostItemKey GetHostKey()
		{
			return _contextId;
		}

		public string GetTenantName()
		{
			return _organizationName;
		}

		public IHealthDataProvider GetHealthProvider()
		{
			return _healthDataProvider;
		}

		public CustomResourceWrapper<IReportDataItem<string, AuditRecord, long>> GetReportResource()
		{
			return _report;
		}

		public void Dispose()
		{
			GetHealthProvider().Dispose();
			GetReportResource().Dispose();
		}
	}
}

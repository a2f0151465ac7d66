/*
 * Builds one collect-engine task per Windows event log that the audit configuration needs, then
 * runs the tasks through RunEcAndProcessResult. GenerateTaskConfigList reads the audit flags and
 * the OS version. It builds filters from resource strings, joining fragments for the Security and
 * System logs. Each task gets the stored last record number and time for its log, found by a
 * case-insensitive name match, plus the save path and a preferred API value. Tasks for channel
 * logs are added only when IsLogExist reports the log on the target. EventCollect runs all tasks
 * in one session by default. When concurrency is enabled it gives each task its own STA background
 * thread and session, merges the results under a lock and joins every thread before returning.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.Threading;
using System.Runtime.InteropServices;

using CollectEngineLib;

using SCMLib.ServerSessions.Listeners;
using SCMLib.DataCollectors.EventLog;
using SCMLib.ServerSessions;
using SCMLib.AuditConfigurator;
using SCMLib.TaskInfo.Version3;

using EventCollectorLib;

namespace SCMLib.DataCollectors.EventLog
{
	internal class EcRunnerForWindows : EcRunner
	{
		/// <summary>
		/// Channel names used directly as task log names and as keys when looking up stored
		/// positions.
		/// </summary>
		internal const string MsWinTaskSchedulerOperational = "Microsoft-Windows-TaskScheduler/Operational";
		internal const string MsWinDnsServerAudit = "Microsoft-Windows-DNSServer/Audit";
		internal const string MsWinDhcpOperational = "Microsoft-Windows-Dhcp-Server/Operational";
		/// <summary>
		/// Only passed on to IsLogExist when checking whether a channel log exists.
		/// </summary>
		private readonly bool collectSystemEvents;
		private Configuration config;
		private bool enableConcurrency;
		private bool remoteCollection;

		public EcRunnerForWindows(string serverName, string productName, Configuration config, bool remoteCollection, bool enableConcurrency, bool collectSystemEvents) : base(serverName, productName)
		{
			this.config = config;
			this.remoteCollection = remoteCollection;
			this.enableConcurrency = enableConcurrency;
			this.collectSystemEvents = collectSystemEvents;
		}
		
		public override ICollection<EventLogFile> EventCollect(ICollection<LastEventInfo> lastEvents, string savePath, IErrorListener errors)
		{
			IDictionary<ITaskConfig, string> taskConfigList = GenerateTaskConfigList(lastEvents, savePath);
			// Default path: every task runs in a single engine session.
			if (!enableConcurrency)
				return RunEcAndProcessResult(taskConfigList.Keys, errors);

			// non-default concurrent collecting
			List<EventLogFile> logFiles = new List<EventLogFile>();
			List<Thread> collectThreads = new List<Thread>();
			// The dictionary value, the log name, is used only to label errors raised on that
			// log's thread.
			foreach (KeyValuePair<ITaskConfig, string> taskConfigAndLogName in taskConfigList)
			{
				// Each thread runs a one-task session and catches its own exceptions, so one
				// failed log is reported with its name and does not stop the others.
				Thread collectThread = new Thread(new ThreadStart(delegate
					{
						try
						{
							ICollection<EventLogFile> result = RunEcAndProcessResult(new ITaskConfig[] { taskConfigAndLogName.Key }, errors);
							// List<T> is not synchronized, so results from the threads are added
							// under a lock on the list.
							lock (logFiles)
								logFiles.AddRange(result);
						}
						catch (Exception se)
						{
							Tracer.TraceFormatInfo(Properties.Resources.EventlogCollectionError, taskConfigAndLogName.Value, se);
							errors.Add(new Error(SeverityLevel.Error, serverName, Funcs.Formatter(Properties.Resources.EventlogCollectionError, taskConfigAndLogName.Value, se.Message)));
						}
					}));
				// The apartment state must be set before Start; setting it on a started thread
				// throws.
				collectThread.SetApartmentState(ApartmentState.STA);
				collectThread.IsBackground = true;
				collectThreads.Add(collectThread);
				collectThread.Start();
			}

			// Every thread is joined before returning, so logFiles holds every thread's results.
			foreach (Thread thread in collectThreads)
				thread.Join();
			
			return logFiles;
		}

		/// <summary>
		/// Returns the first entry whose log name matches case-insensitively, so "security" matches
		/// "Security"; with no match, it returns initial info for that log and server.
		/// </summary>
		internal static LastEventInfo GetLastEvent(ICollection<LastEventInfo> lastEvents, string server, string logName)
		{
			LastEventInfo tempLastEventInfo;
			LastEventInfo lastEventInfo = LastEventInfo.GetInitialEventInfo(logName, server);
			lastEventInfo.LogName = logName;

			foreach (LastEventInfo item in lastEvents)
			{
				tempLastEventInfo = item;
				if (!string.Equals(tempLastEventInfo.LogName, logName, StringComparison.OrdinalIgnoreCase))
					continue;

				lastEventInfo = tempLastEventInfo;
				break;
			}
			return lastEventInfo;
		}

		protected virtual IDictionary<ITaskConfig, string> GenerateTaskConfigList(ICollection<LastEventInfo> lastEvents, string savePath)
		{
			Dictionary<ITaskConfig, string> result = new Dictionary<ITaskConfig, string>();
			// These flags decide both which filter fragments are added and which logs get a task.
			bool audit_Security			= config.Audit[ReportFlags.LUG] ;
			bool audit_Task				= config.Audit[ReportFlags.ScheduledTasks];
			bool audit_Dns				= CTaskInfo.IsDNSNeed(config);
			bool audit_DhcpConf = config.Audit[ReportFlags.DHCPConfiguration];
			bool audit_DhcpOper			= config.Audit[ReportFlags.Services];
			bool audit_System			= config.Audit[ReportFlags.General];
			bool audit_Application		= config.Audit[ReportFlags.Software];
			bool audit_Registry			= CTaskInfo.IsRegistryNeed(config);
			bool audit_AuditPolicies    = config.Audit[ReportFlags.AuditPolicies];
			bool collectEvtFromRemote = remoteCollection;
			// When remoteCollection is true the OS version is queried with a null server name;
			// otherwise serverName is used.
			Version osVersion = Funcs.GetOsVersion(collectEvtFromRemote ? null : serverName);
			// File share auditing needs a version strictly above 6.0: version 6.1 qualifies and
			// 6.0 does not.
			bool audit_FileShare = config.Audit[ReportFlags.FileShares] ? (osVersion > new Version("6.0")) : false;

			StringBuilder sb = new StringBuilder();

			// Security filter fragments are appended one line per enabled flag; the General flag
			// also adds the Security log-clear fragment.
			if (audit_Registry)
			{
				//Log = Security
				sb.AppendLine(Properties.TechnicalResources.STR_XML_FILTER_OBJECT_ACCESS);
			}
			if (audit_Security)
			{
				//Log = Security
				sb.AppendLine(Properties.TechnicalResources.STR_XML_FILTER_LOCALUSERSANDGROUPS);
				sb.AppendLine(Properties.TechnicalResources.STR_XML_FILTER_CHANGEPASS);
			}
			if (audit_Task)
			{
				//Log = Security
				sb.AppendLine(Properties.TechnicalResources.STR_XML_FILTER_SCHEDULED_TASKS);
			}
			if (audit_System)
			{
				//Log = Security
				sb.AppendLine(Properties.TechnicalResources.STR_XML_FILTER_SECUR_EVENT_LOG_CLEAR);
			}
			if (audit_AuditPolicies)
			{
				//Log = Security
				sb.AppendLine(Properties.TechnicalResources.STR_XML_FILTER_AUDIT_POLICY_CHANGE);
			}
			if (audit_FileShare)
			{
				// Log = Security
				sb.AppendLine(Properties.TechnicalResources.STR_XML_FILTER_FILE_SHARE);
			}

			// Each filter wraps its fragments in the STR_XML_FILTER_INCLUDING format; with no
			// flags set, the Security filter wraps an empty string.
			string xmlFilterSecurity = string.Format(Properties.TechnicalResources.STR_XML_FILTER_INCLUDING, sb.ToString());
			string xmlFilterApplication = string.Format(Properties.TechnicalResources.STR_XML_FILTER_INCLUDING, Properties.TechnicalResources.STR_XML_FILTER_APPLICATION);
			// Clears the builder so it can be reused for the System log fragments.
			sb.Length = 0;

			if (audit_DhcpOper)
				sb.AppendLine(Properties.TechnicalResources.STR_XML_FILTER_SERVICECM);
			if (audit_System)
			{
				//Log = System
				sb.AppendLine(Properties.TechnicalResources.STR_XML_FILTER_COMPSTATE);
				sb.AppendLine(Properties.TechnicalResources.STR_XML_FILTER_EVENT_LOG_CLEAR);
				sb.AppendLine(Properties.TechnicalResources.STR_XML_FILTER_TIME_CHANGE);
				sb.AppendLine(Properties.TechnicalResources.STR_XML_FILTER_SHUTDOWN);
			}
			string xmlFilterSystem = string.Format(Properties.TechnicalResources.STR_XML_FILTER_INCLUDING, sb.ToString());
			string xmlFilterSystemSchedTask = string.Format(Properties.TechnicalResources.STR_XML_FILTER_INCLUDING, Properties.TechnicalResources.STR_XML_FILTER_SCH_TASKS_2008);
			string xmlFilterDnsAudit    = string.Format(Properties.TechnicalResources.STR_XML_FILTER_INCLUDING, Properties.TechnicalResources.STR_XML_FILTER_DNS);
			string xmlFilterDhcpOper = string.Format(Properties.TechnicalResources.STR_XML_FILTER_INCLUDING, Properties.TechnicalResources.STR_XML_FILTER_DHCP);
			string xmlFilterDhcpApiDeleteFailed = string.Format(Properties.TechnicalResources.STR_XML_FILTER_INCLUDING, Properties.TechnicalResources.STR_XML_FILTER_DHCP_INSTANCE);

			// A Security task is added if any flag contributed a Security fragment.
			if (audit_Security || audit_AuditPolicies || audit_System || audit_Task || audit_Registry || audit_FileShare)
			{
				string logName = "Security";
				ITaskConfig taskConfig = CreateTaskConfig(xmlFilterSecurity, logName);

				LastEventInfo lastEventInfo = GetLastEvent(lastEvents, logName);
				// The stored record number is cast to uint for the engine.
				taskConfig.SetLastPosition((uint)lastEventInfo.LastRN, lastEventInfo.LastTW);
				taskConfig.SetSavePath(savePath);
				taskConfig.PreferredAPI = 2;

				
				// Each config object is its own key, so adding different tasks never collides.
				result.Add(taskConfig, logName);
			}

			if (audit_Application)
			{
				string logName = "Application";
				ITaskConfig taskConfig	 = CreateTaskConfig(xmlFilterApplication, logName);

				LastEventInfo lastEventInfo = GetLastEvent(lastEvents, logName);
				taskConfig.SetLastPosition ((uint)lastEventInfo.LastRN, lastEventInfo.LastTW);
				taskConfig.SetSavePath(savePath);
				taskConfig.PreferredAPI = 2;
				
				result.Add(taskConfig, logName);
			}

			// A System task is added when either the General or the Services flag is set.
			if (audit_System || audit_DhcpOper)
			{
				string logName = "System";
				ITaskConfig taskConfig	 = CreateTaskConfig(xmlFilterSystem, logName);
				LastEventInfo lastEventInfo = GetLastEvent(lastEvents, logName);
				taskConfig.SetLastPosition ((uint)lastEventInfo.LastRN, lastEventInfo.LastTW);
				taskConfig.SetSavePath(savePath);
				taskConfig.PreferredAPI = 2;
				result.Add(taskConfig, logName);
			}
			
			// Unlike file shares, the Task Scheduler channel only needs version 6.0 or later.
			if (audit_Task && osVersion >= new Version("6.0"))
			{
				string logName = MsWinTaskSchedulerOperational;
				ITaskConfig taskConfig = CreateTaskConfig(xmlFilterSystemSchedTask, logName);
				LastEventInfo lastEventInfo = GetLastEvent(lastEvents, logName);
				taskConfig.SetLastPosition((uint)lastEventInfo.LastRN, lastEventInfo.LastTW);
				taskConfig.SetSavePath(savePath);
				// Use API v2
				taskConfig.PreferredAPI = 3;
				result.Add(taskConfig, logName);
			}
			
			if (audit_Dns)
			{
				string logName = MsWinDnsServerAudit;
				// The log must exist on the target, or on the local machine when collecting
				// remotely, before its task is added; otherwise this log is skipped silently.
				if (EventLogSettingsConfigurator.IsLogExist(collectEvtFromRemote ? null : serverName, logName, AuditConfigurator.LogType.Etw, Funcs.GetPlatformInfo(serverName, collectEvtFromRemote), collectSystemEvents))
				{
					ITaskConfig taskConfig = CreateTaskConfig(xmlFilterDnsAudit, logName);
					LastEventInfo lastEventInfo = GetLastEvent(lastEvents, logName);
					taskConfig.SetLastPosition((uint)lastEventInfo.LastRN, lastEventInfo.LastTW);
					taskConfig.SetSavePath(savePath);
					// Use API v2
					taskConfig.PreferredAPI = 3;
					result.Add(taskConfig, logName);
				}
			}

			if (audit_DhcpConf)
			{
				string logName = MsWinDhcpOperational;
				if (EventLogSettingsConfigurator.IsLogExist(collectEvtFromRemote ? null : serverName, logName, AuditConfigurator.LogType.Etw, Funcs.GetPlatformInfo(serverName, collectEvtFromRemote), collectSystemEvents))
				{
					ITaskConfig taskConfig = CreateTaskConfig(xmlFilterDhcpOper, logName);
					LastEventInfo lastEventInfo = GetLastEvent(lastEvents, logName);
					taskConfig.SetLastPosition((uint)lastEventInfo.LastRN, lastEventInfo.LastTW);
					taskConfig.SetSavePath(savePath);
					// Use API v2
					taskConfig.PreferredAPI = 3;
					result.Add(taskConfig, logName);
				}
			}

			// The DHCPv6 channel is also collected for the DNS configuration flag, using the DHCP
			// instance filter.
			if (audit_DhcpConf || config.Audit[ReportFlags.DNSConfiguration])
			{
				string logName = "DHCPv6-Logging/Operational";
				if (EventLogSettingsConfigurator.IsLogExist(collectEvtFromRemote ? null : serverName, logName, AuditConfigurator.LogType.Etw, Funcs.GetPlatformInfo(serverName, collectEvtFromRemote), collectSystemEvents))
				{
					ITaskConfig taskConfig = CreateTaskConfig(xmlFilterDhcpApiDeleteFailed, logName);
					LastEventInfo lastEventInfo = GetLastEvent(lastEvents, logName);
					taskConfig.SetLastPosition((uint)lastEventInfo.LastRN, lastEventInfo.LastTW);
					taskConfig.SetSavePath(savePath);
					// Use API v2
					taskConfig.PreferredAPI = 3;
					result.Add(taskConfig, logName);
				}
			}

			return result;
		}

		/// <summary>
		/// The compact log name is the log name with spaces removed; for example, "Event Log" would
		/// become "EventLog".
		/// </summary>
		private static ITaskConfig CreateTaskConfig(string filter, string logName)
		{
			TaskConfig taskConfig = (TaskConfig)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid(guidStr_TaskConfig)));
			taskConfig.SetEventLog(logName);
			taskConfig.SetFilter(filter);
			taskConfig.UseCompactLogName(logName.Replace(" ", ""));
			return taskConfig;
		}

		/// <summary>
		/// Instance overload that supplies this runner's server name for the initial fallback
		/// entry.
		/// </summary>
		private  LastEventInfo GetLastEvent(ICollection<LastEventInfo> lastEvents, string logName)
		{
			return GetLastEvent(lastEvents, serverName, logName);
		}
	}
}

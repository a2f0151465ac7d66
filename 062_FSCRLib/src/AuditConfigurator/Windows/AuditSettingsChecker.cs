/*
 * Turns a report Configuration, meaning ReportOptions flags plus a workstation switch, into the
 * concrete audit policies and event log settings a Windows server needs. It then either checks a
 * server against them or hands them to AuditPolicyAutoConfigurator to apply. An OS major version
 * of 6 or higher selects subcategory policies read through the registry. Older versions use whole
 * legacy categories read through LSA. Findings come back as Error collections whose text embeds a
 * list of policy names built by GenerateProblemString.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Resources;
using FSCRLib.Agent.Operations;
using FSCRLib.ServerAnalysis;
using FSCRLib.ServerSessions;
using FSCRLib.Streams.Util;
using FSCRLib.TaskInfo;

#pragma warning disable

namespace FSCRLib.AuditConfigurator.Windows
{
	/// <summary>
	/// The two Configuration fields are held only for ConfigureAuditPoliciesAndLogs. The remaining
	/// members are static.
	/// </summary>
	internal class AuditSettingsChecker
	{
		private Configuration ResultConfiguration;

		private Configuration EmptyConfiguration;

		public AuditSettingsChecker(Configuration ResultConfiguration, Configuration EmptyConfiguration)
		{
			this.ResultConfiguration = ResultConfiguration;
			this.EmptyConfiguration = EmptyConfiguration;
		}

		/// <summary>
		/// User or Guest turns on Success, and Administrator or System adds Failure. For example,
		/// User plus System gives Success and Failure, while no matching flag gives NoAudit.
		/// </summary>
		private static LocalPolicyEditor.AuditEventOption WindowsConfigurationToAuditOption(ReportOptions flags)
		{
			LocalPolicyEditor.AuditEventOption auditEventOption = LocalPolicyEditor.AuditEventOption.NoAudit;
			if ((flags & (ReportOptions.User | ReportOptions.Guest)) > 0)
			{
				auditEventOption = LocalPolicyEditor.AuditEventOption.Success;
			}
			if ((flags & (ReportOptions.Administrator | ReportOptions.System)) > 0)
			{
				auditEventOption |= LocalPolicyEditor.AuditEventOption.Failure;
			}
			return auditEventOption;
		}

		/// <summary>
		/// Builds the required list on the target's own OS version, then compares it with the
		/// current policy. The Legacy version stays in effect for OS versions below 6, where only
		/// LSA is queried.
		/// </summary>
		internal static ICollection<Error> CheckAuditPolicies(string serverName, Configuration confComputer, bool localMode)
		{
			string text = serverName;
			if (localMode)
			{
				text = null;
			}
			ServerHelper.GetOs(text, out var major, out var minor);
			Version osVersion = new Version(major, minor);
			LocalPolicyEditor.AuditPolVersion auditPolVersion = LocalPolicyEditor.AuditPolVersion.Legacy;
			bool flag = osVersion.Major >= 6;
			if (flag)
			{
				auditPolVersion = LocalPolicyEditor.AuditPolicyList.GetAuditPolVersionByOsVersion(osVersion.Major, osVersion.Minor, text);
			}
			ConfigurationList confList = ConvertConfiguration(single: true, osVersion, confComputer, isDomainController: false);
			return CheckAuditPolicies(serverName, localMode, confList.AuditSettings, auditPolVersion, flag);
		}

		/// <summary>
		/// Collects only what is missing. If Success and Failure are required but only Success is
		/// set, a Failure-only entry is recorded. A category absent from the current policy is
		/// recorded with its full required state. A category whose current state covers the
		/// requirement adds nothing.
		/// </summary>
		internal static ICollection<Error> CheckAuditPolicies(string serverName, bool localMode, ICollection<AuditState> configuration, LocalPolicyEditor.AuditPolVersion auditPolVersion, bool useGranularPolicies)
		{
			string text = serverName;
			if (localMode)
			{
				text = null;
			}
			AuditCategoryMap auditCategoryMap = new AuditCategoryMap();
			// Keyed by Category through AuditStateComparer, so Contains and Get find the current
			// state for a required category whatever its State.
			HashSet20<AuditState> hashSet = new HashSet20<AuditState>(new AuditStateComparer());
			AuditCategoryMap auditCategoryMap2 = (useGranularPolicies ? AuditProspector.GetAuditPolicyViaRegistry(text, auditPolVersion) : AuditProspector.GetPolicyViaLsa(serverName));
			hashSet.Put(auditCategoryMap2.Map);
			foreach (AuditState item in configuration)
			{
				if (hashSet.Contains(item))
				{
					AuditState auditState = hashSet.Get(item);
					if ((auditState.State & item.State) != item.State)
					{
						AuditState item2 = new AuditState
						{
							Category = item.Category,
							State = item.State & ~auditState.State
						};
						auditCategoryMap.Map.Add(item2);
					}
				}
				else
				{
					auditCategoryMap.Map.Add(item);
				}
			}
			return GenerateWarningForMissingAuditPolicies(serverName, auditCategoryMap);
		}

		/// <summary>
		/// isDomainController is passed as the localMode argument, so on a DC the configurator
		/// works on the local machine rather than by server name.
		/// </summary>
		public ICollection<Error> ConfigureAuditPoliciesAndLogs(BaseNode node, NetworkCredential credential, bool isDomainController)
		{
			AuditSettingsTask auditSettingsTask = CreateConfigTaskForAgent(node, ResultConfiguration, EmptyConfiguration, isDomainController);
			if (auditSettingsTask.UseGranularPolicies)
			{
				return DoAutoConfiguration(node.ServerData.ServerName, auditSettingsTask.Conf, auditSettingsTask.ErrorOnConfig, auditSettingsTask.ApVersion, auditSettingsTask.DcMode, credential, isDomainController);
			}
			return DoAutoConfiguration(node.ServerData.ServerName, auditSettingsTask.Conf, auditSettingsTask.ErrorOnConfig, auditSettingsTask.DcMode, credential, isDomainController);
		}

		/// <summary>
		/// DcMode is true when the node's account domain SID equals its primary domain SID. When
		/// isDC is set, the OS version is read from the local machine. Both configurations are
		/// converted with single false, so log entries carry the non-zero size.
		/// </summary>
		internal static AuditSettingsTask CreateConfigTaskForAgent(BaseNode node, Configuration confResult, Configuration confEmpty, bool isDC)
		{
			string text = node.ServerData.ServerName;
			if (isDC)
			{
				text = null;
			}
			ServerHelper.GetOs(text, out var major, out var minor);
			Version osVersion = new Version(major, minor);
			bool flag = node.ServerData.AccountDomainSid == node.ServerData.PrimaryDomainSid;
			LocalPolicyEditor.AuditPolVersion auditPolVersionByOsVersion = LocalPolicyEditor.AuditPolicyList.GetAuditPolVersionByOsVersion(osVersion.Major, osVersion.Minor, text);
			ConfigurationList conf = ConvertConfiguration(single: false, osVersion, confResult, flag);
			ConfigurationList errorOnConfig = ConvertConfiguration(single: false, osVersion, confEmpty, flag);
			string serverName = node.ServerData.ServerName;
			AuditSettingsTask auditSettingsTask = new AuditSettingsTask();
			auditSettingsTask.Conf = conf;
			auditSettingsTask.ErrorOnConfig = errorOnConfig;
			auditSettingsTask.ServerName = serverName;
			auditSettingsTask.CheckOnly = false;
			auditSettingsTask.ApVersion = auditPolVersionByOsVersion;
			auditSettingsTask.DcMode = flag;
			auditSettingsTask.UseGranularPolicies = osVersion.Major >= 6;
			return auditSettingsTask;
		}

		/// <summary>
		/// Builds the audit list for the OS generation and chooses a fixed log size for it. The log
		/// entry is added only when some report flag is set. With single set, its size is 0, as the
		/// check-only paths use.
		/// </summary>
		private static ConfigurationList ConvertConfiguration(bool single, Version osVersion, Configuration config, bool isDomainController)
		{
			ConfigurationList configurationList = new ConfigurationList();
			AuditCategoryMap auditCategoryMap;
			ulong size;
			if (osVersion.Major >= 6)
			{
				auditCategoryMap = GenerateNewPolicyList(config.Flags, osVersion, config.AuditWorkstation);
				size = 4294901760uL;
			}
			else
			{
				LocalPolicyEditor.AuditEventOption globalFlag = WindowsConfigurationToAuditOption(config.Flags);
				auditCategoryMap = GenerateLegacyPolicyList(globalFlag, config.AuditWorkstation);
				size = 307167232uL;
			}
			ICollection<LogInfo> collection = new List<LogInfo>();
			if (config.Flags != 0)
			{
				List<string> list = new List<string> { "Microsoft-Windows-TerminalServices-LocalSessionManager/Operational" };
				foreach (string item in list)
				{
					LogInfo item2 = new LogInfo
					{
						LogName = item,
						LogType = LogType.Classic
					};
					if (single)
					{
						item2.Size = 0uL;
					}
					else
					{
						item2.Size = size;
					}
					collection.Add(item2);
				}
			}
			configurationList.AuditSettings = auditCategoryMap.Map;
			configurationList.LogSettings = new List<LogInfo>(collection);
			return configurationList;
		}

		private ICollection<Error> DoAutoConfiguration(string serverName, ConfigurationList confResult, ConfigurationList confEmpty, bool dcmode, NetworkCredential credential, bool localMode)
		{
			AuditPolicyAutoConfigurator auditPolicyAutoConfigurator = new AuditPolicyAutoConfigurator(serverName, confResult, confEmpty, credential, localMode);
			List<Error> list = new List<Error>();
			auditPolicyAutoConfigurator.DoAutoConfiguration(dcmode, list);
			return list;
		}

		private ICollection<Error> DoAutoConfiguration(string serverName, ConfigurationList confResult, ConfigurationList confEmpty, LocalPolicyEditor.AuditPolVersion auditPolVersion, bool dcmode, NetworkCredential credential, bool localMode)
		{
			AuditPolicyAutoConfigurator auditPolicyAutoConfigurator = new AuditPolicyAutoConfigurator(serverName, confResult, confEmpty, credential, localMode);
			List<Error> list = new List<Error>();
			auditPolicyAutoConfigurator.DoAutoConfiguration(dcmode, auditPolVersion, list);
			return list;
		}

		/// <summary>
		/// Checks only the event log settings. Size 0 is requested here, and any name collected by
		/// the reader becomes one Warning rather than an Error.
		/// </summary>
		public static ICollection<Error> CheckEventLogSettings(string serverName, bool localMode)
		{
			string text = serverName;
			if (localMode)
			{
				text = null;
			}
			ICollection<LogInfo> settings = new List<LogInfo>();
			List<string> list = new List<string> { "Microsoft-Windows-TerminalServices-LocalSessionManager/Operational" };
			foreach (string item in list)
			{
				LogInfo item2 = new LogInfo
				{
					LogName = item,
					LogType = LogType.Classic,
					Size = 0uL
				};
				settings.Add(item2);
			}
			List<string> list2 = new List<string>();
			List<Error> list3 = new List<Error>();
			EventLogSettingsConfigurator eventLogSettingsConfigurator = new EventLogSettingsConfigurator(text);
			eventLogSettingsConfigurator.CheckEventLogPolicy(settings, new LogSettingsReader(serverName, list2, list3));
			if (list2.Count > 0)
			{
				string txt = Funcs.CurrentCultureFormatter(Properties.Resources.WrongEventLogSettings, GenerateProblemStringDefault(list2));
				list3.Add(new Error(SeverityLevel.Warning, serverName, txt));
			}
			return list3;
		}

		/// <summary>
		/// Returns an empty list when nothing is missing. Otherwise it returns a single Error
		/// naming every missing policy.
		/// </summary>
		public static ICollection<Error> GenerateWarningForMissingAuditPolicies(string serverName, AuditCategoryMap mms)
		{
			List<Error> list = new List<Error>();
			List<string> list2 = new List<string>();
			foreach (AuditState m in mms.Map)
			{
				list2.Add(GeneratePolicyUiName(m));
			}
			if (list2.Count > 0)
			{
				string text = Funcs.Formatter(Properties.Resources.AuditWarning, GenerateProblemStringDefault(list2));
				list.Add(new Error(SeverityLevel.Error, serverName, text));
			}
			return list;
		}

		/// <summary>
		/// Whole categories are named from the legacy resources, indexed by the category's position
		/// in CategoryList cast to AuditEventType. Subcategories are rendered as "Category &gt;
		/// Subcategory (state)". In both forms the state text comes from the
		/// LocalizableAuditEventOption converter.
		/// </summary>
		public static string GeneratePolicyUiName(AuditState mms)
		{
			TypeConverter converter = TypeDescriptor.GetConverter(typeof(LocalizableAuditEventOption));
			if (LocalPolicyEditor.AuditPolicyList.IsCategory(mms.Category))
			{
				ResourceManager rm = Properties.PolicyResources.Legacy.ResourceManager;
				LocalPolicyEditor.AuditEventType auditEvenTypeOfResource = (LocalPolicyEditor.AuditEventType)LocalPolicyEditor.AuditPolicyList.CategoryList.IndexOf(mms.Category);
				return string.Format("{0} ({1})", rm.GetString(auditEvenTypeOfResource.ToString()), converter.ConvertToString(mms.State));
			}
			return $"{LocalPolicyEditor.AuditPolicyList.GetCategoryNameByCategory(LocalPolicyEditor.AuditPolicyList.GetCategoryBySubcategory(mms.Category))} > {LocalPolicyEditor.AuditPolicyList.GetSubcategoryNameBySubcategory(mms.Category)} ({converter.ConvertToString(mms.State)})";
		}

		/// <summary>
		/// For names A and B the result is NewLine, A, four spaces, NewLine, B, four spaces,
		/// NewLine. An empty list yields NewLine followed by four spaces and NewLine.
		/// </summary>
		public static string GenerateProblemStringDefault(IEnumerable<string> problemList)
		{
			return GenerateProblemString(problemList, Environment.NewLine, "    " + Environment.NewLine, "    " + Environment.NewLine);
		}

		/// <summary>
		/// afterEachElementPostfix only separates elements, so it does not follow the last one.
		/// beforeEachElementPrefix is appended once at the very end.
		/// </summary>
		public static string GenerateProblemString(IEnumerable<string> problemList, string infoLine, string afterEachElementPostfix, string beforeEachElementPrefix)
		{
			return infoLine + string.Join(afterEachElementPostfix, new List<string>(problemList).ToArray()) + beforeEachElementPrefix;
		}

		/// <summary>
		/// "Audit Policy Change" is always included with globalFlag, even when that is NoAudit.
		/// "Account Management" with Success is added only for workstation auditing.
		/// </summary>
		public static AuditCategoryMap GenerateLegacyPolicyList(LocalPolicyEditor.AuditEventOption globalFlag, bool auditWorkstation)
		{
			AuditCategoryMap auditCategoryMap = new AuditCategoryMap();
			AuditState item = new AuditState
			{
				Category = LocalPolicyEditor.AuditPolicyList.GetCategoryByCategoryName("Audit Policy Change"),
				State = globalFlag
			};
			auditCategoryMap.Map.Add(item);
			if (auditWorkstation)
			{
				item = new AuditState
				{
					Category = LocalPolicyEditor.AuditPolicyList.GetCategoryByCategoryName("Account Management"),
					State = LocalPolicyEditor.AuditEventOption.Success
				};
				auditCategoryMap.Map.Add(item);
			}
			return auditCategoryMap;
		}

		/// <summary>
		/// With no flags the list is empty, even when auditWorkstation is set. Logon and Logoff
		/// always get the option derived from the flags.
		/// </summary>
		private static AuditCategoryMap GenerateNewPolicyList(ReportOptions flags, Version osVersion, bool auditWorkstation)
		{
			AuditCategoryMap auditCategoryMap = new AuditCategoryMap();
			if (flags == ReportOptions.None)
			{
				return auditCategoryMap;
			}
			AuditState item = new AuditState
			{
				Category = LocalPolicyEditor.AuditPolicyList.GetSubcategoryBySubcategoryName("Logon"),
				State = WindowsConfigurationToAuditOption(flags)
			};
			auditCategoryMap.Map.Add(item);
			item = new AuditState
			{
				Category = LocalPolicyEditor.AuditPolicyList.GetSubcategoryBySubcategoryName("Logoff"),
				State = WindowsConfigurationToAuditOption(flags)
			};
			auditCategoryMap.Map.Add(item);
			if ((flags & ReportOptions.Guest) > ReportOptions.None)
			{
				item = new AuditState
				{
					Category = LocalPolicyEditor.AuditPolicyList.GetSubcategoryBySubcategoryName("Special Logon"),
					State = LocalPolicyEditor.AuditEventOption.Success
				};
				auditCategoryMap.Map.Add(item);
			}
			// && binds tighter than ||, so workstation auditing alone also adds this entry.
			// Because this method is only called for major version 6 or higher, the version test
			// is always true here.
			if (osVersion > new Version("5.2") && (flags & ReportOptions.Guest) > ReportOptions.None || auditWorkstation)
			{
				item = new AuditState
				{
					Category = LocalPolicyEditor.AuditPolicyList.GetSubcategoryBySubcategoryName("Other System Events"),
					State = LocalPolicyEditor.AuditEventOption.Success
				};
				auditCategoryMap.Map.Add(item);
			}
			// Added whenever Administrator or System is among the flags, since only those produce
			// Failure.
			if (osVersion > new Version("5.2") && (WindowsConfigurationToAuditOption(flags) & LocalPolicyEditor.AuditEventOption.Failure) > LocalPolicyEditor.AuditEventOption.NoAudit)
			{
				item = new AuditState
				{
					Category = LocalPolicyEditor.AuditPolicyList.GetSubcategoryBySubcategoryName("Kerberos Service Ticket Operations"),
					State = LocalPolicyEditor.AuditEventOption.Failure
				};
				auditCategoryMap.Map.Add(item);
			}
			if (auditWorkstation)
			{
				item = new AuditState
				{
					Category = LocalPolicyEditor.AuditPolicyList.GetSubcategoryBySubcategoryName("Process Creation"),
					State = LocalPolicyEditor.AuditEventOption.Success
				};
				auditCategoryMap.Map.Add(item);
				item = new AuditState
				{
					Category = LocalPolicyEditor.AuditPolicyList.GetSubcategoryBySubcategoryName("Security Group Management"),
					State = LocalPolicyEditor.AuditEventOption.Success
				};
				auditCategoryMap.Map.Add(item);
				item = new AuditState
				{
					Category = LocalPolicyEditor.AuditPolicyList.GetSubcategoryBySubcategoryName("User Account Management"),
					State = LocalPolicyEditor.AuditEventOption.Success
				};
				auditCategoryMap.Map.Add(item);
			}
			return auditCategoryMap;
		}
	}
}

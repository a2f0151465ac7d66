/*
 * Holds the settings of one account-expiry task: which accounts to select by name wildcard or OU,
 * what to do with them after how many days, and how and when to mail the reports. An instance
 * comes either from Default, which fills values from the current Windows session, or from
 * LoadTaskInfo, which reads XML written elsewhere and fills blank names from the managed-object
 * name. The password lives in one private field that two properties share, so the XML form carries
 * only its encoded copy. MinExpPeriod folds the day thresholds of the enabled actions into one
 * number.
 */
using System;
using System.Collections.Generic;
using System.Text;
using PrivaLio;
using System.IO;
using System.Xml.Serialization;
using sessioninterfaces;


namespace Ellavan.IUT.Library
{
	/// <summary>
	/// Outside code gets instances from Default or LoadTaskInfo, since the constructor is private.
	/// </summary>
	public class CTaskInfo
	{
		/// <summary>
		/// Backing store for both strUserPassword and strCrptedPwd, so setting either one changes
		/// what the other returns.
		/// </summary>
		private string userPassword;
		
		public bool bTaskScgeduled;
		public string strDomainName;
		public int nDayExpPreiodNotify;
		
		public List<string> lstAdminAddrs;
		public string strSmtpServer;
		public int nSmtpPort;
		public string strSmtpUser;
		public string strSmtpPass;
		public bool bFilterByAccountName;
		public List<string> lstUsersWildcards;
		public bool bDisableAccount;
		public TimeSpan DailyReportTime;				
		public bool bUseAuth;
		public bool bUseSSL;
		public bool bUseSSLImplicit;
		public string strUserName;
		
		public bool bSendNotifyManags;
		public bool bPasswAccts;
		public bool bDeleteAccts;
		public bool bIncludeCompAccts;
		public bool bIncludeUserAccts;
		
		public bool bMoveToOU;
		public bool bIsOU;
		
		public int nDayExpPeriodMoveTo;
		public int nDayExpPeriodSendToManags;
		public int nDayExpPeriodPasswAccts;
		public int nDayExpPeriodDeleteAccts;
		public int nDayExpPeriodDisableAccts;
		
		public bool bFilterByOU;
		public List<string> lstOUs;
		public string strOU;
		public bool bTopmost;

		public bool bIsLocalMachine;


		private AccountInfo accountInfo;

		/// <summary>
		/// Guid.Empty means no identity yet; LoadTaskInfo then looks one up, and Default replaces
		/// it with a new Guid.
		/// </summary>
		public Guid moGuid = Guid.Empty;

		private CTaskInfo()
		{
		}

		public AccountInfo AccountInfo
		{
			get { return accountInfo; }
			set { accountInfo = value; }
		}

		/// <summary>
		/// XmlIgnore keeps the plain password out of the XML; the value travels through
		/// strCrptedPwd instead.
		/// </summary>
		[XmlIgnore]
		public string strUserPassword
		{
			get { return userPassword; }
			set { userPassword = value; }
		}

		/// <summary>
		/// Serialized in place of strUserPassword: the getter runs the field through
		/// AD_Utils.EncodeString and the setter stores the AD_Utils.DecodeString result.
		/// </summary>
		public string strCrptedPwd
		{
			get { return AD_Utils.EncodeString(userPassword); }
			set { userPassword = AD_Utils.DecodeString(value); }
		}

		public bool DeleteTree
		{
			get { return deleteTree; }
			set { deleteTree = value; }
		}
		
		private bool deleteTree; 


		public bool OnceNotifyManager;
		public bool IsUseCSV;

		public string templateFolder;
		public string MPName;
		public string Profile;


		/// <summary>
		/// Starts from the notify threshold and lowers it to each enabled action's threshold. With
		/// the Default values, where no action is enabled, it returns 30; with nDayExpPreiodNotify
		/// 60 and only bPasswAccts on at 55, it returns 55; disabled actions never count, however
		/// small their days.
		/// </summary>
		public int MinExpPeriod
		{
			get
			{
				var minVal = nDayExpPreiodNotify;

				if (bMoveToOU)
					minVal = Math.Min(minVal, nDayExpPeriodMoveTo);

				if (bSendNotifyManags)
					minVal = Math.Min(minVal, nDayExpPeriodSendToManags);

				if (bPasswAccts)
					minVal = Math.Min(minVal, nDayExpPeriodPasswAccts);

				if (bDeleteAccts)
					minVal = Math.Min(minVal, nDayExpPeriodDeleteAccts);

				if (bDisableAccount)
					minVal = Math.Min(minVal, nDayExpPeriodDisableAccts);

				return minVal;
			}
		}


		/// <summary>
		/// Dumps the settings as "key value" lines, with list entries on "-key entry" lines
		/// followed by a blank line. Neither stored password is written out, and lstAdminAddrs is
		/// skipped when null.
		/// </summary>
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder(1024);

			sb.AppendLine("domain " + strDomainName);
			sb.AppendLine("user " + strUserName);

			sb.AppendLine(String.Format("delete {0}", bDeleteAccts));
			sb.AppendLine(String.Format("days {0}", nDayExpPeriodDeleteAccts));

			sb.AppendLine(String.Format("disable {0}", bDisableAccount));
			sb.AppendLine(String.Format("days {0}", nDayExpPeriodDisableAccts));

			sb.AppendLine(String.Format("namefilter {0}", bFilterByAccountName));

			foreach (var n in lstUsersWildcards)
			{
				sb.AppendLine("-nameswc " + n);
			}
			sb.AppendLine();
			sb.AppendLine(String.Format("filterbyou {0}", bFilterByOU));			

			foreach (var lou in lstOUs)
			{
				sb.AppendLine("-lstou " + lou);
			}
			sb.AppendLine();
			sb.AppendLine(String.Format("compaccts {0}", bIncludeCompAccts));
			sb.AppendLine(String.Format("useraccts {0}", bIncludeUserAccts));
			sb.AppendLine(String.Format("islocal {0}", bIsLocalMachine));
			sb.AppendLine(String.Format("isou {0}", bIsOU));
			sb.AppendLine(String.Format("movetoou {0}", bMoveToOU));
			sb.AppendLine("ou " + strOU);
			sb.AppendLine(String.Format("days {0}", nDayExpPeriodMoveTo));
			sb.AppendLine(String.Format("passw {0}", bPasswAccts));
			sb.AppendLine(String.Format("days {0}", nDayExpPeriodPasswAccts));
			sb.AppendLine(String.Format("notifymgrs {0}", bSendNotifyManags));
			sb.AppendLine(String.Format("days {0}", nDayExpPeriodSendToManags));			
			sb.AppendLine(String.Format("task {0}", bTaskScgeduled));
			sb.AppendLine(String.Format("topmost {0}", bTopmost));
			sb.AppendLine("server " + strSmtpServer);
			sb.AppendLine("login " + strSmtpUser);
			sb.AppendLine(String.Format("useauth {0}", bUseAuth));
			sb.AppendLine(String.Format("port {0}", nSmtpPort));
			sb.AppendLine(String.Format("usessl {0}", bUseSSL));
			sb.AppendLine(String.Format("usesslimplicit {0}", bUseSSLImplicit));
			sb.AppendLine(String.Format("time {0}", DailyReportTime));
			sb.AppendLine(String.Format("deletetree {0}", DeleteTree));
			sb.AppendLine(String.Format("oncenotify {0}", OnceNotifyManager));

			if (lstAdminAddrs != null)
			{
				foreach (var addr in lstAdminAddrs)
				{
					sb.AppendLine("-addr " + addr);
				}
			}

			sb.AppendLine();
			sb.AppendLine(String.Format("daystonotify {0}", nDayExpPreiodNotify));
			sb.AppendLine(String.Format("iscsv {0}", IsUseCSV));
			sb.AppendLine(String.Format("mo {0}", moGuid));
			sb.AppendLine("templatefolder " + templateFolder);
			sb.AppendLine("mpname " + MPName);
			sb.AppendLine("profile " + Profile);

			return sb.ToString();
		}

		/// <summary>
		/// The fallbacks run in order: moGuid first, because the scheduled-task lookup at the end
		/// needs the final Guid. Blank templateFolder and Profile get the encoded managed-object
		/// name, and a blank MPName gets the plain name. The saved bTaskScgeduled is always
		/// replaced by whether the scheduled task is currently enabled.
		/// </summary>
		public static CTaskInfo LoadTaskInfo(string fileName)
		{
			var fileContent = File.ReadAllText(fileName);
			var taskInfo = XmlUtility.XmlStr2Obj<CTaskInfo>(fileContent);			
			taskInfo.moGuid = taskInfo.moGuid.Equals(Guid.Empty) ? ConfigurationHelper.GetMoGuidByNameFromLegacy(HelperFunc.GetManagedObjectName(taskInfo)) : taskInfo.moGuid;
			taskInfo.templateFolder = (string.IsNullOrEmpty(taskInfo.templateFolder) ? Shared_Methods.ConvertNormalToEncodedManObjName(HelperFunc.GetManagedObjectName(taskInfo)): taskInfo.templateFolder);
			taskInfo.MPName = (string.IsNullOrEmpty(taskInfo.MPName) ? HelperFunc.GetManagedObjectName(taskInfo) : taskInfo.MPName);
			taskInfo.Profile = (string.IsNullOrEmpty(taskInfo.Profile) ? Shared_Methods.ConvertNormalToEncodedManObjName(HelperFunc.GetManagedObjectName(taskInfo)): taskInfo.Profile);

			taskInfo.bTaskScgeduled = !ScheduledTasksWraper.IsTaskDisabled(HelperFunc.GetScheduledTaskName(taskInfo.moGuid), true);
			return taskInfo;
		}


		/// <summary>
		/// Defaults to user accounts only and no actions enabled, with thresholds of 30 days to
		/// notify, 40 for managers, 55 for passwords, 80 to disable, 120 to move and 360 to delete,
		/// and a daily report at 03:00.
		/// </summary>
		public static CTaskInfo Default()
		{
			var taskInfo = new CTaskInfo
				{
					bTopmost = false,
					lstAdminAddrs = new List<string>(),
					lstUsersWildcards = new List<string>(),
					bTaskScgeduled = true,
					nSmtpPort = 25,

					bFilterByAccountName = false,
					
					strDomainName = Environment.GetEnvironmentVariable("USERDNSDOMAIN"),
					
					nDayExpPreiodNotify = 30,
					
					bUseAuth = false,
					bUseSSL = false,
					bUseSSLImplicit = false,
					
					bIsLocalMachine = false,
					
					strUserName = string.Empty,
					strUserPassword = string.Empty,
					DailyReportTime = new TimeSpan(3, 0, 0),

					nDayExpPeriodSendToManags = 40,
					nDayExpPeriodPasswAccts = 55,
					nDayExpPeriodDisableAccts = 80,
					nDayExpPeriodDeleteAccts = 360,
					nDayExpPeriodMoveTo = 120,
					
					bIsOU = false,
					
					bSendNotifyManags = false,
					bPasswAccts = false,
					bDeleteAccts = false,
					
					bIncludeCompAccts = false,
					bIncludeUserAccts = true,
					
					bMoveToOU = false,
					
					bFilterByOU = false,
					lstOUs = new List<string>(),
					
					strOU = string.Empty,
					bDisableAccount = false,
					OnceNotifyManager = false,
					
					moGuid = Guid.NewGuid()
				};


			taskInfo.lstUsersWildcards.Add("Admin*");

			//set smtp server to values from task/domain            
			if (!string.IsNullOrEmpty(taskInfo.strDomainName))
			{
				taskInfo.strDomainName = taskInfo.strDomainName.ToLower();
				taskInfo.MPName = taskInfo.strDomainName;
			}

			// The SMTP server defaults to the domain name itself, and is null when there is no
			// domain.
			taskInfo.strSmtpServer = taskInfo.strDomainName;

			taskInfo.strSmtpUser = !string.IsNullOrEmpty(taskInfo.strDomainName) ? string.Format("{0}@{1}", Environment.UserName, taskInfo.strDomainName) : "Admin@domain.com";

			taskInfo.lstAdminAddrs.Add(taskInfo.strSmtpUser);


			// The "N" format is 32 hex digits without hyphens, so a new task's folder and profile
			// share its Guid as their name.
			taskInfo.templateFolder = taskInfo.moGuid.ToString("N");
			taskInfo.Profile = taskInfo.moGuid.ToString("N");

			return taskInfo;
		}
	}
}

using System;
using System.Linq;
using System.IO;
using System.Xml.Serialization;
using System.Text;
using System.Security;
using System.Net.NetworkInformation;
using System.Diagnostics;
using System.ServiceProcess;
using System.Collections;
using System.Web;
using System.Windows.Forms;
using System.DirectoryServices.ActiveDirectory;
using System.Xml;
using PrivaLio;
using sessioninterfaces;
using ActiveDs;
using System.Data.SqlClient;
using System.Data;
using System.DirectoryServices;
using Ellavan.PEA.Library;


namespace Ellavan.PEA.Library
{
	#region CTaskInfo
	public class CTaskInfo : PrivaLio.ISMTPSettings
	{
		public string Profile = "User";

		public string[] UserReportTemplates = new string[] { string.Empty, string.Empty, string.Empty, string.Empty };
		public string[] UserSmsReportTemplates = new string[] { string.Empty, string.Empty, string.Empty, string.Empty };

		public string AdminReportTemplate;
		public string ManagerReportTemplate;
		public string AccountExpTemplate = string.Empty;

		public bool BCommercialControlsEnabled = true;
		public bool SendSms;
		public bool TrackExpiringUsers = true;
		public bool BFilterByAccountName;
		public bool BFilterByGroup;
		public bool BFilterByOU;
		public bool BIgnoreExpiredUsers;

		public bool BNotifyManagers;

		public string StrAlterFrom = string.Empty;

		public bool BUseAlterFromAddress;
		public bool BIgnoreNextLogonChangePwdUsers = true;
		public bool BIgnorePwdNeveExpUsers = true;
		public bool BIgnoreUsersWithoutEmails = true;
		public bool IsOu;
		public bool BNotifyAdmins;
		public bool BNotifyUser;
		public bool BSmsSingleUsrExp = true;
		public bool BSingleUsrExp = true;
		public bool BSingleAccountExp;
		public bool BTaskScgeduled = true;
		public bool IsWorkOnlyWithFineGrandedPolicies;

		[XmlArrayItem(Type = typeof(string))]
		public ArrayList LstAdminAddrs = new ArrayList();

		[XmlArrayItem(Type = typeof(string))]
		public ArrayList LstGroups = new ArrayList();

		[XmlArrayItem(Type = typeof(string))]
		public ArrayList OUs = new ArrayList();

		[XmlArrayItem(Type = typeof(string))]
		public ArrayList LstUsersWildcards = new ArrayList();

		[XmlElement("nDayAccountExpPeriod")]
		public int NDayAccountExpPeriod = 14;
		public int NDayExpPeriodAdmNotify = 14;
		public int[] NDayExpPeriodNotify = new int[] { 14, 14, 7, 3 };
		public int[] NSmsDayExpPeriodNotify = new int[] { 14, 14, 7, 3 };
		public int? NManMaxPwdAge;

		public string StrDomainName;

		public string StrPropertyForEmailAdress = string.Empty;
		public string StrProvider = string.Empty;


		[XmlElement("moGuid")]
		public Guid MoGuid = Guid.Empty;

		public string MPName;
		[XmlElement("templateFolder")]
		public string TemplateFolder;

		private int nSmtpPort = 25;
		private bool fSmtpAuth;
		private string strSmtpPass = string.Empty;
		private string strSmtpPassOld = string.Empty;
		private string strSmtpServer = string.Empty;
		private bool fSmtpUseSSL;
		private string strSmtpUserName = string.Empty;
		private string strSmtpUserFrom = string.Empty;
		private Credentials credentials = new Credentials();
		private bool useSSLImplicit;

		private bool? notifyManagersOnlyAboutAccounts;
		[XmlIgnore]
		public bool BNotifyManagersOnlyAboutAccounts
		{
			get
			{
				if (!notifyManagersOnlyAboutAccounts.HasValue)
				{
					var value = bool.TryParse(
						HelperFunc.GetRegistryValue(Profile, "BNotifyManagersOnlyAboutAccounts")?.ToString() ?? "", out var bValue)
						? bValue
						: (bool?)null;

					if (value.HasValue)
					{
						notifyManagersOnlyAboutAccounts = value;
					}
					else
					{
						Trace.TraceError($"Cant't read BNotifyManagersOnlyAboutAccounts from registry, returning false");
					}
				}

				if (!notifyManagersOnlyAboutAccounts.HasValue)
				{
					return false;
				}
				else
				{
					return notifyManagersOnlyAboutAccounts.Value;
				}
			}
			set
			{
				notifyManagersOnlyAboutAccounts = value;
				HelperFunc.SetRegistryValue(Profile, "BNotifyManagersOnlyAboutAccounts", value);
			}
		}

		public string SmtpPassOld { get => strSmtpPassOld; set => strSmtpPassOld = value; }
		public string SmtpPassForStore { get => AD_Utils.EncodeString(strSmtpPass); set => strSmtpPass = AD_Utils.DecodeString(value); }
		public Credentials Credentials { get => credentials; set => credentials = value; }
		public bool SmtpAuth { get => fSmtpAuth; set => fSmtpAuth = value; }
		[XmlIgnore]
		public string SmtpPass { get => strSmtpPass; set => strSmtpPass = value; }
		public int SmtpPort { get => nSmtpPort; set => nSmtpPort = value; }
		public string SmtpServer { get => strSmtpServer; set => strSmtpServer = value; }
		public bool SmtpUseSSL { get => fSmtpUseSSL; set => fSmtpUseSSL = value; }
		public string SmtpUserFrom { get => strSmtpUserFrom; set => strSmtpUserFrom = value; }
		public string SmtpUserName { get => strSmtpUserName; set => strSmtpUserName = value; }
		public bool UseSSLImplicit { get => useSSLImplicit; set => useSSLImplicit = value; }

		public static CTaskInfo GetDefault()
		{
			CTaskInfo ti = new CTaskInfo();
			ti.LstUsersWildcards.Add("*");
			ti.StrDomainName = Environment.GetEnvironmentVariable("USERDNSDOMAIN") ?? Environment.UserDomainName;
			if (!string.IsNullOrEmpty(ti.StrDomainName))
				ti.StrDomainName = ti.StrDomainName.ToLower();
			ti.SmtpServer = ti.StrDomainName;
			ti.SmtpUserFrom = !string.IsNullOrEmpty(Environment.GetEnvironmentVariable("USERDNSDOMAIN"))
				? $"{Environment.UserName}@{ti.StrDomainName}"
				: "administrator@corp.example";
			ti.LstAdminAddrs.Add(ti.SmtpUserFrom);
			ti.OUs.Add($"{ti.StrDomainName}/Users");
			String sid = AD_Utils.GetGroupSID(ti.StrDomainName, "Users");
			if (!string.IsNullOrEmpty(sid))
				ti.LstGroups.Add(sid);
			ti.MoGuid = Guid.NewGuid();
			ti.TemplateFolder = ti.MoGuid.ToString("N");
			ti.MPName = ti.StrDomainName;
			ti.Profile = ti.MoGuid.ToString("N");
			return ti;
		}


		public static CTaskInfo LoadTaskInfo(String fileName)
		{
			CTaskInfo ti;
			try
			{
				if (File.Exists(fileName))
				{
					var tempTi = XmlUtility.XmlStr2Obj<CTaskInfo>(XmlUtility.ReadFromFile(fileName));
					ti = tempTi;
					ti.Profile = Shared_Methods.ConvertEncodedManObjNameToNormal(Path.GetFileNameWithoutExtension(new System.IO.FileInfo(fileName).Name));
				}
				else
				{
					ti = GetDefault();
				}
				if (ti != null)
				{
					ti.MoGuid = ti.MoGuid.Equals(Guid.Empty) ? ConfigurationHelper.GetMoGuidByNameFromLegacy(HelperFunc.GetManagedObjectName(ti)) : ti.MoGuid;
					ti.TemplateFolder = String.IsNullOrEmpty(ti.TemplateFolder) ? HelperFunc.GetManagedObjectName(ti).ConvertNormalToEncodedManObjName() : ti.TemplateFolder;
					ti.MPName = String.IsNullOrEmpty(ti.MPName) ? HelperFunc.GetManagedObjectName(ti) : ti.MPName;
					ti.BTaskScgeduled = !ScheduledTasksWraper.IsTaskDisabled(HelperFunc.GetScheduledTaskName(ti.MoGuid), true);
				}

				return ti ?? GetDefault();
			}
			catch
			{
				return GetDefault();
			}
		}

		public void StoreTaskInfo(String fileName)
		{
			try
			{
				if (!XmlUtility.WriteToFile(XmlUtility.Obj2XmlStr(this), fileName))
				{
					string debug = "StoreTaskInfo: write task info failed";
#if DEBUG
							debug += Environment.NewLine + Environment.StackTrace;
#endif
					Trace.WriteLine(debug);
				}
			}
			catch
			{
				return;
			}
		}


		public override string ToString()
		{
			StringBuilder sb = new StringBuilder(1024);
			sb.AppendLine("CTaskInfo");
			sb.AppendLine(string.Format("	TrackExpiringUsers: {0}", TrackExpiringUsers));

			sb.AppendLine(string.Format("	AdminReportTemplate: {0}", AdminReportTemplate));
			sb.AppendLine(string.Format("	ManagerReportTemplate: {0}", ManagerReportTemplate));
			sb.AppendLine(string.Format("	AccountExpTemplate: {0}", AccountExpTemplate));
			sb.AppendLine(string.Format("	Profile: {0}", Profile));
			sb.AppendLine(string.Format("	SendSms: {0}", SendSms));
			sb.AppendLine("	UserReportTemplates:");
			foreach (string s in UserReportTemplates)
				sb.AppendLine(s);
			sb.AppendLine("	UserSmsReportTemplates:");
			foreach (string s in UserSmsReportTemplates)
				sb.AppendLine(s);


			sb.AppendLine(string.Format("	fSmtpAuth: {0}", strSmtpUserFrom));
			sb.AppendLine(string.Format("	fSmtpUseSSL: {0}", fSmtpUseSSL));
			sb.AppendLine(string.Format("	useSSLImplicit: {0}", useSSLImplicit));

			sb.AppendLine(string.Format("	BFilterByAccountName: {0}", BFilterByAccountName));
			sb.AppendLine(string.Format("	BFilterByGroup: {0}", BFilterByGroup));
			sb.AppendLine(string.Format("	BFilterByOU: {0}", BFilterByOU));
			sb.AppendLine(string.Format("	BIgnoreExpiredUsers: {0}", BIgnoreExpiredUsers));

			sb.AppendLine(string.Format("	BUseAlterFromAddress: {0}", BUseAlterFromAddress));
			sb.AppendLine(string.Format("	StrAlterFrom: {0}", StrAlterFrom));
			sb.AppendLine(string.Format("	BIgnoreNextLogonChangePwdUsers: {0}", BIgnoreNextLogonChangePwdUsers));
			sb.AppendLine(string.Format("	BIgnorePwdNeveExpUsers: {0}", BIgnorePwdNeveExpUsers));
			sb.AppendLine(string.Format("	BIgnoreUsersWithoutEmails: {0}", BIgnoreUsersWithoutEmails));
			sb.AppendLine(string.Format("	BisOU: {0}", IsOu));
			sb.AppendLine(string.Format("	BNotifyAdmins: {0}", BNotifyAdmins));

			sb.AppendLine(string.Format("	BNotifyUser: {0}", BNotifyUser));
			sb.AppendLine(string.Format("	BSmsSingleUsrExp: {0}", BSmsSingleUsrExp));
			sb.AppendLine(string.Format("	BSingleUsrExp: {0}", BSingleUsrExp));
			sb.AppendLine(string.Format("	BSingleAccountExp: {0}", BSingleAccountExp));
			sb.AppendLine(string.Format("	BTaskScgeduled: {0}", BTaskScgeduled));
			sb.AppendLine("	Administrator addresses:");
			foreach (String ad in LstAdminAddrs)
			{
				sb.AppendLine(ad);
			}
			sb.AppendLine("	Active Directory OUs:");
			foreach (String ou in OUs)
			{
				sb.AppendLine(ou);
			}
			sb.AppendLine("	Active Directory groups:");
			foreach (String gr in LstGroups)
			{
				sb.AppendLine(gr);
			}
			sb.AppendLine("	IsWorkOnlyWithFineGrandedPolicies: " + IsWorkOnlyWithFineGrandedPolicies);
			sb.AppendLine("	FromAddress:" + StrAlterFrom);
			sb.AppendLine("	DomainName:" + StrDomainName);
			sb.AppendLine("	fSmtpUseSSL:" + fSmtpUseSSL);
			sb.AppendLine("	useSSLImplicit:" + useSSLImplicit);
			sb.AppendLine("	SmtpUserName:" + strSmtpUserName);
			sb.AppendLine("	SmtpServer:" + strSmtpServer);
			sb.AppendLine("	SmtpPort:" + nSmtpPort);
			sb.AppendLine("	LstUsersWildcards:");
			foreach (String wc in LstUsersWildcards)
			{
				sb.AppendLine(wc);
			}
			sb.AppendLine("	StrPropertyForEmailAdress:" + StrPropertyForEmailAdress);
			sb.AppendLine("	StrProvider:" + StrProvider);
			sb.AppendLine("	IsUseCSV:" + IsUseCSV);
			sb.AppendLine("	MoGuid:" + MoGuid);
			sb.AppendLine("	TemplateFolder:" + TemplateFolder);
			sb.AppendLine("	MPName:" + MPName);
			sb.AppendLine("	Credentials.Login:" + this.Credentials.Login);
			return sb.ToString();
		}

		public bool IsUseCSV;
	}

	public class CmdLineParser
	{
		private static bool fullver;

		static public string Separator = "{$}";

		private static string PARAM_DOMAINNAME = "DomainName";
		private static string PARAM_EXPPARIOD = "nDayExpPeriod";
		private static string PARAM_IGNORENEXLOGUSRS = "bIgnoreNextLogonChangePwdUsers";
		private static string PARAM_IGNORNEVERYEXPUSRS = "bIgnorePwdNeveExpUsers";
		private static string PARAM_IGNORUSRSWITHOUTEMAILS = "bIgnoreUsersWithoutEmails";
		private static string PARAM_IGNOREEXPIREDUSERS = "bIgnoreExpiredUsers";
		private static string PARAM_ISOU = "bIsOU";
		private static string PARAM_NDAYEXPADMNOTIFY = "nDayExpPeriodAdmNotify";
		private static string PARAM_NOTIFYADMIN = "bNotifyAdmin";
		private static string PARAM_NOTIFYUSER = "bNotifyUser";
		private static string PARAM_SENDSMS = "bSendSms";
		private static string PARAM_SINGLEUSREXPIRATION = "bSingleUserExpiration";
		private static string PARAM_SMSSINGLEUSREXPIRATION = "bSmsSingleUsrExp";
		private static string PARAM_OU = "OUs";
		private static string PARAM_GROUP = "Groups";

		private static string PARAM_SMTPSERVER = "smtpServer";
		private static string PARAM_SMTPPORT = "smtpPort";
		private static string PARAM_SMTPFROM = "smtpFrom";
		private static string PARAM_SMTPPASSOLD_DEPRECATED = "smtpPass";
		private static string PARAM_FILTERACCTNAME = "bFilterByAccountName";
		private static string PARAM_ADMINADDRESSES = "adminAddress";
		private static string PARAM_LSTUSERWC = "LstUsersWildcards";
		private static string PARAM_USESSL = "fSmtpUseSSL";
		private static string PARAM_SMTPSSLIMPLICIT = "useSSImplicit";
		private static string PARAM_LOADTASKINFO = "LoadTaskInfo";
		private static string PARAM_FILTERBYOU = "bFilterByOU";
		private static string PARAM_FILTERBYGROUP = "bFilterByGroup";
		private static string PARAM_SMTPAUTH = "smtpAuth";
		private static string PARAM_SMTPUSERNAME = "smtpUserName";
		private static string PARAM_SMTPPASS = "smtpPass";
		private static string PARAM_SMSPROVIDER = "StrProvider";
		private static string PARAM_SMSPROPERTY = "StrPropertyForEmailAdress";
		private static string PARAM_SMSEXPIRATIONSCHEDULE = "nSmsExpPeriodNotify";
		public static string GenerateCmdLine(CTaskInfo ti)
		{
			return String.Format("-{0}=\"{1}\"", PARAM_LOADTASKINFO, ti.Profile.ConvertNormalToEncodedManObjName());
		}

		public static bool ParseParams(string strParams, ref CTaskInfo ti)
		{
			return ParseParams(strParams.Split(" ".ToCharArray()), ref ti);
		}

		public static bool ParseParams(String[] arrParams, ref CTaskInfo ti)
		{
			int pos;
			bool bRes = true;
			fullver = AD_Utils.IsFullVersion(sessioninterfaces.Shared_Methods.GetProviderProductCode(eSessionProvider.espPen));
			foreach (String s in arrParams)
			{
				if (s.Length > 0 && s[0] != '-')
				{
					bRes = false;
					break;
				}
				pos = s.IndexOf('=');
				if (pos == -1 || pos == 0)
				{
					bRes = false;
					break;
				}
				String strParamName = s.Substring(1, pos - 1);
				String strParamValue = string.Empty;
				if (s.Length - pos - 1 > 0)
					strParamValue = s.Substring(pos + 1, s.Length - pos - 1);
				bRes = SetParam(strParamName, strParamValue, ref ti);
				if (!bRes)
					break;
			}
			return bRes;
		}

		protected static bool SetParam(String strParamName, String strParamValue, ref CTaskInfo ti)
		{
			bool fSetParam = true;
			if (strParamName == PARAM_DOMAINNAME)
			{
				ti.StrDomainName = strParamValue;
			}
			else if (strParamName == PARAM_SMTPSERVER)
			{
				ti.SmtpServer = strParamValue;
			}
			else if (strParamName == PARAM_SMTPPORT)
			{
				ti.SmtpPort = Int32.Parse(strParamValue);
			}
			else if (strParamName == PARAM_SMTPFROM)
			{
				ti.SmtpUserFrom = strParamValue;
			}
			else if (strParamName == PARAM_SMTPPASSOLD_DEPRECATED)
			{
				ti.SmtpPassOld = strParamValue;
			}
			else if (strParamName == PARAM_NOTIFYADMIN)
			{
				ti.BNotifyAdmins = Boolean.Parse(strParamValue);
			}
			else if (strParamName == PARAM_ADMINADDRESSES)
			{
				ti.LstAdminAddrs = new ArrayList(strParamValue.Split(';'));
			}
			else if (strParamName == PARAM_FILTERACCTNAME)
			{
				ti.BFilterByAccountName = Boolean.Parse(strParamValue);
			}
			else if (strParamName == PARAM_LSTUSERWC)
			{
				ti.LstUsersWildcards = new ArrayList(strParamValue.Split(Separator.ToCharArray()));
			}
			else if (strParamName == PARAM_EXPPARIOD)
			{
				ti.NDayExpPeriodNotify = convertToIntArr(strParamValue);
			}
			else if (strParamName == PARAM_NDAYEXPADMNOTIFY)
			{
				ti.NDayExpPeriodAdmNotify = Int32.Parse(strParamValue);
			}
			else if (strParamName == PARAM_NOTIFYUSER)
			{
				ti.BNotifyUser = Boolean.Parse(strParamValue);
			}
			else if (strParamName == PARAM_ISOU)
			{
				ti.IsOu = Boolean.Parse(strParamValue);
			}
			else if (strParamName == PARAM_FILTERBYGROUP)
			{
				if (fullver)
					ti.BFilterByGroup = Boolean.Parse(strParamValue);
			}
			else if (strParamName == PARAM_FILTERBYOU)
			{
				if (fullver)
					ti.BFilterByOU = Boolean.Parse(strParamValue);
			}
			else if (strParamName == PARAM_SMTPAUTH)
			{
				if (fullver)
					ti.SmtpAuth = Boolean.Parse(strParamValue);
			}
			else if (strParamName == PARAM_SMTPUSERNAME)
			{
				if (fullver)
					ti.SmtpUserName = strParamValue;
			}
			else if (strParamName == PARAM_SMTPPASS)
			{
				if (fullver)
					ti.SmtpPass = AD_Utils.DecodeString(strParamValue);
			}
			else if (strParamName == PARAM_OU)
			{
				if (fullver)
					ti.OUs = new ArrayList(HttpUtility.UrlDecode(strParamValue).Split(Separator.ToCharArray()));
			}
			else if (strParamName == PARAM_GROUP)
			{
				if (fullver)
					ti.LstGroups = new ArrayList(HttpUtility.UrlDecode(strParamValue).Split(Separator.ToCharArray()));
			}
			else if (strParamName == PARAM_IGNORENEXLOGUSRS)
			{
				ti.BIgnoreNextLogonChangePwdUsers = Boolean.Parse(strParamValue);
			}
			else if (strParamName == PARAM_IGNORUSRSWITHOUTEMAILS)
			{
				ti.BIgnoreUsersWithoutEmails = Boolean.Parse(strParamValue);
			}
			else if (strParamName == PARAM_IGNOREEXPIREDUSERS)
			{
				ti.BIgnoreExpiredUsers = Boolean.Parse(strParamValue);
			}
			else if (strParamName == PARAM_SMSSINGLEUSREXPIRATION)
			{
				ti.BSmsSingleUsrExp = Boolean.Parse(strParamValue);
			}
			else if (strParamName == PARAM_IGNORNEVERYEXPUSRS)
			{
				ti.BIgnorePwdNeveExpUsers = Boolean.Parse(strParamValue);
			}
			else if (strParamName == PARAM_SINGLEUSREXPIRATION)
			{
				ti.BSingleUsrExp = Boolean.Parse(strParamValue);
			}
			else if (strParamName == PARAM_USESSL)
			{
				ti.SmtpUseSSL = Boolean.Parse(strParamValue);
			}
			else if (strParamName == PARAM_SMTPSSLIMPLICIT)
			{
				ti.UseSSLImplicit = Boolean.Parse(strParamValue);
			}
			else if (strParamName == PARAM_SENDSMS)
			{
				ti.SendSms = Boolean.Parse(strParamValue) && Program.MbFullVersion;
			}
			else if (strParamName == PARAM_SMSPROVIDER)
			{
				ti.StrProvider = strParamValue;
			}
			else if (strParamName == PARAM_SMSPROPERTY)
			{
				ti.StrPropertyForEmailAdress = strParamValue;
			}
			else if (strParamName == PARAM_SMSEXPIRATIONSCHEDULE)
			{
				ti.NSmsDayExpPeriodNotify = convertToIntArr(strParamValue);
			}
			else if (strParamName == PARAM_LOADTASKINFO)
			{
				try
				{
					ti = CTaskInfo.LoadTaskInfo(HelperFunc.GetTaskinfoFilePath(strParamValue));
					ti.Credentials = ConfigurationHelper.GetCredentialsFromLegacyRoot(ti.MoGuid);
				}
				catch (Exception e)
				{
					Trace.TraceError(ResourceStrings.GetLocalizedString46() + ": Wrong profile, failed to load profile" + ", details: {0}", e.ToString());
					fSetParam = false;
				}
			}
			else
				fSetParam = false;
			return fSetParam;
		}

		protected static string GetParamsLine(CTaskInfo ti)
		{
			return string.Format(
				"-{0}=\"{1}\" -{2}=\"{3}\" -{4}=\"{5}\" -{6}=\"{7}\" -{8}=\"{9}\"" +
				" -{10}=\"{11}\" -{12}=\"{13}\" -{14}=\"{15}\" -{16}=\"{17}\"" +
				" -{18}=\"{19}\" -{20}=\"{21}\" -{22}=\"{23}\" -{24}=\"{25}\"" +
				" -{26}=\"{27}\" -{28}=\"{29}\" -{30}=\"{31}\" -{32}=\"{33}\"" +
				" -{34}=\"{35}\" -{36}=\"{37}\" -{38}=\"{39}\" -{40}=\"{41}\"" +
				" -{42}=\"{43}\" -{44}=\"{45}\" -{46}=\"{47}\" -{48}=\"{49}\"" +
				" -{50}=\"{51}\" -{52}=\"{53}\" -{54}=\"{55}\" -{56}=\"{57}\"" +
				" -{58}=\"{59}\" -{60}=\"{61}\" -{62}=\"{63}\"",
				PARAM_DOMAINNAME,
				ti.StrDomainName,
				PARAM_SMTPSERVER,
				ti.SmtpServer,
				PARAM_SMTPPORT,
				ti.SmtpPort,
				PARAM_SMTPFROM,
				ti.SmtpUserFrom,
				PARAM_SMTPPASSOLD_DEPRECATED,
				ti.SmtpPassOld,
				PARAM_NOTIFYADMIN,
				ti.BNotifyAdmins,
				PARAM_ADMINADDRESSES,
				String.Join(Separator, ti.LstAdminAddrs.Cast<string>().ToArray()),
				PARAM_FILTERACCTNAME,
				ti.BFilterByAccountName,
				PARAM_LSTUSERWC,
				String.Join(Separator, (string[])ti.LstUsersWildcards.ToArray(typeof(string))),
				PARAM_NDAYEXPADMNOTIFY,
				ti.NDayExpPeriodAdmNotify,
				PARAM_EXPPARIOD,
				ti.NDayExpPeriodNotify.Length == 1 ? ti.NDayExpPeriodNotify[0].ToString() : String.Format("{0},{1},{2},{3}", ti.NDayExpPeriodNotify[0], ti.NDayExpPeriodNotify[1], ti.NDayExpPeriodNotify[2], ti.NDayExpPeriodNotify[3]),
				PARAM_SINGLEUSREXPIRATION,
				ti.BSingleUsrExp,
				PARAM_NOTIFYUSER,
				ti.BNotifyUser,
				PARAM_ISOU,
				ti.IsOu,
				PARAM_FILTERBYOU,
				ti.BFilterByOU,
				PARAM_OU,
				HttpUtility.UrlEncode(string.Join(Separator, (string[])ti.OUs.ToArray(typeof(string)))),
				PARAM_FILTERBYGROUP,
				ti.BFilterByGroup,
				PARAM_GROUP,
				HttpUtility.UrlEncode(string.Join(Separator, (string[])ti.LstGroups.ToArray(typeof(string)))),
				PARAM_SMTPAUTH,
				ti.SmtpAuth,
				PARAM_SMTPUSERNAME,
				ti.SmtpUserName,
				PARAM_SMTPPASS,
				AD_Utils.EncodeString(ti.SmtpPass),
				PARAM_IGNORENEXLOGUSRS,
				ti.BIgnoreNextLogonChangePwdUsers,
				PARAM_IGNORNEVERYEXPUSRS,
				ti.BIgnorePwdNeveExpUsers,
				PARAM_IGNORUSRSWITHOUTEMAILS,
				ti.BIgnoreUsersWithoutEmails,
				PARAM_IGNOREEXPIREDUSERS,
				ti.BIgnoreExpiredUsers,
				PARAM_USESSL,
				ti.SmtpUseSSL,
				PARAM_SMTPSSLIMPLICIT,
				ti.UseSSLImplicit,
				PARAM_SENDSMS,
				ti.SendSms,
				PARAM_SMSPROVIDER,
				ti.StrProvider,
				PARAM_SMSPROPERTY,
				ti.StrPropertyForEmailAdress,
				PARAM_SMSEXPIRATIONSCHEDULE,
				ti.NSmsDayExpPeriodNotify.Length == 1 ? ti.NSmsDayExpPeriodNotify[0].ToString() : String.Format("{0},{1},{2},{3}", ti.NSmsDayExpPeriodNotify[0], ti.NSmsDayExpPeriodNotify[1], ti.NSmsDayExpPeriodNotify[2], ti.NSmsDayExpPeriodNotify[3]),
				PARAM_SMSSINGLEUSREXPIRATION,
				ti.BSmsSingleUsrExp
				);
		}

		private static int[] convertToIntArr(string strParam)
		{
			string[] offSets = strParam.Split(',');
			if (offSets.Length == 4)
			{
				return new int[] { int.Parse(offSets[0]), int.Parse(offSets[1]), int.Parse(offSets[2]), int.Parse(offSets[3]) };
			}
			else
			{
				return new int[] { };
			}
		}
	}

	/// <summary>
	/// Helper class is used for building different ICollectorPathsProvider
	/// </summary>
	public static partial class CollectorPathsProviderBuilder
	{
		public static ICollectorPathsProvider GetDataSourcePathProvider()
		{
			return new CollectorDataPaths(Common.DataPathResolver.RegistryDataPathResolver.CreateInstance());
		}

		public static ICollectorPathsProvider GetDataSourceDefaultPathProvider()
		{
			return new CollectorDataPaths(Common.DataPathResolver.DefaultDataPathResolver.Instance);
		}
	}

	/// <summary>
	/// Helper class is used for Executing some action, wich is dependent on ICollectorPathsProvider realization.
	/// Provides exception handling and logging.
	/// </summary>
	public static class CollectorPathsProviderHelper
	{
		public static void ExecuteAction(Action<ICollectorPathsProvider> action)
		{
			ICollectorPathsProvider provider;
			System.Exception exception = null;

			try
			{
				provider = CollectorPathsProviderBuilder.GetDataSourcePathProvider();
			}
			catch (System.Exception e)
			{
				Trace.TraceError("Cannot read path data from registries. Use defaults. Details: {0}", e);
				exception = e;
				provider = CollectorPathsProviderBuilder.GetDataSourceDefaultPathProvider();
			}

			action(provider);

			if (exception != null)
			{
				Trace.TraceError("Cannot read path data from registries. Use defaults. Details: {0}", exception);
			}
		}
	}
	#endregion
}

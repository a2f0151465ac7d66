/*
 * Fills a CTaskInfo from a command line in one of two forms: a single -xmlcfg entry naming a saved
 * profile, or comma-separated "-key=value" entries applied one by one. The profile path loads the
 * file through CTaskInfo.LoadTaskInfo, copies its fields into the caller's instance and then
 * fetches credentials by moGuid. GenerateCmdLine writes the file that the -xmlcfg form later
 * reads. Options for the full version are dropped or forced off when Globals.MbFullVersion is
 * false.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Web;
using PrivaLio;

namespace Ellavan.IUT.Library
{
	public static class CmdLineParser
	{
		public const string Separator = ",";


		/// <summary>
		/// Writes the whole task to a file and returns only "-xmlcfg=&lt;Profile&gt;", the line
		/// ParseParams loads that file back from.
		/// </summary>
		public static string GenerateCmdLine(CTaskInfo ti)
		{
			string str = "-xmlcfg=" + ti.Profile;
			string str1 = XmlUtility.Obj2XmlStr<CTaskInfo>(ti);
			// File.WriteAllText replaces any earlier profile at this path.
			string taskinfoFilePath = HelperFunc.GetTaskinfoFilePath(ti);
			File.WriteAllText(taskinfoFilePath, str1);
			return str;
		}

		/// <summary>
		/// Without "-xmlcfg" the string is split on commas and passed to the list overload, whose
		/// success flag is dropped here and whose parse exceptions are not caught.
		/// </summary>
		public static void ParseParams(string strParams, CTaskInfo ti)
		{
			if (!strParams.Contains("-xmlcfg"))
			{
				ParseParams(strParams.Split(",".ToCharArray()), ti);
				return;
			}
			try
			{
				// Skips "-xmlcfg" plus one separator character: "-xmlcfg=abc" yields "abc", which
				// resolves to "abc.discovery_iut.profile" under the data path.
				var str = strParams.Substring(strParams.IndexOf("-xmlcfg") + "-xmlcfg".Length + 1).Trim();
				var str1 = Path.Combine(SharedFuncs.GetDataPath(), str + ".discovery_iut.profile");
				// A missing file is only traced, and ti keeps its current values.
				if (!File.Exists(str1))
				{
					System.Diagnostics.Trace.TraceError("path to config file " + str1 + " not specified");
					return;
				}
				var cTaskInfo = CTaskInfo.LoadTaskInfo(str1);
				CopyCTaskInfoFieldsFrom(ti, cTaskInfo);
				ti.AccountInfo = ConfigurationHelper.GetCredentialsFromLegacyRoot(ti.moGuid);
			}
			catch (Exception exception)
			{
				Trace.TraceError(string.Format("Exception occurred during parsing parameters :{0}", exception));
			}
		}

		/// <summary>
		/// Fields are assigned one by one, so a field added to CTaskInfo is not carried over unless
		/// it is listed here. The lists are assigned by reference, so the two objects then share
		/// them. AccountInfo is not copied; callers set it afterwards.
		/// </summary>
		private static void CopyCTaskInfoFieldsFrom(CTaskInfo to, CTaskInfo from)
		{
			to.bDeleteAccts = from.bDeleteAccts;
			to.bDisableAccount = from.bDisableAccount;
			to.bFilterByAccountName = from.bFilterByAccountName;
			to.bFilterByOU = from.bFilterByOU;
			to.bIncludeCompAccts = from.bIncludeCompAccts;
			to.bIncludeUserAccts = from.bIncludeUserAccts;
			to.bIsOU = from.bIsOU;
			to.bMoveToOU = from.bMoveToOU;
			to.bPasswAccts = from.bPasswAccts;
			to.bSendNotifyManags = from.bSendNotifyManags;
			to.bTaskScgeduled = from.bTaskScgeduled;
			to.bTopmost = from.bTopmost;
			to.lstAdminAddrs = from.lstAdminAddrs;
			to.lstOUs = from.lstOUs;
			to.lstUsersWildcards = from.lstUsersWildcards;
			to.nDayExpPeriodDeleteAccts = from.nDayExpPeriodDeleteAccts;
			to.nDayExpPeriodDisableAccts = from.nDayExpPeriodDisableAccts;
			to.nDayExpPeriodPasswAccts = from.nDayExpPeriodPasswAccts;
			to.nDayExpPeriodMoveTo = from.nDayExpPeriodMoveTo;
			to.nDayExpPeriodSendToManags = from.nDayExpPeriodSendToManags;
			to.nDayExpPreiodNotify = from.nDayExpPreiodNotify;
			to.nSmtpPort = from.nSmtpPort;
			to.strDomainName = from.strDomainName;
			to.strOU = from.strOU;
			to.strSmtpPass = from.strSmtpPass;
			to.strSmtpServer = from.strSmtpServer;
			to.strSmtpUser = from.strSmtpUser;
			to.strUserName = from.strUserName;
			to.strUserPassword = from.strUserPassword;
			to.bUseAuth = from.bUseAuth;
			to.bUseSSL = from.bUseSSL;
			to.bUseSSLImplicit = from.bUseSSLImplicit;
			to.bIsLocalMachine = from.bIsLocalMachine;
			to.DeleteTree = from.DeleteTree;
			to.OnceNotifyManager = from.OnceNotifyManager;
			to.IsUseCSV = from.IsUseCSV;
			to.moGuid = from.moGuid;
			to.templateFolder = from.templateFolder;
			to.MPName = from.MPName;
			to.Profile = from.Profile;
		}

		/// <summary>
		/// Stops at the first bad entry and returns false, but fields set by earlier entries stay
		/// set. An -xmlcfg entry ends the loop whether or not its file exists, so later entries are
		/// ignored, and a missing file still returns true.
		/// </summary>
		public static bool ParseParams(IEnumerable<string> arrParams, CTaskInfo ti)
		{
			bool res = true;
			foreach (var strParam in arrParams)
			{
				if (strParam.Contains("-xmlcfg"))
				{
					try
					{
						var cf_path = strParam.Substring(strParam.IndexOf("-xmlcfg") + "-xmlcfg".Length + 1).Trim();
						var fullFileDName = Path.Combine(SharedFuncs.GetDataPath(), cf_path + ".discovery_iut.profile");

						if (File.Exists(fullFileDName))
						{
							var cTaskInfo = CTaskInfo.LoadTaskInfo(fullFileDName);
							CopyCTaskInfoFieldsFrom(ti, cTaskInfo);
							ti.AccountInfo = ConfigurationHelper.GetCredentialsFromLegacyRoot(ti.moGuid);
						}
						else
						{
							System.Diagnostics.Trace.TraceError("path to config file " + fullFileDName + " not specified");
						}
						break;

					}
					catch (Exception exp)
					{
						Trace.TraceError("Exception occurred in ParseParams(IEnumerable<string> arrParams, CTaskInfo ti) :" + exp);
						res = false;
						break;
					}
				}
				else
				{

					// An empty entry passes this check but then fails the '=' test below.
					if (strParam.Length > 0 && strParam[0] != '-')
					{
						res = false;
						break;
					}

					int pos = strParam.IndexOf('=');

					if (pos == -1 || pos == 0)
					{
						res = false;
						break;
					}

					// The key sits between the leading '-' and the first '=': "-port=587" has pos
					// 5, giving key "port" and value "587"; "-port=" gives an empty value.
					var key = strParam.Substring(1, pos - 1);

					var val = string.Empty;
					if ((strParam.Length - pos - 1) > 0)
						val = strParam.Substring(pos + 1, strParam.Length - pos - 1);


					res = TryToParseKeyVal(key, val, ti);

					if (!res)
						break;
				}
			}

			return res;
		}

		/// <summary>
		/// Returns false only for an unknown key. A malformed number or boolean makes int.Parse or
		/// bool.Parse throw, and this method does not catch it.
		/// </summary>
		private static bool TryToParseKeyVal(string key, string val, CTaskInfo ti)
		{
			bool res = true;

			switch (key)
			{
				case "domain":
				{
					ti.strDomainName = val;
					break;
				}
				case "server":
				case "smtpserver":
				{
					ti.strSmtpServer = val;
					break;
				}
				case "port":
				case "smtpport":
				{
					ti.nSmtpPort = int.Parse(val);
					break;
				}
				case "login":
				case "smtplogin":
				{
					ti.strSmtpUser = val;
					break;
				}
				case "pass":
				case "smtppass":
				{
					ti.strSmtpPass = val;
					break;
				}
				case "addr":
				case "addresses":
				{
					// Both separators are accepted: "a;b,c" becomes three addresses.
					val = val.Replace(';', ',');
					ti.lstAdminAddrs = new List<string>(val.Split(",".ToCharArray()));
					break;
				}
				case "namefilter":
				{
					ti.bFilterByAccountName = bool.Parse(val);
					break;
				}
				case "nameswc":
				{
					ti.lstUsersWildcards = new List<string>(val.Split(",".ToCharArray()));
					break;
				}
				case "daystonotify":
				{
					ti.nDayExpPreiodNotify = int.Parse(val);
					break;
				}
				case "disable":
				{
					// Because of short-circuiting, when MbFullVersion is false the flag becomes
					// false and bool.Parse never runs, so a malformed value does not throw here.
					ti.bDisableAccount = Globals.MbFullVersion && bool.Parse(val);
					break;
				}
				case "compaccts":
				{
					ti.bIncludeCompAccts = Globals.MbFullVersion && bool.Parse(val);
					break;
				}
				case "useraccts":
				{
					ti.bIncludeUserAccts = bool.Parse(val);
					break;
				}
				case "notifymgrs":
				{
					ti.bSendNotifyManags = Globals.MbFullVersion && bool.Parse(val);
					break;
				}
				case "passw":
				{
					ti.bPasswAccts = Globals.MbFullVersion && bool.Parse(val);
					break;
				}
				case "delete":
				{
					ti.bDeleteAccts = Globals.MbFullVersion && bool.Parse(val);
					break;
				}
				case "daysnotifymgrs":
				{
					ti.nDayExpPeriodSendToManags = int.Parse(val);
					break;
				}
				case "dayspassw":
				{
					ti.nDayExpPeriodPasswAccts = int.Parse(val);
					break;
				}
				case "daysdelete":
				{
					ti.nDayExpPeriodDeleteAccts = int.Parse(val);
					break;
				}
				case "daysdisable":
				{
					ti.nDayExpPeriodDisableAccts = int.Parse(val);
					break;
				}
				case "ou":
				{
					ti.strOU = HttpUtility.UrlDecode(val);
					break;
				}
				case "movetoou":
				{
					ti.bMoveToOU = Globals.MbFullVersion && bool.Parse(val);
					break;
				}
				case "daysmove":
				{
					ti.nDayExpPeriodMoveTo = int.Parse(val);
					break;
				}
				case "isou":
				{
					ti.bIsOU = bool.Parse(val);
					break;
				}
				case "filterbyou":
				{
					// Unlike the flags above, filterbyou and lstou leave the current value
					// unchanged when MbFullVersion is false.
					if (Globals.MbFullVersion)
						ti.bFilterByOU = bool.Parse(val);
					break;
				}
				case "lstou":
				{
					if ((Globals.MbFullVersion))
					{
						// The value is URL-decoded before splitting, so commas inside an OU name
						// have to stay encoded; an empty value splits into one empty entry, which
						// is then cleared to give an empty list.
						ti.lstOUs = new List<string>(HttpUtility.UrlDecode(val).Split(",".ToCharArray()));
						if (ti.lstOUs.Count == 1 && string.IsNullOrEmpty(ti.lstOUs[0].ToString()))
							ti.lstOUs.Clear();
					}
					break;
				}
				case "useauth":
				{
					ti.bUseAuth = bool.Parse(val);
					break;
				}
				case "usessl":
				{
					ti.bUseSSL = bool.Parse(val);
					break;
				}
				case "usesslimplicit":
				{
					ti.bUseSSLImplicit = bool.Parse(val);
					break;
				}
				case "user":
				{
					ti.strUserName = val;
					break;
				}
				case "password":
				{
					// Uses the same decoding as the strCrptedPwd setter, while pass and smtppass
					// are stored as given.
					ti.strUserPassword = AD_Utils.DecodeString(val);
					break;
				}
				default:
				{
					res = false;
					break;
				}
			}

			return res;
		}			
	}
}

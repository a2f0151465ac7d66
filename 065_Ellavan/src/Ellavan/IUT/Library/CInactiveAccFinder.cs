/*
 * Finds inactive Active Directory accounts by reading user and computer objects from each domain
 * controller of a domain, keeping per account name the latest logon time seen. It also offers
 * per-account actions: disable, delete, random password, move to an OU. The six-argument
 * CollectUsers stores the task, progress bar and template, loads exclusion lists, builds and
 * queues the DC list, and starts one worker per processor. Workers run ExploreDC through
 * ThreadProc, passing entries to checkResultEntry and merging them into htUsers under a lock;
 * failed DCs go to _lstFailedDc. After all workers join, accounts past the task's threshold are
 * copied to the caller's list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.DirectoryServices;
using System.DirectoryServices.Protocols;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Threading;

using Ellavan.IUT.Library.Extensions;
using Ellavan.IUT.Library.Factories;
using Ellavan.PEA.Library.Factories;
using ImpersonationContext = ELMLib.Impersonation.ImpersonationContext;

using Microsoft.Win32;
using PrivaLio;

namespace Ellavan.IUT.Library
{
	/// <summary>
	/// Holds per-run state shared by the worker threads (queue, account table, failure list, cached
	/// filter and property lists), so one instance should run one collection at a time. The
	/// impersonation context built in the constructor is released by Dispose.
	/// </summary>
	public class CInactiveAccFinder : IDisposable
    {
        #region FIELDS
        public int DCThreadFinished = 0;
        public int DCUsersCount = 0;
        private CTaskInfo mTaskInfo;
		private string _originalDomainName;
		/// <summary>
		/// Static, so it is shared by every instance; CollectUsers resets it to zero and ExploreDC
		/// adds one per accepted entry to drive the progress bar.
		/// </summary>
		public static int iUsers = 0;
        /// <summary>
        /// Number of DCs left after exclusion, used by ExploreDC as the divisor for the per-DC
        /// average shown in the progress text.
        /// </summary>
        private int _dcCount = 0;
        public int DCCountsRegKey = 0;
        /// <summary>
        /// Set by CheckCancellation; when it is true and a progress bar exists, ExploreDC returns
        /// right after its search instead of walking the results.
        /// </summary>
        public bool DownAllThreads = false;
		public bool StartFlag = false;
        /// <summary>
        /// Set by ExSelectDCs; while it stays false and the task filters by OU, checkResultEntry
        /// and _GetListOU apply the included-OU filter.
        /// </summary>
        public bool CheckingOUflg = false;
        public bool FullVersion = false;
		/// <summary>
		/// Loaded from the DFSValue registry setting; when true, computer accounts take their
		/// manager from managedBy, otherwise they get "&lt;Not defined&gt;".
		/// </summary>
		private bool _isDfs = false;
		private bool bCanceled = false;
        /// <summary>
        /// When true, DeleteAccount falls back to deleting the whole subtree if removing the object
        /// from its parent fails.
        /// </summary>
        private bool bDeleteTree = false;
        public PrivaLio.ProgressBarF pbar;
		private LogonCredentials _credentials;
		private ImpersonationContext _impersonationContext;
        private AccessToken _accessToken;
        /// <summary>
        /// Cache for GetCustomProperties; CollectUsers resets it so a new report template takes
        /// effect.
        /// </summary>
        private string[] _lstTmpPropsToRead;
        /// <summary>
        /// Cache for _GetListOU. Unlike the filter and property caches, CollectUsers does not reset
        /// it, so it is built once per instance.
        /// </summary>
        private Hashtable _includedOus;
        /// <summary>
        /// Cache for the LDAP filter built by GetUsersToLoad; reset at the start of each
        /// CollectUsers run.
        /// </summary>
        private string _AD_Path;
        private bool disposed = false;
        /// <summary>
        /// DC names waiting to be searched; CollectUsers fills it before the workers start and
        /// ThreadProc dequeues under a lock on the queue itself.
        /// </summary>
        private Queue<string> mhtHostsQueue = new Queue<string>();
		#endregion

        /// <summary>
        /// The impersonation context is built here only, so assigning Credentials later does not
        /// change which identity is impersonated. With null credentials, or when no token is
        /// obtained, the context is null.
        /// </summary>
        public CInactiveAccFinder(LogonCredentials credentials)
        {
            _credentials = credentials;
            _impersonationContext = SetImpersonatedCredentials();
        }

		#region PROPERTIES
        public bool isCanceled
        {
            get
            {
                return this.bCanceled;
            }
            set
            {
                this.bCanceled = value;
            }
        }
        public bool DeleteTree
        {
            get
            {
                return this.bDeleteTree;
            }
            set
            {
                this.bDeleteTree = value;
            }
        }
        public LogonCredentials Credentials
        {
            get
            {
                return this._credentials;
            }
            set
            {
                this._credentials = value;
            }
        }
        #endregion

        /// <summary>
        /// Fills _accessToken through GetImpersonatedCredentials and wraps it in an
        /// ImpersonationContext; returns null when no token could be obtained.
        /// </summary>
        private ImpersonationContext SetImpersonatedCredentials()
        {
            this.GetImpersonatedCredentials();
            if (this._accessToken != null)
                return new ImpersonationContext(this._accessToken);
            else
                return null;
        }
        private void GetImpersonatedCredentials()
        {
            // A token is requested at most once per instance, and only when credentials were
            // supplied.
            if (this._accessToken == null && this._credentials != null)
            {
                this._accessToken = new UserImpersonator(this._credentials.UserName, this._credentials.Password).GetResult();
            }
        }
        /// <summary>
        /// Rebuilds arrayDCsCorrect from arrayDCs, dropping entries that start with '*' and empty
        /// entries. For example ["DC1", "*DC2", ""] becomes ["DC1"]. The output list is cleared
        /// first, so any earlier content is lost.
        /// </summary>
        private void CorrectIncludeFromOUlst(List<string> arrayDCs, List<string> arrayDCsCorrect)
        {
            string reval;

            arrayDCsCorrect.Clear();

            foreach (string object1 in arrayDCs)
            {
                reval = object1;

                if (reval.StartsWith("*"))
                    continue;

                if (!string.IsNullOrEmpty(reval))
                {
                    string str = reval + " {%L%}";
                    Trace.WriteLine(str);
                    arrayDCsCorrect.Add(reval);
                }
            }
        }

        /// <summary>
        /// Replaces ExclDc with the lines of a file under the product data folder, creating an
        /// empty file first if it is missing so the read cannot fail on a missing path.
        /// </summary>
        public void DownloadFileToList(List<string> ExclDc, string fileName)
        {
            ExclDc.Clear();
            var fullExcludedFilePath = Path.Combine(Globals.ProductDataPath, fileName);
            if (!File.Exists(fullExcludedFilePath))
            {
                File.CreateText(fullExcludedFilePath).Close();
            }

            FileStream fsrAuditArchive = new FileStream(fullExcludedFilePath, FileMode.Open, FileAccess.Read);
            var taskInfo = fileName + " file opened";
            StreamReader stream;
            Trace.TraceInformation(taskInfo);
            stream = new StreamReader(fsrAuditArchive);
            string line;
            do
            {
                line = stream.ReadLine();
                if (line != null)
                {
                    line = line.Trim();
                    // Lines are trimmed before testing, so "  # note" is treated as a comment and
                    // skipped, and " host1 " is stored as "host1".
                    if (!string.IsNullOrEmpty(line) && line[0] != '#')
                    {
                        ExclDc.Add(line);
                        Trace.TraceInformation(string.Format(@"EXCLUDING:: {0}", line));
                    }
                }
            } while (line != null);
            stream.Close();
        }

        /// <summary>
        /// Entry point that sets the fields the two-argument overload relies on (task, version
        /// flag, template, progress bar). The other overload reads mTaskInfo directly, so this one
        /// must be called first.
        /// </summary>
        public bool CollectUsers(PrivaLio.ProgressBarF pBar, CTaskInfo ti, ArrayList lstUsers, ArrayList lstFailedDC, bool lclFullVersion, string reportTemplate)
        {
            FullVersion = lclFullVersion;
            this._reportTemplate = reportTemplate;
            pbar = pBar;
            mTaskInfo = ti;

            return this.CollectUsers(lstUsers, lstFailedDC);
        }
		#region collection routines
		/// <summary>
		/// Last error message set by collection and by the account actions; callers read it after a
		/// false return.
		/// </summary>
		public string sLastError = string.Empty;
		private string _domainDomain = string.Empty;
		private string _domainDC = string.Empty;
		public bool LogWrite = true;
		private string _reportTemplate = string.Empty;
		/// <summary>
		/// sAMAccountName wildcard patterns; checkResultEntry rejects an account on the first
		/// pattern it matches. Filled from a file in the full version or from a fixed list
		/// otherwise.
		/// </summary>
		private List<string> _lstExcludedAccounts = new List<string>() { };
		/// <summary>
		/// Host names that ExSelectDCs removes from the DC list; _CreateNeededFiles stores them
		/// uppercased so comparisons with uppercased DC names match.
		/// </summary>
		private List<string> _lstExcludedHosts = new List<string>() { };
		/// <summary>
		/// Path wildcard patterns; in CollectUsers an account whose Path matches any of them is
		/// left out of the result list entirely.
		/// </summary>
		private List<string> _includedOuUsers = new List<string>() { };
		/// <summary>
		/// DCs or domains that failed during the run; written by worker threads and _GetListOU
		/// under a lock on the list, then copied to the caller's list.
		/// </summary>
		private List<Ellavan.IUT.Library.ADInactUserTracker.SFailedDCInfo> _lstFailedDc = new List<Ellavan.IUT.Library.ADInactUserTracker.SFailedDCInfo> { };
		/// <summary>
		/// Accounts merged from all DCs, keyed by account name. Worker threads read and write it
		/// under lock (htUsers), and CollectUsers clears it after filtering.
		/// </summary>
		public System.Collections.Hashtable htUsers = new System.Collections.Hashtable();
		/// <summary>
		/// Defaults that LoadSettingsFromRegistry overwrites from the registry at the start of each
		/// run.
		/// </summary>
		public int nSearchTimeout = 1200;
		public int pageSize = 1000;

        /// <summary>
        /// Worker loop run by each collection thread: keeps taking DCs until the queue is drained
        /// or the run is canceled. Cancellation stops new DCs from being taken; a DC already being
        /// explored finishes through ExploreDC's own checks.
        /// </summary>
        void CheckQueues()
        {
            while (mhtHostsQueue.Count > 0)
            {
                if (isCanceled)
                {
                    break;
                }
                ThreadProc();
            }
        }

        void ThreadProc()
        {
            // The count is re-checked inside the lock because another worker may have taken the
            // last DC since CheckQueues looked; dcName then stays null and nothing is done.
            string dcName = null;
            lock (mhtHostsQueue)
            {
                if (mhtHostsQueue.Count > 0)
                {
                    dcName = mhtHostsQueue.Dequeue();
                }
            }
            if (null != dcName)
            {
                // Default limit of six hours per DC. A registry value replaces it and is read as
                // seconds, so a stored 3600 gives one hour; an unreadable value keeps the default
                // and only logs a warning.
                TimeSpan mDCHandleThreadTimeOut = TimeSpan.FromHours(6);
                try
                {
                    object temp = HelperFunc.GetRegistryValue("IUT\\DomainThreadTimeOutMs");
                    if (temp != null)
                    {
                        mDCHandleThreadTimeOut = TimeSpan.FromSeconds(Convert.ToInt32(temp));
                    }
                }
                catch (Exception exc)
                {
                    Trace.TraceWarning("IUT\\DomainThreadTimeOutMs registry key read error: {0}", exc);
                }
                try
                {
                    // The tracker gets the same limit in milliseconds so ExploreDC can stop
                    // walking results and stop inserting accounts once it expires.
                    TimeoutTracker tt = new TimeoutTracker((int)mDCHandleThreadTimeOut.TotalMilliseconds);
                    tt.Start();
                    ActionRunner.bj(() => ExploreDC(dcName, tt), mDCHandleThreadTimeOut);
                }
                catch (TimeoutException)
                {
                    Trace.TraceError("\tDC {0} handle thread is timed out. (Probably we have read one log from this source several times)",
                        dcName);
                }
            }
        }

        /// <summary>
        /// Runs a full collection into lstUsers and lstFailedDC and returns false on any failure,
        /// with the message in sLastError. Resetting _AD_Path and _lstTmpPropsToRead makes the
        /// filter and property list follow the current task and template.
        /// </summary>
        public bool CollectUsers(ArrayList lstUsers, ArrayList lstFailedDC)
        {
            _AD_Path = null;
            _lstTmpPropsToRead = null;

            if (pbar != null)
            {
			    pbar.ShowTitle("Checking data for account creation date");

			    pbar.ShowProgress(0, string.Empty);
		    }

            _CreateNeededFiles();

			try
			{
				_originalDomainName = mTaskInfo.strDomainName;

				// When the domain name contains the looked-up marker, only the text before it is
				// used as the domain, and if OU filtering was off, the full original string
				// becomes the only OU to filter by. This changes mTaskInfo itself, so the caller
				// sees the shortened name.
				if (mTaskInfo.strDomainName.Contains(ResourceStrings.Lookup(1475265826)))
				{
					mTaskInfo.strDomainName = mTaskInfo.strDomainName.Substring(0, mTaskInfo.strDomainName.IndexOf(ResourceStrings.Lookup(1475265826)));

					if (!mTaskInfo.bFilterByOU)
					{
						mTaskInfo.bFilterByOU = true;

						mTaskInfo.lstOUs = new List<string>();

						mTaskInfo.lstOUs.Add(_originalDomainName);
					}
				}

				PrivaLio.AD_Utils.GetDomainParameters(mTaskInfo.strDomainName, ref _domainDC, ref _domainDomain);

				List<string> arrayDCs = new List<string>();

				Trace.TraceInformation(string.Format(ResourceStrings.Lookup(1475265834), _domainDC));

				// Fills arrayDCs with the domain's controllers; ExSelectDCs then removes excluded
				// hosts and may throw when none remain, which the outer catch turns into a false
				// return.
				PrivaLio.AD_Utils.GetDCList_Reliable(_domainDC, _domainDomain, arrayDCs);

				this.TraceDCs(arrayDCs);

				Trace.TraceInformation(string.Format(@"EXCLUDING :: {0} hosts will be checked", arrayDCs.Count));

				this.ExSelectDCs(arrayDCs);

                int arrayDCsCount = arrayDCs.Count;

				LoadSettingsFromRegistry();

				DirectoryEntry directoryEntry = null;

				// Binding to the domain root here acts as a connectivity check before any threads
				// start; a failure returns false with the error in sLastError.
				try
				{
				    directoryEntry = LdapFactory.GetDirectoryEntry("LDAP://" + _domainDC);
				}
				catch (Exception ex1)
				{
					sLastError = ex1.Message + ex1.InnerException?.ToString();

					Trace.TraceError("SearchByOU" + _domainDC + " EXCEPTION: " + sLastError);

                    if (directoryEntry != null)
                        directoryEntry.Close();

					return false;
				}

				Trace.TraceInformation("Collect users::       Filter By OU Flag -> {0}      Filter By Name Flag -> {1}",
                    mTaskInfo.bIncludeUserAccts, mTaskInfo.bIncludeCompAccts);

                // With neither user nor computer accounts requested, no search runs and the method
                // falls through to the final return true, leaving lstUsers unchanged.
                if (mTaskInfo.bIncludeUserAccts || mTaskInfo.bIncludeCompAccts)
                {
                    Trace.TraceInformation(@"EXCLUDING NEW SEARCH");

					if (pbar != null)
                    {
                        pbar.min = 0;

                        pbar.current = 0;

					    pbar.ShowProgress(pbar.current, "User Accounts");
                    }

                    // The maximum is set to int.MaxValue because the total number of accounts is
                    // unknown before the searches finish.
                    if (pbar != null)
					    pbar.max = int.MaxValue;

					foreach (string strDC in arrayDCs)
					{
						mhtHostsQueue.Enqueue(strDC);
					}

                    iUsers = 0;

					_dcCount = arrayDCsCount;

					Trace.TraceInformation(@"EXCLUDING:: Start search for Users accounts. Count of DC = " + arrayDCsCount);

                    // One background thread per processor shares the DC queue, so with 8
                    // processors and 3 DCs only 3 threads find work and the rest exit at once.
                    // Join blocks until every thread ends, so htUsers is complete before filtering
                    // starts.
                    var threads = new List<Thread>(Environment.ProcessorCount);
                    for (int i = 0; i < Environment.ProcessorCount; i++)
                    {
                        threads.Add(new Thread(CheckQueues));
                        threads[i].IsBackground = true;
                        threads[i].Start();
                    }
                    foreach (Thread thr in threads)
                    {
                        thr.Join();
                    }

					StartFlag = false;

					#region FILL ARRAYLIST lstUsers

					if (_lstFailedDc.Count > 0)
					{
						Trace.TraceInformation(@"EXCLUDING:: Count of Failed DC = " + _lstFailedDc.Count);

						foreach (Ellavan.IUT.Library.ADInactUserTracker.SFailedDCInfo fdcinfo in _lstFailedDc)
						{
							lstFailedDC.Add(fdcinfo);
						}
					}

					Trace.TraceInformation(@"EXCLUDING:: Count of Users: in when need to notify = " + mTaskInfo.nDayExpPreiodNotify);
					Trace.TraceInformation(@"EXCLUDING:: Count of Users to be filtered = " + htUsers.Count);

					// CheckCancellation throws when canceled, which the outer catch turns into a
					// false return, so a canceled run ends without a partial result.
					foreach(DictionaryEntry de in htUsers)
					{
						CheckCancellation();

						ADInactUserTracker.SUserInfo ui = (ADInactUserTracker.SUserInfo)htUsers[de.Key];

						Trace.TraceInformation(ui.sAMAccountName + "   " + ui.nlastLogon.ToString() + ui.whenCreated.ToString());

						// nlastLogon is a FILETIME; 0 converts to the year 1601, so a
						// never-logged-on account always shows a huge day count and is then judged
						// by its creation date instead.
						int nDayExpPreiod = GetDaysInActive(ui.nlastLogon);

						bool bSkipExcl = false;

						// A match here skips the account completely: it is neither checked against
						// the threshold nor added to lstUsers.
						foreach (string excUserInclOU in _includedOuUsers)
						{
							if (PrivaLio.AD_Utils.IsInWildcards(ui.Path, excUserInclOU))
							{
								Trace.WriteLine(string.Format(@"EXCLUDED :: IU ACCOUNTS:: {0} wiil be included by {1}", ui.sUsername, excUserInclOU));

                                bSkipExcl = true;

                                break;
							}
						}

                        if (bSkipExcl == false)
						{
							if (nDayExpPreiod >= mTaskInfo.nDayExpPreiodNotify)
							{
								// Example with a 90-day threshold: an account with no logon
								// created 30 days ago is left out, one created 120 days ago is
								// added, and one whose last logon was 100 days ago is added by the
								// else branch.
								if (ui.nlastLogon == 0)
								{
									int tt = GetDaysInActive(ui.whenCreated);
									Trace.TraceInformation(string.Format(ResourceStrings.Lookup(1475266371), tt));

									if (tt >= mTaskInfo.nDayExpPreiodNotify)
									{
										lstUsers.Add((ADInactUserTracker.SUserInfo)htUsers[de.Key]);
									}
								}
								else
								{
									lstUsers.Add((ADInactUserTracker.SUserInfo)htUsers[de.Key]);
									Trace.TraceInformation(string.Format(@"Trace Users: {0} wiil be added",
										 ui.sAMAccountName));
                                }
							}
							else
							{
								Trace.TraceInformation(string.Format(@" Trace Users:: {0} with {1} days of
                                                inactive will not be added, because {2} days is not reached",
										ui.sAMAccountName, nDayExpPreiod, mTaskInfo.nDayExpPreiodNotify));
							}
						}
					}

					// The table is cleared once it has been copied, so a later run on the same
					// instance starts empty.
					htUsers.Clear();

					#endregion

					Trace.TraceInformation(string.Format(@"Collecting completed. {0} users will be analyzed.", lstUsers.Count));

					Trace.TraceInformation(string.Empty);

					return true;
				}
			}
			catch(Exception exc)
			{
				sLastError = exc.Message;
				Trace.TraceError("CollectUsers::LDAP://Messages EXCEPTION: " + sLastError + "\n InnerException: " + exc.StackTrace);
				return false;
			}

			// Reached only when the search branch was skipped because neither account type was
			// requested.
			return true;
		}

        /// <summary>
        /// Reads page size, search timeout and the DFS switch from the product registry key. Each
        /// value is read on its own, so a value of the wrong type (the int cast throws) falls back
        /// to its default without affecting the others.
        /// </summary>
        private void LoadSettingsFromRegistry()
        {
            RegistryKey regInactKey = HelperFunc.GetProductRegistryKey();

			if (regInactKey != null)
            {
                try
                {
                    this.pageSize = (int)regInactKey.GetValue("PageSetting", 1000);
                }
                catch
                {
                    this.pageSize = 1000;
                }

				try
				{
					this.nSearchTimeout = (int)regInactKey.GetValue("TimeoutSetting", 1200);
				}
				catch
				{
					this.nSearchTimeout = 1200;
				}

				try
				{
					// Any non-zero DWORD turns the DFS behaviour on; a missing value reads as 0
					// and leaves it off.
					this._isDfs = ((int)regInactKey.GetValue("DFSValue", 0) != 0);
				}
				catch
				{
					this._isDfs = false;
				}
            }
			else
			{
				// this could just be a constant
				this.pageSize = 1000;
				this.nSearchTimeout = 1200;
				this._isDfs = false;
			}

			Trace.TraceInformation("pageSize: " + pageSize.ToString());
			Trace.TraceInformation("nSearchTimeout: " + nSearchTimeout.ToString());
			Trace.TraceInformation("IsDFS: " + this._isDfs.ToString());

            if (regInactKey != null)
                regInactKey.Close();
        }

		/// <summary>
		/// Only acts in the full version. It may set CheckingOUflg from the task's OU list, then
		/// removes DCs listed in _lstExcludedHosts from arrayDCs in place. With an empty exclusion
		/// list arrayDCs is left as it came.
		/// </summary>
		void ExSelectDCs(List<string> arrayDCs)
		{
			ArrayList excDCList = new ArrayList();

			if (this.FullVersion == true)
            {
                if (mTaskInfo.bFilterByOU == true)
                {
					Trace.WriteLine(string.Format(@"EXCLUDING:: Filtering by OU"));

					if (mTaskInfo.lstOUs.Count > 0)
					{
						int nLen = 0;
						if (!string.IsNullOrEmpty(_domainDC))
							nLen = _domainDC.Length;

						foreach(string sExDC in mTaskInfo.lstOUs)
						{
							// OU entries equal to the domain DC name, or whose length is not
							// exactly one more than that name, are skipped; only the remaining
							// entries set CheckingOUflg.
							if((sExDC.ToUpper() == _domainDC.ToUpper()) || (sExDC.Length != nLen+1))
								continue;

							if(sExDC.ToUpper() == string.Format(ResourceStrings.Lookup(1475264966), _domainDC.ToUpper()))
								CheckingOUflg = true;
							else
								CheckingOUflg = true;
						}
					}
				}

				if (_lstExcludedHosts.Count > 0)
                {
                    for (int idx = 0; idx < arrayDCs.Count; idx++)
                    {
                        string strDC = Convert.ToString(arrayDCs[idx]).ToUpper();

                        if (!_lstExcludedHosts.Contains(strDC))
                        {
							Trace.WriteLine(@"EXCLUDING:: " + arrayDCs[idx]);

							// A DC is kept only if neither its full uppercased name nor its short
							// name is excluded. Example with _domainDC "corp.local":
							// "dc1.corp.local" becomes "DC1.CORP.LOCAL", the suffix is found at
							// index 4, Remove(3, 11) leaves "DC1", and the DC is dropped if "DC1"
							// is listed.
							if (strDC.EndsWith(_domainDC.ToUpper()))
                            {
                                int idx2 = strDC.IndexOf(_domainDC.ToUpper());

                                if (idx2 != 0 || idx2 != (-1))
                                {
                                    string res = strDC.Remove(idx2 - 1, _domainDC.Length + 1);

                                    if (!_lstExcludedHosts.Contains(res.ToUpper()))
                                    {
                                        excDCList.Add(Convert.ToString(arrayDCs[idx]));
                                    }
                                }
                            }
                            else
                            {
                                // Names that do not end with the domain suffix are kept after the
                                // full-name check alone.
                                excDCList.Add(Convert.ToString(arrayDCs[idx]));
                            }
                        }
                        else
                        {
                            Trace.WriteLine(@"EXCLUDING:: host: " + arrayDCs[idx]);
                        }
                    }

                    // arrayDCs is refilled from the kept names so the caller's list reflects the
                    // exclusions.
                    arrayDCs.Clear();

                    foreach (string s in excDCList)
                    {
                        arrayDCs.Add(s);
                    }

                    // Excluding every controller is treated as an error; the exception is caught
                    // in CollectUsers, which returns false.
                    if (arrayDCs.Count == 0)
                        throw new Exception(LocalizedStrings.GetLocalizedString29());
                }
            }
		}

        /// <summary>
        /// Prepares the exclusion lists before any search. In the full version it ensures the three
        /// list files exist and loads them. Otherwise it appends a fixed set of built-in account
        /// patterns to _lstExcludedAccounts. Exceptions are only logged, so collection continues
        /// with whatever lists were loaded.
        /// </summary>
        private void _CreateNeededFiles()
        {
			string[] fileList = null;
            try
            {
                if (FullVersion == true)
                {
                    string[] fileList2 = new string[] { @"Excluded_OU_List.txt",
                                                        @"Excluded_Users_List.txt",
														@"IncludedOuUsers.txt",
														};

					fileList = fileList2;
                    try
                    {
                        string[] _wsfileList = fileList;
						// A failure to create the files is logged but does not stop loading,
						// because DownloadFileToList also creates a missing file.
						SharedFuncs.CheckOrCreateFiles(_wsfileList);
                    }
					catch (Exception ex)
					{
						string message = string.Format(@"Trace Users:: Exception while CheckOrCreateFiles  --  {0}", ex);
						Trace.TraceError(message);
					}

					DownloadFileToList(_lstExcludedAccounts, "Excluded_OU_List.txt");
                    DownloadFileToList(_lstExcludedHosts, @"Excluded_Users_List.txt");
                    DownloadFileToList(_includedOuUsers, @"IncludedOuUsers.txt");

					List<string> CorrArray = new List<string>();

                    // When entries starting with '*' were dropped, the counts differ and the host
                    // list is rebuilt from the filtered copy; otherwise the existing entries are
                    // only uppercased in place. Both paths leave every entry uppercased for the
                    // checks in ExSelectDCs.
                    this.CorrectIncludeFromOUlst(_lstExcludedHosts, CorrArray);

                    if (_lstExcludedHosts.Count != CorrArray.Count)
                    {
                        _lstExcludedHosts.Clear();

                        foreach (string s in CorrArray)
                        {
                            _lstExcludedHosts.Add(s.ToUpper());
                        }
                    }
                    else
                    {
                       for (int idx = 0; idx < _lstExcludedHosts.Count; idx++)
                        _lstExcludedHosts[idx] = _lstExcludedHosts[idx].ToString().ToUpper();
                    }
                }
                else
                {
                    // For Trial version should be allways excluded system accounts
                    _lstExcludedAccounts.Add(@"Administrator");
                    _lstExcludedAccounts.Add(@"IUSR_");
                    _lstExcludedAccounts.Add(@"TsInternetUser");
                    _lstExcludedAccounts.Add(@"DTSPackageUser");
                    _lstExcludedAccounts.Add(@"DefaultAccount");
                    _lstExcludedAccounts.Add(@"Guest");
                    _lstExcludedAccounts.Add(@"Healthmailbox*");
                    _lstExcludedAccounts.Add(@"krbtgt");
                    _lstExcludedAccounts.Add(@"SystemMailbox*");
                    _lstExcludedAccounts.Add(@"WDAGUtilityAccount");
                }
            }
            catch (Exception exc)
            {
				Trace.TraceError(string.Format("Exception::\nMessage=<{0}>\nTrace:\n{1}", exc.Message, exc.StackTrace));
            }
        }

        private void TraceDCs(IEnumerable arrayDCs)
        {
            foreach (string sDC in arrayDCs)
            {
                string str = ResourceStrings.Lookup(1475265207) + sDC;
                Trace.WriteLine(str);
            }
        }

        /// <summary>
        /// Sets DownAllThreads before throwing so workers still running see the stop signal; the
        /// ApplicationException is meant to unwind CollectUsers' filtering loop.
        /// </summary>
        private void CheckCancellation()
        {
            if (isCanceled)
            {
                DownAllThreads = true;
            }
            if (isCanceled)
            {
                throw new ApplicationException(ResourceStrings.Lookup(1475265190));
            }
        }

        /// <summary>
        /// Searches one DC from its default naming context, passes every entry through
        /// checkResultEntry and merges accepted accounts into htUsers. A failure in one entry is
        /// logged and the loop continues. A failure of the search itself records the DC in
        /// _lstFailedDc.
        /// </summary>
        void ExploreDC(string domainController, TimeoutTracker tt)
        {
            try
            {
				int nDCDepth = 0;
                string root = GetRoot(domainController);
                using (LightweightDirectorySearcher ldsDomain = new LightweightDirectorySearcher(domainController, root))
                {
                    ldsDomain.PageSize = 1000;
                    ldsDomain.Filter = GetUsersToLoad();

                    Trace.TraceInformation(ResourceStrings.Lookup(1475265106));

					ldsDomain.PropertiesToLoad = this.GetCustomProperties();

					Trace.TraceInformation(ResourceStrings.Lookup(1475265146));

					// GetRoot, FindAll and the searcher's construction can throw when the DC is
					// unreachable; that exception goes to the outer catch, which records the DC as
					// failed.
					SearchResults results = ldsDomain.FindAll();

                    if (pbar != null)
                        if (this.DownAllThreads)
                            return;

					// Calling _GetListOU here builds the shared OU cache before entries are
					// checked; its count is only logged at this point.
					Hashtable resHash = _GetListOU();
                    Trace.TraceInformation("_GetListOU() count = " + resHash.Keys.Count.ToString());

                    foreach (SearchResultEntry result in results)
                    {
                        try
                        {
                            if (isCanceled)
                            {
                                return;
                            }

                            // Once the DC's time limit has passed, the remaining entries are
                            // dropped and the accounts already merged are kept.
                            if (tt.IsExpired)
                            {
                                return;
                            }

							if (LogWrite)
								Trace.TraceInformation("EXCLUDING:: Checking!");

							ADInactUserTracker.SUserInfo ui = checkResultEntry(result, domainController);

							if (LogWrite)
								Trace.TraceInformation("EXCLUDING::Cheked!");

							if (ui != null)
							{
								iUsers += 1; nDCDepth += 1;

								// The progress bar is refreshed every 27 accepted accounts under a
								// lock on the bar. The text shows the average per DC, so 270
								// accounts across 3 DCs shows 90.
								if (pbar != null && iUsers % 27 == 0)
								{
									lock (pbar)
									{
										pbar.current = iUsers;

										if (mTaskInfo.bFilterByOU == true)
											pbar.ShowProgress(pbar.current, string.Format("Readed Accounts ({0})", pbar.current / _dcCount));
										else
											pbar.ShowProgress(pbar.current, string.Format("Readed Accounts ({0})", pbar.current / _dcCount));
									}
								}

								if (ui.sAMAccountName.Length > 0)
								{
									string nlastlogDate = DateTime.FromFileTime(ui.nlastLogon).ToShortDateString();
									string nDayExpPreiod = GetDaysInActive(ui.nlastLogon).ToString();
									// For a zero logon time the trace shows a placeholder instead
									// of the 1601 date that FromFileTime(0) would give.
									if (ui.nlastLogon == 0)
									{
										nlastlogDate = "LOGON IS UNAVAILABLE";
										nDayExpPreiod = string.Empty;
									}

									lock (htUsers)
									{
										// The first DC to report an account inserts it, unless the
										// time limit has already passed. A later report replaces
										// the stored entry only when its logon time is newer, so
										// the table holds the latest logon seen on any DC.
										if (!htUsers.Contains(ui.sAMAccountName))
										{
											if (!tt.IsExpired)
											{
												htUsers[ui.sAMAccountName] = ui;
												if (LogWrite)
													Trace.TraceInformation(string.Format("Trace Users ::     {0} - {1} [{2} days]",
																						 ui.sAMAccountName, nlastlogDate, nDayExpPreiod));
											}
										}
										else
										{
											ADInactUserTracker.SUserInfo UIhash = htUsers[ui.sAMAccountName] as ADInactUserTracker.SUserInfo;
											if (UIhash != null && UIhash.nlastLogon < ui.nlastLogon)
											{
												htUsers[ui.sAMAccountName] = ui;
												if (LogWrite)
													Trace.TraceInformation(string.Format("Trace Users:: {0}  {1} - {2}  replaced!!!",
														 domainController, ui.sAMAccountName, nlastlogDate));
											}
										}
									}
								}
							}
                        }
                        catch (Exception ecx)
                        {
                            Trace.TraceWarning(ResourceStrings.Lookup(1475265306) + ecx);
                        }
                    }
                }

                Trace.TraceInformation(ResourceStrings.Lookup(1475267782), nDCDepth);
            }
            catch (Exception exc)
            {
                // Any exception escaping the search marks the whole DC as failed with its message;
                // the lock is needed because several workers can fail at once.
                ADInactUserTracker.SFailedDCInfo fdc =
                    new ADInactUserTracker.SFailedDCInfo();

                fdc.sDCName = domainController;
                fdc.sError = exc.Message;

                Trace.TraceError("GetSearchResult:: Domain controller {0} is UNREACHABLE and will be excluded trace {1}!",
                         domainController, exc);

                lock (_lstFailedDc)
                {
                    _lstFailedDc.Add(fdc);
                }
            }
        }

		/// <summary>
		/// Turns one search entry into an SUserInfo, or returns null when the entry is rejected or
		/// its account is already in htUsers. Rejections include a non-person object, an entry
		/// outside the included OUs, a match in _lstExcludedAccounts, and any exception, which is
		/// logged.
		/// </summary>
		ADInactUserTracker.SUserInfo checkResultEntry(SearchResultEntry result, string domainController)
        {
            try
            {
                ADInactUserTracker.SUserInfo ret = new ADInactUserTracker.SUserInfo();

                ret.nlastLogon = 0;
                ret.Props = new Hashtable();

			    List<string> lstPropsLocalToLoad = new List<string>(GetCustomProperties());

                if (LogWrite)
                    Trace.TraceInformation("Trace Users:: Befor upper!!! ");

                string sUsername;
                try
                {
			        object sss;
			        // The lookup result is not checked, so an entry without sAMAccountName fails
			        // on ToString and the outer catch returns null.
			        DirectoryAttributeExtensions.TryGetValue(result.Attributes, "sAMAccountName", out sss);

                    sUsername = sss.ToString();
                    sUsername = sUsername.ToLower();

                    // The name is lowercased, then three characters are removed starting at the
                    // first occurrence of the looked-up text.
                    int idx = sUsername.IndexOf(ResourceStrings.Lookup(1475267679));
                    if (idx >= 0)
                    {
                        sUsername = sUsername.Remove(idx, 3);
                    }
                }
                catch (COMException comExc)
                {
                    // A COMException with this error code is rethrown as a plain Exception
                    // carrying its message; any other COMException and other exceptions are
                    // rethrown as they are. All of them end in the outer catch.
                    if (comExc.ErrorCode == -2147016646)
                        throw new Exception(comExc.Message);

                    Trace.TraceWarning(string.Format(ResourceStrings.Lookup(1475267649), comExc.Message, comExc.InnerException));
                    throw;
                }
                catch (Exception exc)
                {
                    Trace.TraceWarning(string.Format(ResourceStrings.Lookup(1475267649), exc.Message, exc.InnerException));
                    throw;
                }

                if (LogWrite)
                    Trace.TraceInformation(ResourceStrings.Lookup(1475267608));

                // Objects that carry objectClass but list neither organizationalPerson nor
                // inetOrgPerson are rejected; entries with no objectClass attribute pass this
                // check.
                if (result.Attributes.Contains("objectClass") &&
                    !CheckResEntryPropStringForValue(result.Attributes["objectClass"],
                             "organizationalPerson") &&
                    !CheckResEntryPropStringForValue(result.Attributes["objectClass"],
                    "inetOrgPerson"))
                    throw new Exception("Trace Users:: The object is not a person! Probably appropriated accounts under X500 schema!");

                if (LogWrite)
                    Trace.TraceInformation("Trace Users::customProps");

                object temp;
                // lastLogon is per DC while lastLogonTimestamp is replicated; whichever is larger
                // wins. For example, with lastLogon 0 on this DC and a non-zero timestamp,
                // nlastLogon becomes the timestamp.
                if (DirectoryAttributeExtensions.TryGetValue(result.Attributes, "lastLogon", out temp) && long.TryParse(temp.ToString(), out long parsedValue) && ret.nlastLogon < parsedValue)
                {
                    ret.nlastLogon = parsedValue;
					DateTime dt = DateTime.FromFileTime(parsedValue);
					string convdt = dt.ToShortDateString();

					if (LogWrite)
                        Trace.TraceInformation(string.Format("Trace Users::'{0}'::'{2}' >{2}< ({1})",
                        domainController, sUsername, convdt));
                }
                if (DirectoryAttributeExtensions.TryGetValue(result.Attributes, "lastLogonTimestamp", out temp) && long.TryParse(temp.ToString(), out long lastlongonTstamp) && ret.nlastLogon < lastlongonTstamp)
                {
                    ret.nlastLogon = lastlongonTstamp;
					DateTime dt1 = DateTime.FromFileTime(lastlongonTstamp);
					string convdt1 = dt1.ToShortDateString();

					if (LogWrite)
                        Trace.TraceInformation(string.Format("Trace Users::'{0}'::'{2}'>{2}< ({1})",
                        domainController, sUsername, convdt1));
                }

                lock (htUsers)
                {
                    // An account already collected only has its stored logon time raised if this
                    // DC reports a newer one, and null is returned so the caller does not count it
                    // again.
                    if (htUsers.Contains(sUsername))
                    {
                        if (((ADInactUserTracker.SUserInfo)((htUsers[sUsername]))).nlastLogon < ret.nlastLogon)
                        {
                            (htUsers[sUsername] as ADInactUserTracker.SUserInfo).nlastLogon = ret.nlastLogon;

							DateTime dt2 = DateTime.FromFileTime(ret.nlastLogon);
							string convdt2 = dt2.ToShortDateString();

							if (LogWrite)
                                Trace.TraceInformation(string.Format("Trace Users::'{0}'::{1}::{2}>{2}<",
                                domainController, sUsername, convdt2));
                        }

                        return null;
                    }
                }

                if (LogWrite)
                    Trace.TraceInformation("Trace Users::");

				ret.sUsername = sUsername;
                ret.Path = result.DistinguishedName;

                if (LogWrite)
                    Trace.TraceInformation("Trace Users::beforeifCheckingOUflg == false && mTaskInfo.bFilterByOU == true");

                if (CheckingOUflg == false && mTaskInfo.bFilterByOU == true)
                {
                    string path = ret.Path;

                    if (path.StartsWith(@"LDAP://", StringComparison.CurrentCultureIgnoreCase))
                        path = path.Remove(0, 7);
                    if (path.StartsWith(string.Format(ResourceStrings.Lookup(1475264966), domainController), StringComparison.CurrentCultureIgnoreCase))
                        path = path.Remove(0, domainController.Length + 1);
                    if (path.StartsWith(domainController, StringComparison.CurrentCultureIgnoreCase))
                        path = path.Remove(0, domainController.Length);

					path = path.ToLower();

					Hashtable resHash = _GetListOU();

                    if (resHash.Contains(path) == false)
                    {
						bool bSkipExcl = false;
                        foreach (DictionaryEntry de in resHash)
                        {
                            if (path.EndsWith(de.Key.ToString()))
                            {
                                bSkipExcl = true; break;
                            }
                        }

                        if (bSkipExcl == false)
                        {
                            return null;
                        }
                    }
                }

                ret.AccType = ADInactUserTracker.sAMAccountType.None;
                ret.bNDisable = false;
                ret.sError = string.Empty;
                ret.sDCName = domainController;
                ret.bNDeleteAccts = false;
                ret.bNPasswAccts = false;
                ret.bNSendNotifyToManags = false;
                ret.bNMoveToOU = false;
                ret.sErrorPassw = string.Empty;
                ret.sErrorDel = string.Empty;
                ret.sErrorMoveToOU = string.Empty;
                ret.newPassword = string.Empty;
                ret.sManagerName = "<Not defined>";

                ret.userOutReportInfo = string.Empty;
                ret.PasswordLastSet = 0;
                ret.Enabled = false;
                ret.Sid = string.Empty;

                if (ret.Props == null)
                    ret.Props = new Hashtable();

                if (LogWrite)
                    Trace.TraceInformation(string.Format(@"Trace Users:: Before upper!!! {0} - {1}",
                        domainController, ret.sUsername));

                if (LogWrite)
                    Trace.TraceInformation("Trace Users::!!!ctmpObj");

				// 805306368 is mapped to User and 805306369 to Computer. Any other value leaves
				// AccType at None and adds nothing to Props.
				if (DirectoryAttributeExtensions.TryGetValue(result.Attributes, "sAMAccountType", out temp))
                {
					string str = temp.ToString();

					if ("805306368" == str)
                    {
                        ret.AccType = ADInactUserTracker.sAMAccountType.User;
                        if(lstPropsLocalToLoad.Contains("sAMAccountType"))
                        {
                            ret.Props.Add("sAMAccountType", ADInactUserTracker.sAMAccountType.User.ToString());
                        }
                    }
                    else if ("805306369" == str)
                    {
                        ret.AccType = ADInactUserTracker.sAMAccountType.Computer;
                        if (lstPropsLocalToLoad.Contains("sAMAccountType"))
                        {
                            ret.Props.Add("sAMAccountType",
                                ADInactUserTracker.sAMAccountType.Computer.ToString());
                        }
                    }
                }
                else
                {
                    ret.AccType = ADInactUserTracker.sAMAccountType.None;
                    if (lstPropsLocalToLoad.Contains("sAMAccountType"))
                    {
                        ret.Props.Add("sAMAccountType",
                            ADInactUserTracker.sAMAccountType.None.ToString());
                    }
                }

                if (LogWrite)
                    Trace.TraceInformation("Trace User ACCOUNTS::1");

				if (DirectoryAttributeExtensions.TryGetValue(result.Attributes, "sAMAccountName", out temp))
                {
                    ret.sAMAccountName = temp.ToString();
                    if (lstPropsLocalToLoad.Contains("sAMAccountName"))
                    {
                        ret.Props.Add("sAMAccountName", temp.ToString());
                    }
                }
                else
                {
                    ret.sAMAccountName = string.Empty;
                    if (lstPropsLocalToLoad.Contains("sAMAccountName"))
                        ret.Props.Add("sAMAccountName", string.Empty);
                }

				bool SpAccountName = false;
                // The loop stops at the first matching pattern. A trial-version pattern such as
                // "Healthmailbox*" rejects every account whose name matches it.
                foreach (string strAttemptUsers in _lstExcludedAccounts)
                {
                    SpAccountName = PrivaLio.AD_Utils.IsInWildcards(ret.sAMAccountName, strAttemptUsers);
                    if (SpAccountName == true)
                    {
                        break;
                    }
                }

                if (SpAccountName == true)
                {
                    Trace.TraceInformation(string.Format("!!!Trace User ACCOUNTS::This account: {0} has BEEN REJECTED", ret.sUsername));
                    return null;
                }
                if (LogWrite)
                    Trace.TraceInformation(string.Format(@"Trace Users:: The account {0} was added to list of ANALYZED!!!! [{1}]",
                                                                         ret.sAMAccountName, domainController));

				if (DirectoryAttributeExtensions.TryGetValue(result.Attributes, "mail", out temp))
                {
                    ret.sEmail = temp.ToString();
                    if (lstPropsLocalToLoad.Contains("mail"))
                        ret.Props.Add("mail", temp.ToString());
                }
                else
                {
                    ret.sEmail = string.Empty;
                    if (lstPropsLocalToLoad.Contains("mail"))
                        ret.Props.Add("mail", string.Empty);
                }

                if (LogWrite)
                    Trace.TraceInformation(@"Trace Users:: ACCOUNTS::1.3");

				// An unparsable userAccountControl leaves nFlags unchanged and adds no property. A
				// missing one sets nFlags to 0, so the account counts as enabled further down.
				if (DirectoryAttributeExtensions.TryGetValue(result.Attributes, "userAccountControl", out temp))
                {
					int flag;
					if (Int32.TryParse(temp.ToString(), out flag))
					{
						ret.nFlags = flag;
						if (lstPropsLocalToLoad.Contains("userAccountControl"))
							ret.Props.Add("userAccountControl",
							Int32.Parse(temp.ToString()));
					}
                }
                else
                {
                    ret.nFlags = 0;
                    if (lstPropsLocalToLoad.Contains("userAccountControl"))
                        ret.Props.Add("userAccountControl", 0);
                }

				if (LogWrite)
                    Trace.TraceInformation(@"Trace Users:: ACCOUNTS::1.4");

				// whenCreated is read by position as yyyyMMddHHmmss, so "20230115083000.0Z" gives
				// 2023-01-15 08:30:00. Any suffix is ignored and the DateTime kind stays
				// unspecified; a parse error is only logged.
				if (DirectoryAttributeExtensions.TryGetValue(result.Attributes, "whenCreated", out temp))
                {
                    try
                    {
						var tmpdt = temp.ToString();
                        int year = int.Parse(tmpdt.Substring(0, 4));
                        int month = int.Parse(tmpdt.Substring(4, 2));
                        int day = int.Parse(tmpdt.Substring(6, 2));
                        int hour = int.Parse(tmpdt.Substring(8, 2));
                        int minute = int.Parse(tmpdt.Substring(10, 2));
                        int second = int.Parse(tmpdt.Substring(12, 2));
                        DateTime created = new DateTime(year, month, day, hour, minute, second);

						if (LogWrite)
                            Trace.TraceInformation(string.Format("Trace Users::{0}::{1}  {2}  !!! OK",
                                domainController, sUsername, created));

                        ret.whenCreated = created;

						if (lstPropsLocalToLoad.Contains("whenCreated"))
                            ret.Props.Add("whenCreated", created);
                    }
                    catch (Exception exc)
                    {
                        Trace.TraceWarning("Trace Users::!!  Whencreated ERROR = {0}", new object[] { exc });
                    }
                }
                else
                {
                    Trace.TraceWarning(string.Format(@"Trace Users::{0} {1} {2} has no whencreated attribute",
                         ret.sUsername, ret.sAMAccountName, ret.sDCName));
                    // A missing creation date is set to now, which makes GetDaysInActive return 0
                    // for it, so an account that has never logged on stays below any positive
                    // threshold.
                    ret.whenCreated = System.DateTime.Now;

					if (lstPropsLocalToLoad.Contains("whenCreated"))
                        ret.Props.Add("whenCreated", System.DateTime.Now);
                }

				if (LogWrite)
                    Trace.TraceInformation(@"ACCOUNTS::1.5");

				// Only users read manager. Computers read managedBy, and only when the DFS switch
				// is on. Both are stored under the "manager" key so report code finds one name.
				if (DirectoryAttributeExtensions.TryGetValue(result.Attributes, "sAMAccountType", out temp))
                {
                    string strTYPE = temp.ToString();

                    if ("805306368" == strTYPE)
                    {
						if (DirectoryAttributeExtensions.TryGetValue(result.Attributes, "manager", out temp))
                        {
                            ret.sManagerName = temp.ToString();
                            if (lstPropsLocalToLoad.Contains("manager"))
                                ret.Props.Add("manager", temp);
                        }
                        else
                        {
                            ret.sManagerName = "<Not defined>";
                            if (lstPropsLocalToLoad.Contains("manager"))
                                ret.Props.Add("manager", "<Not defined>");
                        }
                    }
                    else if ("805306369" == strTYPE)
                    {
                        if (_isDfs)
                        {
							if (DirectoryAttributeExtensions.TryGetValue(result.Attributes, "managedBy", out temp))
                            {
								ret.sManagerName = temp.ToString();
								if (lstPropsLocalToLoad.Contains("manager"))
                                    ret.Props.Add("manager", temp);
                            }
                            else
                            {
                                ret.sManagerName = "<Not defined>";
                                if (lstPropsLocalToLoad.Contains("manager"))
                                    ret.Props.Add("manager", "<Not defined>");
                            }
                        }
                        else
                        {
                            ret.sManagerName = "<Not defined>";
                            if (lstPropsLocalToLoad.Contains("manager"))
                                ret.Props.Add("manager", "<Not defined>");
                        }
                    }
				}

				if (LogWrite)
                    Trace.TraceInformation(@"ACCOUNTS::1.6");
                if (DirectoryAttributeExtensions.TryGetValue(result.Attributes, "pwdLastSet", out temp))
                {
					long flag;
					if (Int64.TryParse(temp.ToString(), out flag))
					{
						ret.PasswordLastSet = flag;
					}

					if (lstPropsLocalToLoad.Contains("pwdLastSet") && Int64.TryParse(temp.ToString(), out flag))
					{
						ret.Props.Add("pwdLastSet", flag);
					}
				}

				if (LogWrite)
                    Trace.TraceInformation(@"ACCOUNTS::1.7");

				// The binary SID is converted to its string form (S-1-5-...); an empty array is
				// skipped, and a conversion error is only logged.
				if (DirectoryAttributeExtensions.TryGetValue(result.Attributes, "objectSid", out temp))
                {
					byte[] outSid = temp as byte[];
					if (outSid != null)
					{
						try
						{
							if (outSid.Length != 0)
							{
								var sidBuf = new SecurityIdentifier(outSid, 0);
								ret.Sid = sidBuf.Value;
								if (lstPropsLocalToLoad.Contains("objectSid"))
								{
									ret.Props.Add("objectSid", sidBuf.Value);
								}
							}
						}
						catch (Exception exc)
						{
							Trace.TraceWarning("Trace Users:: objectSid = {0}", exc);
						}
					}
					else
						Trace.TraceWarning("Trace Users::IUSR_ objectSid == NULL");
				}

                // In the full version, each requested property not already filled is copied raw
                // from the entry. proxyAddresses and objectGUID are first tried as generalized
                // time; on any exception the value cast to string is stored instead.
                if (FullVersion == true)
                {
					if (LogWrite)
						Trace.TraceInformation("Trace Users:: 	if (FullVersion=true)");

					try
					{
						foreach (string strTmp in lstPropsLocalToLoad)
						{
							if (!string.IsNullOrEmpty(strTmp) && !ret.Props.Contains(strTmp) &&
								DirectoryAttributeExtensions.TryGetValue(result.Attributes, strTmp, out temp))
							{
								if (strTmp.Equals("proxyAddresses", StringComparison.OrdinalIgnoreCase) || strTmp.Equals("objectGUID", StringComparison.OrdinalIgnoreCase))
								{
									string sLocProp2 = temp as string;
									try
									{
										ret.Props[strTmp] = GetDateTimeFromADAttribute(sLocProp2);
										continue;
									}
									catch (Exception exc)
									{
										ret.Props[strTmp] = sLocProp2;

										Trace.TraceError("Trace Users :: CheckUserProperties error for user " + ret.sAMAccountName + " - " + exc);

										Trace.TraceError("Trace Users::SoapDateTimeConverter.Convert error:: str = " + sLocProp2);
										continue;
									}
								}
								ret.Props[strTmp] = temp;
							}
						}
					}
					catch (Exception exc)
					{
						Trace.TraceWarning("Trace Users::Error while getting additional user properties = {0}", new object[] { exc });
					}
				}

                // Bit 0x2 of userAccountControl marks a disabled account, so 512 gives Enabled
                // true and 514 leaves it false.
                if (!Convert.ToBoolean(ret.nFlags & 0x00000002))
                {
                    Trace.WriteLine(string.Format("Trace Users::Account {0} is enabled", sUsername));
                    ret.Enabled = true;	 // состояние учетной записи
				}

                return ret;
            }
            catch (Exception exc_)
            {
                Trace.TraceWarning(ResourceStrings.Lookup(1475267234) + exc_);
                return null;
            }
        }

		/// <summary>
		/// Parses an LDAP generalized time by position. "20240301123000.0Z" ends with Z and becomes
		/// 12:30:00 UTC. "20240301123000+0230" has the offset 230, so 2 hours and 30 minutes are
		/// subtracted, giving 10:00:00 with Local kind. An offset such as "+05", which is at most
		/// 100, is taken as whole hours.
		/// </summary>
		public static DateTime GetDateTimeFromADAttribute(string dateString)
        {
            DateTime dt;

            string year = dateString.Substring(0, 4);
            string month = dateString.Substring(4, 2);
            string day = dateString.Substring(6, 2);
            string hour = dateString.Substring(8, 2);
            string minute = dateString.Substring(10, 2);
            string second = dateString.Substring(12, 2);
            string timePart = dateString.Substring(14);

            dt = DateTime.Parse(string.Format("{0}-{1}-{2} {3}:{4}:{5}",
                new[] { year, month, day, hour, minute, second }));

            if (timePart.EndsWith("Z", StringComparison.OrdinalIgnoreCase))
            {
                dt = new DateTime(dt.Ticks, DateTimeKind.Utc);
            }
            else
            {
                var offsetValue = int.Parse(timePart.Substring(1));
                // A minus sign in the offset makes the adjustment positive and a plus sign makes
                // it negative.
                var multiplier = timePart.StartsWith("-") ? 1 : -1;
                if (offsetValue > 100)
                {
                    dt = dt.AddHours(multiplier * (offsetValue / 100));
                    dt = dt.AddMinutes(multiplier * (offsetValue % 100));
                }
                else
                {
                    dt = dt.AddHours(multiplier * offsetValue);
                }

                dt = new DateTime(dt.Ticks, DateTimeKind.Local);
            }

            return dt;
        }

		/// <summary>
		/// Treats each attribute value as raw bytes decoded as UTF-8 and compares it exactly and
		/// case-sensitively with val.
		/// </summary>
		bool CheckResEntryPropStringForValue(DirectoryAttribute da, string val)
        {
            var encoding = new UTF8Encoding();
            foreach (byte[] bytes in da)
            {
                if (encoding.GetString(bytes) == val)
                {
                    return true;
                }
            }
            return false;
        }

		/// <summary>
		/// Built once per run from the property names in the report template plus the required
		/// attributes from GetPropsFromFile. checkResultEntry calls it for every entry, so the
		/// cache avoids rebuilding the template each time.
		/// </summary>
		public string[] GetCustomProperties()
		{
            if (_lstTmpPropsToRead == null)
            {
                PrivaLio.ADInactUserTracker.CustomMailReportIUT cMailRep;
                string[] lstPropsToLoad = null;
                cMailRep = new PrivaLio.ADInactUserTracker.CustomMailReportIUT(_reportTemplate, FullVersion);
                if (cMailRep.PropNames != null)
                {
                    lstPropsToLoad = cMailRep.PropNames;
                }

                _lstTmpPropsToRead = this.GetPropsFromFile(lstPropsToLoad);
            }
            return _lstTmpPropsToRead;
		}

        /// <summary>
        /// Builds, once per instance, a table whose keys are the lowercased display names of the
        /// task's OUs; the values are unused. It stays empty unless this is the full version with
        /// OU filtering, CheckingOUflg false and at least one OU.
        /// </summary>
        private System.Collections.Hashtable _GetListOU()
        {
            if (_includedOus == null)
            {
                Hashtable ret = new Hashtable();

                if (FullVersion == true)
                {
                    if (CheckingOUflg == false && mTaskInfo.bFilterByOU == true && mTaskInfo.lstOUs.Count > 0)
                    {
						string DomainName = string.Empty;
						// The domain is the text before the first '/' in the first OU entry; if
						// that entry has no '/', no OU is translated and the table stays empty.
						int indx = mTaskInfo.lstOUs[0].IndexOf('/');

						if (indx != -1)
						{
							DomainName = mTaskInfo.lstOUs[0].Substring(0, indx);

							using (DirectoryNameTranslator isrch = new DirectoryNameTranslator(DomainName))
							{
							   foreach(string sInclOU in mTaskInfo.lstOUs)
							   {
								   try
								   {
									   string sOU = isrch.ConvertToDisplayName(sInclOU).ToLower();
									   if (string.IsNullOrEmpty(sOU) == false && !ret.Contains(sOU))
									   {
											ret[sOU] = null;
											Trace.TraceInformation(@"Included OU = " + sOU);
									   }
								   }
								   catch (Exception uex)
								   {
									   // An OU that cannot be translated is skipped and recorded
									   // as a failure under the domain name, so it appears among
									   // the failed DCs the caller receives.
									   Trace.TraceError("EXCEPTION while GetFullRealOu(sInclOU):" + " EXCEPTION: {0}", sInclOU, uex);

									   ADInactUserTracker.SFailedDCInfo fdc =
										   new ADInactUserTracker.SFailedDCInfo();

									   fdc.sError = uex.Message;
									   fdc.sDCName = DomainName;
									   lock (_lstFailedDc)
									   {
										   _lstFailedDc.Add(fdc);
									   }
								   }
							   }
						   }
						}
                    }
                }

				_includedOus = ret;
            }

			return _includedOus;
        }

		/// <summary>
		/// Builds the LDAP filter once per run and caches it in _AD_Path, which CollectUsers
		/// resets; every worker thread then reuses the same string.
		/// </summary>
		string GetUsersToLoad()
        {
			if (_AD_Path == null)
			{
				string retStr = string.Empty;

				int incl = mTaskInfo.lstUsersWildcards.Count;
                bool IncludeMachine = mTaskInfo.bIncludeCompAccts;
                bool IncludeUser = mTaskInfo.bIncludeUserAccts;
				bool IncludeUsersAndComp_byaccname = mTaskInfo.bFilterByAccountName;

				if (IncludeMachine && IncludeUser)
				{
					retStr = "(sAMAccountType=805306368)";
				}
				else
				{
					if (IncludeUser)
						retStr = "(sAMAccountType=805306369)";
					else
					{
						if (IncludeMachine)
						{
							retStr = "(sAMAccountType=805306370)";
						}
					}
				}

				if (incl > 0 && IncludeUsersAndComp_byaccname)
				{
					retStr += "(|";

					foreach (string sUsername in mTaskInfo.lstUsersWildcards)
					{
						retStr += string.Format("(sAMAccountName={0})", sUsername);
					}

					retStr += ")";
				}
				retStr += ")";

				_AD_Path = retStr;
				if(LogWrite)
					Trace.TraceInformation(string.Format("_AD_Path = {0}", retStr));
			}
			return _AD_Path;
		}

		/// <summary>
		/// Reads defaultNamingContext from the DC's RootDSE to get the base for searches, for
		/// example "DC=corp,DC=local". An unreachable DC makes this throw, and every caller handles
		/// that in its own catch.
		/// </summary>
		public string GetRoot(string domainController)
		{
			string root = "LDAP://";
			root += domainController + "/RootDSE";

			string retStr = LdapFactory.GetDirectoryEntry(root)
						                .Properties["defaultNamingContext"].Value.ToString();
			return retStr;
		}

        private string LoadDomain(string s)
        {
            StringBuilder strb = new StringBuilder();

			string[] partsarr = s.Split(ResourceStrings.Lookup(1475269884).ToCharArray());

            for(int i=1;i<partsarr.Length;i++)
            {
                strb.Append("DC=" + partsarr[i] + ",");
            }
            strb.Remove(strb.Length - 1, 1);

            return strb.ToString();
        }

        private string CreateOUsPath(string s)
        {
            string ret = string.Empty;

            if (LogWrite)
                Trace.TraceInformation("OU = " + s);

            int idx = s.IndexOf(ResourceStrings.Lookup(1475269884));

            if (idx >= 0)
            {
                ret = s.Remove(idx, s.Length - idx);
            }

            if (LogWrite)
                Trace.TraceInformation("Real Domain =" + ret);
            return ret;
        }

		/// <summary>
		/// Merges the template's property names with the required attributes, skipping empty names
		/// and duplicates while keeping the template's order first. The repeated "whenCreated"
		/// appears once in the result because of the Contains check.
		/// </summary>
		private string[] GetPropsFromFile(IEnumerable<string> lstPropsToLoad)
        {
			List<string> lstPropsLocalToLoad = new List<string>();

			if (lstPropsToLoad != null)
			{
				foreach (string sLocProp in lstPropsToLoad)
				{
					if (string.IsNullOrEmpty(sLocProp))
						continue;

					if (!lstPropsLocalToLoad.Contains(sLocProp))
						lstPropsLocalToLoad.Add(sLocProp);
				}
			}

			List<string> requiredProps = new List<string>(new string[] {
				"sAMAccountName",
				ResourceStrings.Lookup(1475269721),
				"objectClass",
				"distinguishedName",
				"sAMAccountType",
				"mail",
				"userAccountControl",
				"lastLogon",
				ResourceStrings.Lookup(1475269740),
				"lastLogonTimestamp",
				"whenCreated",
				"whenCreated",
				"manager",
				"pwdLastSet",
				"objectSid",
				"managedBy" });

			foreach (string sProp in requiredProps)
			{
				if (!lstPropsLocalToLoad.Contains(sProp))
					lstPropsLocalToLoad.Add(sProp);
			}

            string[] resArray = lstPropsLocalToLoad.ToArray();
            return resArray;
        }

        /// <summary>
        /// Finds the person object by sAMAccountName on the given DC, binds to it by distinguished
        /// name and sets the disable bit. For example 512 becomes 514. Returns false with
        /// sLastError set when the account is missing, the property is absent or any call throws;
        /// the searcher and entry are disposed either way.
        /// </summary>
        public bool DisableAccount(string DCName, string accName, string CNName)
        {
            string[] properties;

            string root = default(string);

            LightweightDirectorySearcher dirsch = null;

            DirectoryEntry de = null;
            try
            {
                root = GetRoot(DCName);
                SearchResultEntry resultEntry;
                properties = new string[] { "userAccountControl", "sAMAccountName" };
                dirsch = new LightweightDirectorySearcher(DCName, root);
                // The account name is escaped so characters such as '*' or '(' are matched
                // literally instead of changing the filter.
                dirsch.Filter = string.Format(@"(&(objectCategory=person)(objectClass=user)(sAMAccountName={0}))", EscapeLDAPSearchFilter(accName));
                dirsch.PropertiesToLoad = properties;

                resultEntry = dirsch.FindOne();

                if (resultEntry == null)
                    throw new System.Exception(string.Format("account {0} not found at DC {1} User {2} ",
                        DCName, accName, CNName));

                de = LdapFactory.GetDirectoryEntry("LDAP://" + EscapeDistinguishedName(resultEntry.DistinguishedName));

                if (de.Properties.Contains("userAccountControl"))
                {
                    int nSettings = (int)de.Properties["userAccountControl"][0];

                    nSettings = nSettings | 0x2;

                    de.Properties["userAccountControl"][0] = nSettings;

                    de.CommitChanges();

                    return true;
                }
                else
                {
                    sLastError = "Can't get user property \"userAccountControl\"";
                    return false;
                }
            }
            catch (Exception exc)
            {
                sLastError = exc.Message + (exc.InnerException == null ? string.Empty : exc.InnerException.ToString());
                Trace.TraceError(sLastError);
                return false;
            }
            finally
            {
                if (de != null)
                    de.Dispose();

                if (dirsch != null)
                    dirsch.Dispose();
            }
        }

		/// <summary>
		/// Removes the account found by sAMAccountName from its parent container and commits on the
		/// parent. When removal fails and DeleteTree is set, the object and its subtree are deleted
		/// instead; otherwise the error goes to sLastError and false is returned.
		/// </summary>
		public bool DeleteAccount(string sDCName, string sAccName,
										string sCNName)
		{
			string[] properties;

			LightweightDirectorySearcher dirsch = null;

			string root = string.Empty;

			DirectoryEntry de = null;

			DirectoryEntry deParent = null;

			try
			{
				properties = new string[] { "userAccountControl", "sAMAccountName" };

				root = GetRoot(sDCName);

				dirsch = new LightweightDirectorySearcher(sDCName, root);

				dirsch.Filter = string.Format(@"(&(objectCategory=person)(objectClass=user)(sAMAccountName={0}))", EscapeLDAPSearchFilter(sAccName));

				dirsch.PropertiesToLoad = properties;

				SearchResultEntry resultEntry = dirsch.FindOne();

				if (resultEntry == null)
					throw new System.Exception(string.Format("account {0} not found at DC {1} User {2} ",
						sDCName, sAccName, sCNName));

				de = LdapFactory.GetDirectoryEntry("LDAP://" + EscapeDistinguishedName(resultEntry.DistinguishedName));

				deParent = de.Parent;

				try
				{
					deParent.Children.Remove(de);
				}
				catch (Exception de2)
				{
					Trace.WriteLine(de2.ToString());
					if (this.bDeleteTree)
					{
						de.DeleteTree();
					}
					else
                    {
                        sLastError = string.Format(ResourceStrings.Lookup(1475270073),
                                               de2.Message, de2.InnerException);
                        return false;
                    }
				}

				// Changes are committed on the parent because the removal was made through the
				// parent's Children collection.
				deParent.CommitChanges();

				return true;
			}
			catch (Exception exc)
			{
				Trace.WriteLine("DeleteAccount:: EXCEPTION_DICT:" + exc);
				sLastError = exc.Message + exc.InnerException?.ToString();

				return false;
			}
			finally
			{
				if (de != null)
					de.Dispose();

				if (deParent != null)
					deParent.Dispose();

				if (dirsch != null)
					dirsch.Dispose();
			}
		}

		/// <summary>
		/// Sets a freshly generated 15-character password on the account through the directory
		/// entry's SetPassword and returns it through newPassw. When generation yields an empty
		/// string, nothing is changed, newPassw is emptied and false is returned.
		/// </summary>
		public bool SetRandomPasswAccount(string sDCName, string sAccName,
										 string sCNName, ref string newPassw)
		{
			string[] properties;

			LightweightDirectorySearcher dirsch = null;

			string root = string.Empty;

			DirectoryEntry de = null;

			try
			{
				properties = new string[] { "userAccountControl", "sAMAccountName" };

				root = GetRoot(sDCName);

				dirsch = new LightweightDirectorySearcher(sDCName, root);

				dirsch.Filter = string.Format(@"(&(objectCategory=person)(objectClass=user)(sAMAccountName={0}))", EscapeLDAPSearchFilter(sAccName));

				dirsch.PropertiesToLoad = properties;

				SearchResultEntry resultEntry = dirsch.FindOne();

				if (resultEntry == null)
					throw new System.Exception(string.Format("account {0} not found at DC {1} User {2} ",
																			sDCName, sAccName, sCNName));

				de = LdapFactory.GetDirectoryEntry("LDAP://" + EscapeDistinguishedName(resultEntry.DistinguishedName));

				string sNewPassw = PrivaLio.AD_Utils.GeneratePassword(15);

				if (sNewPassw != string.Empty)
				{
					object[] tmpobjAccProps = new object[1];
					tmpobjAccProps[0] = sNewPassw;
					de.Invoke("SetPassword", tmpobjAccProps);
					de.CommitChanges();
					de.Close();

					newPassw = sNewPassw;

					return true;
				}

				newPassw = string.Empty;

				return false;
			}
			catch (Exception exc)
			{
				Trace.TraceInformation(@"ERROR: OU path does not exists!");
				string s25 = string.Empty;

				// sLastError prefers the inner exception's message; when the inner exception
				// exists but its message is empty, sLastError is left as it was.
				if (exc.InnerException != null)
				{
					if (!string.IsNullOrEmpty(exc.InnerException.Message))
					{
						sLastError = exc.InnerException.Message;
						s25 = exc.InnerException.Message;
					}
					else
						Trace.TraceInformation(@"ERROR: No Inner exception!!!");
				}
				else
					sLastError = exc.Message;

				Trace.TraceError(string.Format("InvokePassw:: EXCEPTION:: {0}  :: {1}",
																 exc.Message, (exc.InnerException != null) ? s25 : (string.Empty)));

				return false;
			}
			finally
			{
				if (de != null)
					de.Dispose();

				if (dirsch != null)
					dirsch.Dispose();
			}
		}

		/// <summary>
		/// Whole days from the given time to now, never negative: a time 36 hours ago gives 1, and
		/// a future time gives 0.
		/// </summary>
		public static int GetDaysInActive(DateTime lastLogon)
		{
			DateTime dt = lastLogon;
			DateTime Cur = DateTime.Now;
			TimeSpan ts = TimeSpan.FromTicks(Cur.Ticks - dt.Ticks);
			if (ts.Days < 0)
				return 0;
			return ts.Days;
		}

		/// <summary>
		/// Converts a FILETIME to local time first. 0 maps to the year 1601, so an account with no
		/// logon gets a day count in the hundreds of thousands.
		/// </summary>
		public static int GetDaysInActive(long lastLogon)
		{
			long dt = lastLogon;

			return GetDaysInActive(DateTime.FromFileTime(dt));
		}

		/// <summary>
		/// DateTime.MinValue marks an unknown creation date and is shown as "NOT AVAILABLE" rather
		/// than a day count.
		/// </summary>
		public static string GetDaysCreationTime(DateTime whenCreated)
		{
			if (whenCreated == DateTime.MinValue)
				return "NOT AVAILABLE";

			return GetDaysCreationTimeInt(whenCreated).ToString();
		}

		/// <summary>
		/// Returns -1 for an unknown creation date, 0 for a date in the future, otherwise whole
		/// days since creation.
		/// </summary>
		public static int GetDaysCreationTimeInt(DateTime whenCreated)
		{
			if (whenCreated == DateTime.MinValue)
				return -1;

			DateTime Cur = DateTime.Now;

			TimeSpan ts = TimeSpan.FromTicks(Cur.Ticks - whenCreated.Ticks);

			if (ts.Days < 0)
				return 0;
			return ts.Days;
		}

        /// <summary>
        /// Moves the account found by sAMAccountName into the OU found under distName. It returns
        /// true whether or not a move was needed and sets flg to true when the account is already
        /// in that OU. An empty distName, a missing account or OU, or any exception returns false.
        /// </summary>
        public bool MoveToOu(string sDCName, string sAccName, string sCNName, string distName, ref bool flg)
        {
            string[] properties;

            string root = string.Empty;

            LightweightDirectorySearcher dirsch = null;
            LightweightDirectorySearcher dirsch2 = null;
            DirectoryEntry de = null;
            DirectoryEntry deDestOU = null;
            try
            {
                sLastError = string.Empty;

                if (string.IsNullOrEmpty(distName))
                {
                    Trace.TraceError(string.Format("Trace Users ACCOUNTs:: IL FACTOR:: Unable to move account {0} to OU!", sAccName));

                    return false;//если OuDestinationPath пустой возвращаем false нечего смущать
                }

                properties = new string[] { "userAccountControl", "sAMAccountName", "distinguishedName", ResourceStrings.Lookup(1475270270) };

                root = GetRoot(sDCName);

                dirsch = new LightweightDirectorySearcher(sDCName, root);

                dirsch.Filter = string.Format(@"(&(objectCategory=person)(objectClass=user)(sAMAccountName={0}))",
                    EscapeLDAPSearchFilter(sAccName));

                dirsch.PropertiesToLoad = properties;

                SearchResultEntry resultEntry = dirsch.FindOne();

                if (resultEntry == null)
                    throw new System.Exception(string.Format("account {0} not found at DC {1} User {2} ",
                                                                        sDCName, sAccName, sCNName));

                Trace.TraceInformation(string.Format("Trace Users ACCOUNTs::Query String distinguishedName- {0}",
                    resultEntry.DistinguishedName));

                de = LdapFactory.GetDirectoryEntry("LDAP://" + EscapeDistinguishedName(resultEntry.DistinguishedName));

                // The current parent path is kept so the move can be skipped when the account is
                // already in the destination.
                string parentOrgu = de.Parent.Path;

                properties = new string[] { ResourceStrings.Lookup(1475270270), "distinguishedName", "objectClass", "name" };

                // The searcher uses the unescaped distName as its base; only the escaped copy is
                // placed inside the filter.
                dirsch2 = new LightweightDirectorySearcher(sDCName, distName);
                distName = EscapeLDAPSearchFilter(distName);
                dirsch2.Filter = string.Format(ResourceStrings.Lookup(1475270203),
                                                        ResourceStrings.Lookup(1475270640), ResourceStrings.Lookup(1475270565), ResourceStrings.Lookup(1475270500), distName);
                dirsch2.PropertiesToLoad = properties;

                // If no OU matches, resultEntry is null and the next line throws, which ends in
                // the catch with a false return.
                resultEntry = dirsch2.FindOne();
                Trace.TraceInformation("Trace Users OU path:: Account.MoveToOU->distinguishedName-> " +
                    resultEntry.DistinguishedName);

                deDestOU = LdapFactory.GetDirectoryEntry("LDAP://" +
                    EscapeDistinguishedName(resultEntry.DistinguishedName));

                if (parentOrgu != ("LDAP://" + resultEntry.DistinguishedName))
                {
                    de.MoveTo(deDestOU);
                    de.CommitChanges();

                    Trace.TraceInformation(string.Format("Trace User ACCOUNTs::OrgU {0} changed", deDestOU.Name));
                    flg = false;
                }
                else
                {
                    flg = true;
                }

                return true;
            }
            catch (Exception exc)
            {
                Trace.TraceError(string.Format("Trace User ACCOUNTs:: EXCEPTION::" +
                    "\nMessage= {0}" + "\nTrace:{1}", exc.Message, exc.StackTrace));
                sLastError = exc.Message + exc.InnerException?.ToString();

                return false;
            }
            finally
            {
                if (deDestOU != null)
                    deDestOU.Dispose();

                if (de != null)
                    de.Dispose();

                if (dirsch2 != null)
                    dirsch2.Dispose();

                if (dirsch != null)
                    dirsch.Dispose();
            }
        }

        /// <summary>
        /// Escapes the characters that are special in LDAP filter values as a backslash and two hex
        /// digits, so "a*(b)" becomes "a\2a\28b\29". A null or empty input gives an empty string.
        /// </summary>
        private string EscapeLDAPSearchFilter(string filter)
        {
            StringBuilder sb = new StringBuilder();
            if (!string.IsNullOrEmpty(filter))
            {
                for (int i = 0; i < filter.Length; i++)
                {
                    char curChar = filter[i];
                    switch (curChar)
                    {
                        case '\\':
                            sb.Append("\\5c");
                            break;
                        case '*':
                            sb.Append("\\2a");
                            break;
                        case '(':
                            sb.Append("\\28");
                            break;
                        case ')':
                            sb.Append("\\29");
                            break;
                        case '\0':
                            sb.Append("\\00");
                            break;
                        default:
                            sb.Append(filter[i]);
                            break;
                    }
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Replaces one looked-up string with another in a distinguished name before it goes into
        /// an LDAP path; UnEscapeDistinguishedName does the reverse replacement.
        /// </summary>
        public static string EscapeDistinguishedName(string distinguishedName)
        {
			string ret = distinguishedName.Replace(ResourceStrings.Lookup(1475265826), ResourceStrings.Lookup(1475268723));
			return ret;
		}

		public static string UnEscapeDistinguishedName(string distinguishedName)
        {
			string ret = distinguishedName.Replace(ResourceStrings.Lookup(1475268723), ResourceStrings.Lookup(1475265826));
			return ret;
		}
        #endregion

		#region IDisposable Members

		/// <summary>
		/// Releases the impersonation context and suppresses finalization. The disposed flag makes
		/// repeated calls do nothing.
		/// </summary>
		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		#endregion

        protected virtual void Dispose(bool disposing)
        {
            if (this.disposed)
                return;
            if (_impersonationContext != null)
            {
                _impersonationContext.Dispose();
                _impersonationContext = null;
            }
            this.disposed = true;
        }
	}
}

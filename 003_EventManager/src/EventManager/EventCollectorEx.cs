/*
 * Collects event logs from a set of servers in parallel through the CollectEngine COM library and
 * returns one report per collected log. Callers register servers with AddServer, then call
 * Collect, which starts an STA background thread per server running CollectInternal. Each thread
 * first reads central.ini to skip the server or choose agents. It then builds one task per
 * configured event log, with a start range taken from files already in the repository folder, runs
 * the session, and moves each result file from the short-term folder into the repository folder.
 * Threads share only mReports, which AddReport guards with a lock.
 */
namespace EventManager { using System.IO; using System.Collections.Generic; using System.Diagnostics; using System.Runtime.InteropServices; using System.Text; using System.Threading; using CollectEngineLib; using ELMLib; using ELMLib.Helpers; using ELMLib.Impersonation; using EventCollectorLib; using Microsoft.Win32; using RepositoryLib; using System; using EventLog = EventCollectorLib.EventLog;  public partial class EventCollectorEx
 {
	    #region Protected Members
	    readonly IImpersonationToken mImpersonationToken;
	    readonly IImpersonationToken mImpersonationAAToken;
	    /// <summary>
	    /// One entry per distinct server name, kept in registration order.
	    /// </summary>
	    readonly List<ServerEntry> mServers = new List<ServerEntry>();
	    readonly List<CollectReportEx> mReports = new List<CollectReportEx>();
	    readonly string mPath = string.Empty;
	    readonly string mShortTermPath = string.Empty;
	    /// <summary>
	    /// Upper bound on live collection threads in Collect; the constructor overrides this
	    /// default.
	    /// </summary>
	    readonly int mMaxThreadCount = 100;
	    #endregion Protected Members
 #region Constructors
	    /// <summary>
	    /// perositoryPath is the repository root and fullShortTermPath the staging root; each
	    /// server gets a subfolder named after it under both. When the two per-server folders are
	    /// the same, ignoring case, result files stay where the engine wrote them.
	    /// </summary>
	    public EventCollectorEx(string perositoryPath, string fullShortTermPath, IImpersonationToken impersonationToken, IImpersonationToken impersonationAAToken, int maxThreadCount=100)
	    {
	        mPath = perositoryPath;
            mShortTermPath = fullShortTermPath;
	        mImpersonationToken = impersonationToken;
	        mImpersonationAAToken = impersonationAAToken;
            mMaxThreadCount = maxThreadCount;
	    }
	    #endregion // Constructors

	    #region Public Methods
	    /// <summary>
	    /// Duplicates are found by comparing names with ==, which is case-sensitive, so "SRV1" and
	    /// "srv1" become two entries. Each entry receives both impersonation tokens passed to the
	    /// constructor.
	    /// </summary>
	    public void AddServer(string server, bool useAgents, Filters filters)
	    {
	        if (mServers.Find(m => m.ServerName == server) == null)
	            mServers.Add(new ServerEntry(server, useAgents, filters, this.mImpersonationToken, this.mImpersonationAAToken));
	    }

	    /// <summary>
	    /// Blocks until every server thread has finished. It returns the shared mReports list
	    /// itself, which is cleared at the start, so a later call also empties a list a caller
	    /// still holds.
	    /// </summary>
	    public List<CollectReportEx> Collect()
	    {
            ServerEntry job = default(ServerEntry);
	        mReports.Clear();

	        List<System.Threading.Thread> threads = new List<System.Threading.Thread> ();
	        foreach (ServerEntry item in mServers)
	        {                
				job = item;
                Thread t = new Thread(CollectInternal);
                t.SetApartmentState(ApartmentState.STA);
                t.IsBackground = true;
				threads.Add(t);
	            try
	            {
                    t.Start(job);
	            }
                catch (ThreadAbortException)
                {
                    t.Abort();
                }
                // Once the limit is reached, the oldest thread is joined and removed before the
                // next server starts. The break ends the foreach right after the removal, so
                // enumeration never continues over the changed list. With a limit of 2 and servers
                // A, B, C: A and B start, the count reaches 2, A is joined and removed, then C
                // starts.
                if (threads.Count >= mMaxThreadCount)
                {
                    foreach (Thread xThread in threads)
                    {
                        xThread.Join();
                        threads.Remove(xThread);
                        break;
                    }
                }
	        }
            // Remaining threads are joined in start order, so every report is in mReports before
            // it is returned.
            foreach (Thread thread in threads)
                thread.Join();

	        return mReports;
	    }
	    #endregion // Public Methods

	    #region Private Methods
	    
		private void AddReport( CollectReportEx report )
		{
			// Collection threads call this concurrently, so every write to mReports goes through
			// this lock.
			lock (mReports)
			{
				mReports.Add( report );
			}
		}

        /// <summary>
        /// Returns true unless the provider registry key holds a WriteToLog value of zero. The key
        /// is chosen by process bitness, passing true when IntPtr.Size is 8. A missing key or
        /// value, or any error while reading, such as a non-integer value failing the cast, leaves
        /// the result true.
        /// </summary>
        public static bool IsWriteAgentsToAppLog()
        {          
            var result = true;
            try
            {
                using (var key = RegistryHelper.GetProviderRegistryKey(IntPtr.Size == 8))
                {
                    if (key != null)
                        result = (int)key.GetValue(@"WriteToLog", 1) != 0;
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError("Cannot obtain WriteToLog registry key: {0}", ex);
            }
            return result;

        } 
	    
        /// <summary>
        /// Runs a one-off task against the Security log on serverName only to get the log list the
        /// engine reports, using the temp folder as save path and an empty filter. Each pair is
        /// (Name, DisplayName), with Name reused when DisplayName is empty. A nonzero task error
        /// code is thrown as a COMException. The four COM objects are released in the finally
        /// block.
        /// </summary>
        public static List<KeyValuePair<string, string>> GetLogNames(string serverName, bool useAgents, bool countEmpty)
        {
            ITaskConfig conf;
            ILogInfo info;
            ITaskResult2 res;

            List<KeyValuePair<string, string>> result;

            var engine = new CollectEngine_3Class();
            var session = engine.CreateSession(serverName, useAgents,true, IsWriteAgentsToAppLog());
            conf = new TaskConfigClass();
            res = new TaskResult2Class();

            try
            {
                conf.SetSavePath(Path.GetTempPath());
                conf.SetEventLog("Security");
                conf.SetLastPosition(0, 0);
                conf.SetFilter("");
                conf.SeekLastFirstRun = false;
                conf.PreferredAPI = 1;
                var newOut = conf.Commit();
                var taskId = session.AddTask(newOut);

                session.Run(ProductInfo.GetProductInfo().ProductCode);
                
                res.Init(session.GetTaskResult(taskId));
                if (res.ErrorCode != 0)
                {
                    throw new COMException(res.ErrorText);
                }

                result = new List<KeyValuePair<string, string>> ();
                var info1 = res.LogInfoList as object[];
                if (info1 != null)
                {
                    foreach (var item in info1)
                    {
                        info = (ILogInfo)item;
                        // Equivalent to Enabled && (countEmpty || NumOfRecords != 0): disabled
                        // logs are always left out, and logs with zero records are left out only
                        // when countEmpty is false.
                        if( info.Enabled && countEmpty || info.Enabled && !countEmpty && info.NumOfRecords != 0 )
                             result.Add(
                                 !string.IsNullOrEmpty(info.DisplayName)
                                     ? new KeyValuePair<string, string>(info.Name, info.DisplayName)
                                     : new KeyValuePair<string, string>(info.Name, info.Name));
                    }
                }

                return result;
            }
            finally
            {
                // cleanup!!!
                Marshal.ReleaseComObject(res);
                Marshal.ReleaseComObject(conf);
                Marshal.ReleaseComObject(session);
                Marshal.ReleaseComObject(engine);
            }
        }

		/// <summary>
		/// Thread body for one server. A Secure entry in central.ini ends the thread before any
		/// engine work and without a report. Otherwise each event log in the filters becomes one
		/// task, added under AltImpersonationToken, which is the same identity ProcessResults uses
		/// to move files. The single Run happens under ImpersonationToken. Results are read per
		/// task only after Run; any exception becomes one report with error code -1 and event log
		/// "(System)".
		/// </summary>
		private void CollectInternal( object obj ) // for threads
		{		            
            ServerEntry job = obj as ServerEntry;
            Tracer.TraceInfo((uint)OurTraces.TraceMain, "Retrieve E.L. Names for server '" + job.ServerName + "' Start Time = " + DateTime.Now.ToLongTimeString());
            // Builds the per-server folders: root C:\Repo and server SRV1 give C:\Repo\SRV1\ with
            // the trailing backslash kept.
            string path = mPath + @"\" + job.ServerName + @"\";
            string shortTermPath = mShortTermPath + @"\" + job.ServerName + @"\";
            var result = CheckForAgents(job);

            if (!result.HasValue)
                return;

		    var engine = new CollectEngine_3Class();
		    // result.Value is true only when Normal mode was selected, from central.ini or from
		    // the useAgents default, and it decides whether the session uses agents.
		    var session = engine.CreateSession(job.ServerName, result.Value, true, IsWriteAgentsToAppLog());
		    try
			{               
                var taskList = new List<string>();
		        foreach (EventLog item in job.ScanFilters.EventLogs)
		        {
		            using (new ImpersonationContext(job.AltImpersonationToken))
                    taskList.Add(session.AddTask( AssembleTaskXml(path, shortTermPath, item, job)));
                    // Each EventLog COM wrapper is released right after its task is added; only
                    // the task id is kept.
                    Marshal.ReleaseComObject(item);
		        }
		        {
                    var test = new Stopwatch();
                    test.Start();
                    using (new ImpersonationContext(job.ImpersonationToken))
		            session.Run(ProductInfo.GetProductInfo().ProductCode);
                    test.Stop();
                    Tracer.TraceInfo((uint)OurTraces.TraceThreads, "Time elapsed: " + test.Elapsed.ToString());
		        }

                foreach (var taskId in taskList)
                    ProcessResults(session, taskId, job, path, shortTermPath);
            }
            catch (Exception ex)
            {
                Tracer.TraceError((uint)OurTraces.TraceMain, "Collection from server failed:\r\n" + ex.ToString());

                AddReport(new CollectReportEx() { m_strServer = job.ServerName, m_iErrorCode = -1, m_strEventLog = "(System)", m_strErrorText = ex.Message });
            }
            finally
            {
                Tracer.TraceInfo((uint)OurTraces.TraceMain, "Retrieve E.L. Names for server '" + job.ServerName + "' End Time = " + DateTime.Now.ToLongTimeString());
                Marshal.ReleaseComObject(session);
                Marshal.ReleaseComObject(engine);
                // Dispose releases the entry's ScanFilters COM object, so those filters are
                // unusable after this thread ends.
                job.Dispose();
            }

		}

        /// <summary>
        /// Maps the central.ini mode to an agent choice. Secure gives null, meaning skip the
        /// server; Normal gives true, connect via agents; None gives false, connect without agents.
        /// </summary>
        private bool? CheckForAgents(ServerEntry job)
        {
            EmailServer checkResult = CheckMachineFileForEmail(job.ServerName, job.UseAgents);

            if (checkResult == EmailServer.Secure)
            {
                Tracer.TraceInfo((uint)OurTraces.TraceMain, string.Format("{0} is not available for connection", job.ServerName));
				return null;
            }
            else if (checkResult == EmailServer.Normal)
			{
                Tracer.TraceInfo((uint)OurTraces.TraceMain, string.Format("Trying to connect to {0} via agents", job.ServerName));
                return true;
            }
            return false;
        }


		/// <summary>
		/// Builds the XML for one collection task. GetID's highest lands in rangeEnd and lowest in
		/// rangeStart, and SetLastPosition receives them as start then end. GetID begins from 0 and
		/// UInt32.MaxValue before the repository lookup adjusts them. The filter string is used
		/// only when UseFilter is set, otherwise it is empty. The config object is released in the
		/// finally block after its committed XML is taken.
		/// </summary>
		private static string AssembleTaskXml(string path, string shortTermPath, EventLog eventLog, ServerEntry job)
		{
            #region Assemble
            uint rangeEnd;
            uint rangeStart;
            GetID(path, eventLog, job, out rangeEnd, out rangeStart);
            

            Tracer.TraceInfo((uint)OurTraces.TraceConfig, string.Format("Starting collection for [{0}] from {1}", eventLog.Name, rangeStart)); 
			string newOut = null;
            
			TaskConfigClass conf = new TaskConfigClass();
			try{
                conf.CollectEventResources(true);
                conf.ResolveComputerName(true);
                // UseCompactLogName gets the same LogsInfo value that GetID compares against the
                // first part of parsed repository file names.
                conf.UseCompactLogName(LogsInfoManager.LogsInfo.GetHashCode(eventLog.Name));
                conf.ResolveSIDs = true;
                conf.SetSavePath(shortTermPath);
                conf.SetEventLog(eventLog.Name);
                conf.SetLastPosition(rangeStart, rangeEnd);
                conf.SetFilter(job.ScanFilters.UseFilter ? job.ScanFilters.ToString() : string.Empty);
                conf.SeekLastFirstRun = false;
                conf.PreferredAPI = 1;
				newOut = conf.Commit();
                return newOut;
			}finally{
				Marshal.ReleaseComObject(conf);
			}
            #endregion
        }

        /// <summary>
        /// Turns one task result into a report. When the staging and repository folders differ,
        /// ignoring case, it moves the result file and its .evtx counterpart into the repository
        /// under AltImpersonationToken; for EventFileName "log.evt", both "log.evt" and "log.evtx"
        /// are handled. A file whose destination already exists is not moved, and the finally block
        /// deletes whatever remains in staging, so a name clash drops the new copy. Any exception
        /// is traced and no report is added.
        /// </summary>
        private void ProcessResults(CollectEngineLib.CollectSession session, string taskID, ServerEntry job, string path, string shortTermPath)
        {
            var res = new TaskResultClass();
            try
            {
                res.Init(session.GetTaskResult(taskID));

                var report = new CollectReportEx();
                report.m_bLastEventFound = res.LastEventFound;
                report.m_iErrorCode = res.ErrorCode;
                // Trim on a null string from the engine would throw here, and the catch below
                // would then skip the report.
                report.m_strErrorText = res.ErrorText.Trim();
                report.m_strEventFileName = res.EventFileName.Trim();
                report.m_strEventLog = res.EventLog.Trim();
                report.m_strServer = job.ServerName.Trim();
                report.m_strWarning = res.Warning.Trim();
                report.m_tm = DateTime.Now;

                // OS details are copied only when the engine supplied ComputerInfo; otherwise
                // m_osInfo keeps its defaults.
                if (res.ComputerInfo != null)
                {
                    report.m_osInfo.Domain = res.ComputerInfo.Domain;
                    report.m_osInfo.FullName = res.ComputerInfo.FullName;
                    report.m_osInfo.Type = res.ComputerInfo.Type;
                    report.m_osInfo.VersionMajor = res.ComputerInfo.VersionMajor;
                    report.m_osInfo.VersionMinor = res.ComputerInfo.VersionMinor;
                }

                if (!string.IsNullOrEmpty(report.m_strEventFileName) && !shortTermPath.Equals(path, StringComparison.OrdinalIgnoreCase))
                {  
                    using (new ImpersonationContext(job.AltImpersonationToken ))
                    {
                        string pathOld = Path.Combine(shortTermPath, report.m_strEventFileName);
                        string pathNew = Path.Combine(path, report.m_strEventFileName);


                        var newName = report.m_strEventFileName.Replace(".evt", ".evtx");
                        string pathOld1 = Path.Combine(shortTermPath, newName);
                        string pathNew1 = Path.Combine(path, newName);

                        try
                        {
                            if( !File.Exists( pathNew ) )
                                File.Move(pathOld, pathNew);

                            if( File.Exists( pathOld1 )  && !File.Exists( pathNew1 ) )
                                File.Move(pathOld1, pathNew1);
                        }
                        finally
                        {
                            if (File.Exists(pathOld))
                                File.Delete(pathOld);

                            if (File.Exists(pathOld1))
                                File.Delete(pathOld1);
                        }
                    }
                }
                AddReport(report);
            }
            catch (Exception ex)
            {
                Tracer.TraceError((uint)OurTraces.TraceMain, string.Format("Error while moving result to repository: {0}", ex));
            }
            finally
            {
                Marshal.ReleaseComObject(res);
            }
        }

		/// <summary>
		/// Derives the collection range for one log from the .evt files already in the server's
		/// repository folder, creating the folder if it is missing. Files whose parsed name starts
		/// with this log's LogsInfo value get an "AA\" prefix. The list then goes to
		/// Repository.GetLastStoredEvent with the same "AA" marker, and that call sets lowest and
		/// highest. The search covers the top directory only.
		/// </summary>
		private static void GetID(string path, EventLog eventLog, ServerEntry job, out uint highest, out uint lowest)
		{
			highest = UInt32.MaxValue;
			lowest = 0;

			if (!Directory.Exists(path))
			{
				Directory.CreateDirectory(path);
			}

            var fileOldList = new List<string>(Directory.GetFiles(path, "*.evt", SearchOption.TopDirectoryOnly));
            const string AA = "AA";
            var logID = LogsInfoManager.LogsInfo.GetHashCode(eventLog.Name);
            for (int i = 0; i < fileOldList.Count; i++)
            {
                var fn = Path.GetFileName(fileOldList[i]);
                var result = SafeRepository.TryParse1(fn);
                // Matching ignores case. Files that TryParse1 cannot parse stay in the list
                // unchanged.
                if (result != null && StringComparer.OrdinalIgnoreCase.Equals(result[0], logID))
                {
                    fileOldList[i] = AA + @"\" + fn;
                }
            }
            Repository.GetLastStoredEvent(path, AA, logID, out lowest, out highest, false, fileOldList);
		}        
        #region Central Settings

        /// <summary>
        /// Reads central.ini from the running executable's folder. Each line has the form
        /// server=mode, and lines starting with '#' are skipped. The first line whose server
        /// matches, ignoring case, decides; an unrecognised mode on that line keeps the default.
        /// The default is Normal when useAgents is set and None otherwise, so with no file and
        /// useAgents true the result is Normal.
        /// </summary>
        private EmailServer CheckMachineFileForEmail(string server, bool useAgents)
        {
            string mPerAgentID;
            EmailServer em = useAgents ? EmailServer.Normal : EmailServer.None;

            string root = Process.GetCurrentProcess().MainModule.FileName;
            // Drops the executable's file name, leaving its folder without a trailing backslash.
            root = root.Remove(root.LastIndexOf(@"\"));
            root += @"\central.ini";

            if (File.Exists(root))
            {
                var oReader = new StreamReader(root, Encoding.Default);
                do
                {
                    mPerAgentID = oReader.ReadLine();
                    if (!string.IsNullOrEmpty(mPerAgentID))
                    {
                        mPerAgentID = mPerAgentID.Trim();
                        if (mPerAgentID.Length != 0)
                            if (mPerAgentID[0] != '#')
                            {
                                // Only the first two '=' pieces are read, so text after a second
                                // '=' is ignored. Spaces around '=' are not trimmed, so "SRV1 = x"
                                // does not match server SRV1.
                                var _stringArray = mPerAgentID.Split(new Char[] { '=' });

                                if (_stringArray.Length >= 2)
                                {
                                    if (String.Compare(_stringArray[0], server, true) == 0)
                                    {
                                        var semailMode = _stringArray[1];
                                        if (String.Compare(semailMode, App.NONE, true) == 0)
                                            em = EmailServer.None;
                                        else if (String.Compare(semailMode, App.NORMAL, true) == 0)
                                            em = EmailServer.Normal;
                                        else if (String.Compare(semailMode, App.SECURE, true) == 0)
                                            em = EmailServer.Secure;
                                        break;
                                    }
                                }
                            }
                    }
                } while (!oReader.EndOfStream);

                oReader.Close();
            }
            return em;
        }

        #endregion // Central Settings
        #endregion // Private Methods

        /// <summary>
        /// Per-server job handed to a collection thread: name, agent preference, filters and the
        /// two impersonation tokens. Dispose releases only the filters COM object and leaves the
        /// tokens alone.
        /// </summary>
        private sealed class ServerEntry : IDisposable
        {
            public readonly Filters ScanFilters;
            public readonly string ServerName;
            public readonly bool UseAgents;
            public readonly IImpersonationToken ImpersonationToken;
            public readonly IImpersonationToken AltImpersonationToken;

            public ServerEntry(string serverName, bool useAgents, Filters scanFilters, IImpersonationToken impersonationToken, IImpersonationToken altImpersonationToken)
            {
                ServerName = serverName;
                UseAgents = useAgents;
                ScanFilters = scanFilters;
                ImpersonationToken = impersonationToken;
                AltImpersonationToken = altImpersonationToken;
            }

            public void Dispose()
            {
                Marshal.ReleaseComObject(ScanFilters);
            }
        }
    }
 }

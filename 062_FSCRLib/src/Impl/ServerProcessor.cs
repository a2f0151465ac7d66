/*
 * Runs the whole processing pass for one file server on a background thread: it impersonates the
 * server's token, validates the host and discovers its node and shares, then builds a DataSaver
 * seeded from the newest stored session. It then runs ServerInfoCollector and, unless SitOnly is
 * set, analyses the collected data into the result conveyer, an optional SIEM event log and a
 * changes file. After that it records the processing mode and configuration, deletes event-log and
 * changes files of older sessions when dumps are to be removed, and recreates the temp directory.
 * SetTimeLimits and SetThreadLimits register trackers on blockingSectionTracker, which guards the
 * Validation and DataAnalysis sections, so they affect only sections entered after the call.
 * Errors go to errorList until the DataSaver exists and to the DataSaver afterwards.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using Ellavan.Common.Concurrent;
using System.Net;
using System.Threading;
using System.Security;
using FSCRLib;
using FSCRLib.EventAnalysis.Filters;
using FSCRLib.UFunctions;
using FSCRLib.AuditConfigurator;
using FSCRLib.AuditConfigurator.Windows;
using FSCRLib.AuditConfigurator.Defaults;
using FSCRLib.Checker;
using FSCRLib.Comparing;
using FSCRLib.DatabaseManagement.NG.Schema.V6;
using FSCRLib.DatabaseManagement.NG;
using FSCRLib.DatabaseManagement.NG.Capacities;
using FSCRLib.DatabaseManagement.NG.SQLite;
using FSCRLib.EventAnalysis;
using FSCRLib.Omits;
using FSCRLib.ReportRoutines.AccessAnalyzer;
using FSCRLib.SCOM;
using FSCRLib.ServerAnalysis;
using FSCRLib.ServerMonitoring;
using FSCRLib.ServerSessions;
using FSCRLib.ServerSessions.Collectors;
using FSCRLib.ServerSessions.Version2;
using FSCRLib.Service;
using FSCRLib.ShareAnalysis;
using FSCRLib.SqlAnalysis.Domain;
using FSCRLib.SqlAnalysis.Infrastructure;
using FSCRLib.Streams.Util;
using FSCRLib.Streams.Util.Filters;
using FSCRLib.Streams.Util.Writers;
using FSCRLib.SqlAnalysis.Infrastructure.Repositories;
using FSCRLib.TaskInfo;
using FSCRLib.TaskInfo.Version2;
using FSCRLib.Runtime.Wmi;
using FSCRLib.Config.UserSettings;
using FSCRLib.ReportsCommon;
using FSCRLib.StaticReports.DataBase;

namespace FSCRLib.Impl
{
	internal class ServerProcessor : ThreadWrapper
	{

		/// <summary>
		/// Entered around validation and data analysis, and handed to ServerInfoCollector; it
		/// starts with no trackers until SetTimeLimits or SetThreadLimits adds them.
		/// </summary>
		private BlockingSectionTracker blockingSectionTracker = new BlockingSectionTracker();
		private TimeLimits timeLimits = TimeLimits.DefaultTimeLimits;

		private ShareNodeExplorer nodeExplorer;
		private DataSaver dataSaver;
		private CTaskInfo m_taskInfo;
		/// <summary>
		/// Receives thread-level failures such as connection errors and critical exceptions;
		/// innerErrorList is instead attached to each DataSaver.
		/// </summary>
		private IErrorListener errorList;
		private ServerSessionHelper helper = null;

		private string serverName;

		private IErrorListener innerErrorList;
		private IOutputConveyer<FsEvent> m_resultOut;

		private List<INodeListener> resourceListeners = new List<INodeListener>();
		private IOmitListProvider omitListStorage;

		private INodeServerInfoProvider m_nodeServerInfoProvider;
		private Concurrency m_concurrency;
		/// <summary>
		/// Stays null until SetTimeLimits or the TimeTracker setter runs, and is passed as is to
		/// ServerInfoCollector.
		/// </summary>
		private TimeTracker m_timeTracker = null;
		/// <summary>
		/// When true the analysis step is skipped, and the flag is also forwarded to
		/// ServerInfoCollector.
		/// </summary>
		private bool m_SitOnly = false;
		private bool m_useShortTree;

		internal ServerProcessor(string serverName, CTaskInfo task,
			IOutputConveyer<FsEvent> result, ShareNodeExplorer nodeExplorer,
			IErrorListener list, IErrorListener previousErrorList,
			IOmitListProvider omitStore, INodeServerInfoProvider nodeServerInfoProvider)
		{
			m_taskInfo = task;
			// Marks the thread as a background thread.
			this.IsBackground = true;
			this.serverName = serverName;
			this.nodeExplorer = nodeExplorer;
			this.errorList = list;
			this.innerErrorList = previousErrorList;
			m_resultOut = result;
			omitListStorage = omitStore;
			// Shared by session-directory lookup, session listing and every cleanup method below.
			helper = new ServerSessionHelper(true, list);
			m_nodeServerInfoProvider = nodeServerInfoProvider;
		}

		public DataSaver DataSaver
		{
			get
			{
				return dataSaver;
			}
		}

		public string ServerName
		{
			get
			{
				return serverName;
			}
		}

		internal TimeTracker TimeTracker
		{
			get
			{
				return m_timeTracker;
			}
			// Assigning here does not register the tracker with blockingSectionTracker;
			// SetTimeLimits both creates and registers one.
			set
			{
				m_timeTracker = value;
			}
		}

		public bool SitOnly
		{
			get
			{
				return m_SitOnly;
			}
			set
			{
				m_SitOnly = value;
			}
		}

		public bool UseShortDirTree
		{
			get { return m_useShortTree; }
			set { m_useShortTree = value; }
		}

		public void AddResourceNodeListener(INodeListener listener)
		{
			resourceListeners.Add(listener);
		}

		public void SetTimeLimits(TimeLimits timeLimits)
		{
			this.timeLimits = timeLimits;
			m_timeTracker = new TimeTracker(timeLimits.Settings);
			// The time tracker is added with false and the concurrency tracker with true.
			blockingSectionTracker.AddTracker(m_timeTracker, false);
		}

		public void SetThreadLimits(Concurrency concurrency)
		{
			m_concurrency = concurrency;
			blockingSectionTracker.AddTracker(concurrency, true);
		}

		/// <summary>
		/// Picks the session directory, creates it if missing, and builds a DataSaver that carries
		/// agent state, last mode, configuration and event-log position over from the last existing
		/// session; prevSession is null when the directory holds none.
		/// </summary>
		private DataSaver CreateDataSaver(DiscoveryData discoveryData,
			IOmitListProvider omitListProvider, out ServerSession prevSession)
		{
			string serverSessionDir;
			// With the short tree the path is LocalSavePath, then Consts.NumberOneString, then the
			// server name; otherwise the helper builds it from the profile id and edition.
			if (m_useShortTree)
			{
				serverSessionDir = Funcs.Combine(m_taskInfo.LocalSavePath,
					Consts.NumberOneString, discoveryData.Node.ServerData.ServerName);
			}
			else
			{
				serverSessionDir = helper.GetServerSessionDir(m_taskInfo.LocalSavePath,
					m_taskInfo.ProfileIdString, discoveryData.Node.ServerData.ServerName, Globals.Edition);
			}
			Directory.CreateDirectory(serverSessionDir);
			DataSaver saver = new DataSaver(serverSessionDir, discoveryData.Node, m_taskInfo.UnescapedProfileName, Globals.Edition);
			saver.SessionData.SetDiscoveryData(discoveryData);
			saver.SetErrorFilter(DataProcessor.CreateErrorFilter(omitListProvider));

			List<ServerSession> existedSessions = new List<ServerSession>(helper.GetServerSessions(serverSessionDir));
			if (existedSessions.Count > 0)
			{
				// Takes the last entry in the order GetServerSessions returns them, without
				// sorting.
				prevSession = existedSessions[existedSessions.Count - 1];
				saver.LastAgentUse = prevSession.LastAgentUse;
				saver.AgentPersistentStorage = prevSession.AgentPersistentStorage;
				saver.SessionData.LastProcMode = prevSession.LastProcMode;
				saver.SessionData.LastConfiguration = prevSession.LastConfiguration;
				saver.SessionData.EventLogPosition = prevSession.EventLogPosition;
			}
			else
			{
				prevSession = null;
			}

			// Attached after the saver is configured, so errors the saver reports also reach the
			// previous error list.
			saver.AddErrorListener(innerErrorList);

			return saver;
		}

		/// <summary>
		/// Validates the host name, collects the node through the collector matching the server
		/// type, reports validation errors, lists shares and registers the node as a root in
		/// nodeExplorer; returns null when validation found any error.
		/// </summary>
		private DiscoveryData CollectAdvancedServerNodeInfo(string serverName,
			INodeServerInfoProvider infoProvider, IErrorListener list)
		{
			// Unknown host name format or IPv6 address
			if (Uri.CheckHostName(serverName) == UriHostNameType.Unknown || Uri.CheckHostName(serverName) == UriHostNameType.IPv6)
				throw new UnsupportedServerNameException(serverName);

			DiscoveryErrorsListener validationErrorsListener = new DiscoveryErrorsListener(serverName);
			NodeInfoCollectorFactory factory = new NodeInfoCollectorFactory(infoProvider);
			NetworkCredential credential = infoProvider.GetCredentials(serverName);
			BaseNode nodeFromProvider = factory.GetNodeInfoCollector(infoProvider.GetServerType(serverName, credential)).
				CollectNodeInfo(serverName, credential, validationErrorsListener);
			bool isValid = true;
			// Every validation error is reported before giving up, so the caller sees all of them,
			// not just the first.
			foreach (Error validationError in validationErrorsListener.GetValidationErrors(nodeFromProvider))
			{
				list.Add(validationError);
				isValid = false;
			}
			//stop working
			if (!isValid)
				return null;
			//if session import
			if (m_taskInfo.SessionImport)
			{
				//if reporting is on
				if (m_taskInfo.SaclReporting || m_taskInfo.DaclReporting || m_taskInfo.DaclWithShareLevelReporting)
				{
					// Domain lookup errors are reported only for a session import with SACL, DACL
					// or DACL-with-share-level reporting on.
					foreach (Error domainLookupError in validationErrorsListener.GetDomainLookupErrors(nodeFromProvider))
					{
						list.Add(domainLookupError);
					}
				}
			}
			DiscoveryData discoveryData = new DiscoveryData(nodeFromProvider);

			ICollection<ShareInfo> shares = new List<ShareInfo>();
			bool isWindows = infoProvider.GetServerType(serverName, credential) == ServerType.Windows;
			try
			{
				shares = ShareHelper.GetSharesOnServer(nodeFromProvider, ShareType.Ipc, true, isWindows, list);
			}
			catch (Win32Exception e)
			{
				// Access denied is reported as an error and the share list is then retried through
				// GetSharesOnServer2; any other Win32 error propagates to the caller.
				if (e.NativeErrorCode == WinErrors.ERROR_ACCESS_DENIED)
				{
					string message = Funcs.CurrentCultureFormatter(Properties.Resources.LackOfRightsToRetrieveFileShareInfo, nodeFromProvider.ServerData.ServerName);
					list.Add(new Error(SeverityLevel.Error,
									   nodeFromProvider.ServerData.ServerName,
									   message));
					shares = ShareHelper.GetSharesOnServer2(nodeFromProvider, ShareType.Ipc, true, isWindows, list);
				}
				else
				{
					throw;
				}
			}
			foreach (ShareInfo share in shares)
			{
				discoveryData.ServerShares.Add(share);
			}
			// tmpNode is set only after AddRootNode succeeds; on CloneException it stays null, and
			// that null is what gets copied into discoveryData.Node, which ExecuteProcessing
			// checks before going on.
			BaseNode tmpNode = null;
			try
			{
				nodeExplorer.AddRootNode(nodeFromProvider);
				tmpNode = nodeFromProvider;
			}
			catch (CloneException e)
			{
				Tracer.TraceFormatInfo("Error while adding a node to nodeExplorer {0} {1}", nodeFromProvider.ServerData.ServerName, e.Clone.ServerData.ServerName);
			}
			discoveryData.Node = Funcs.DeepCopy<BaseNode>(tmpNode);
			return discoveryData;
		}

		/// <summary>
		/// Fills SharePaths from the provider's paths for this server; when those paths name just
		/// the server itself, every discovered share except IPC ones is added as a UNC path as
		/// well.
		/// </summary>
		private void CollectSpecifiedPathsInfo(DiscoveryData serverDiscoveryData, IErrorListener list)
		{
			ICollection<string> pathsFromProvider = m_nodeServerInfoProvider.GetShareByServer(serverName);
			serverDiscoveryData.CollectAllServerShares =
				ShareHelper.ContainsSingleServerName(pathsFromProvider, this.serverName);
			if (serverDiscoveryData.CollectAllServerShares)
			{
				foreach (ShareInfo share in serverDiscoveryData.ServerShares)
				{
					if (share.ShareName.EndsWith(ShareType.Ipc))
						continue;
					pathsFromProvider.Add(share.ConstructUncPath());
				}
			}
			ICollection<SharePath> collectedPaths = CollectShareInfo(pathsFromProvider, serverDiscoveryData.Node, list);
			foreach (SharePath extracted in collectedPaths)
			{
				serverDiscoveryData.SharePaths.Add(extracted);
			}
		}

		/// <summary>
		/// Converts the paths and resolves them with no server node, without removing nested paths
		/// or filtering by server.
		/// </summary>
		private ICollection<SharePath> CollectShareInfo(ICollection<string> uncPaths,
			IErrorListener list)
		{
			ICollection<string> correctPaths = ShareHelper.ConvertToUncPath(uncPaths);
			return nodeExplorer.UncPathsToSharePaths(correctPaths, null);
		}

		/// <summary>
		/// Paths are normalised to UNC form, paths nested under another listed path are dropped,
		/// and only those on this server are resolved against the node.
		/// </summary>
		private ICollection<SharePath> CollectShareInfo(ICollection<string> uncPaths,
			BaseNode server, IErrorListener list)
		{
			if (server == null)
				throw new ArgumentNullException(Consts.ArgNameServer);
			ICollection<string> correctPaths = ShareHelper.ConvertToUncPath(uncPaths);
			ICollection<string> filteredPaths;
			filteredPaths = ShareHelper.RemoveNestedPaths(correctPaths);
			ICollection<string> localServerPaths = ShareHelper.FilterUncPathsByServer(filteredPaths, server.ServerData.ServerName);
			return nodeExplorer.UncPathsToSharePaths(localServerPaths, server);
		}

		// thread entry point
		protected override void ThreadRun()
		{
			// Every exception from processing, including connection setup, ends here and is
			// reported once to errorList with the server name and traced in full.
			try
			{
				// The server's token is impersonated for the whole processing pass and released
				// when it ends.
				using (ImpersonationContext impersonation = new ImpersonationContext(m_nodeServerInfoProvider.GetToken(serverName)))
				{
					ExecuteProcessing();
				}
			}
			catch (Exception e)
			{
				errorList.Add(new Error(SeverityLevel.Error,
										serverName,
										e.Message));
				Tracer.TraceFormatInfo("Critical error for {0} \n at: {1}.", serverName, e);
			}
		}

		private void ExecuteProcessing()
		{
			DiscoveryData discoveryData = null;
			// 1. Connect to server {
			try
			{
				// Entered inside the try so the finally exits the section even on the early
				// returns below.
				blockingSectionTracker.EnterSection(Section.Validation);

				//Additionally set SeTcbPrivilege
				try
				{
					// Failure to enable SeTcbPrivilege is only traced; processing goes on without
					// it.
					PrivilegeCounter.GetInstance().SetPrivileges(PrivilegeCounter.SeTcbPrivilege, true);
				}
				catch (Exception e)
				{
					Tracer.TraceFormatInfo(FSCRLib.Properties.Resources.STR_INF_PRIVILEGE_NOT_SETTED, e);
				}

				try
				{
					discoveryData = CollectAdvancedServerNodeInfo(serverName, m_nodeServerInfoProvider, errorList);
				}
				catch (Exception e)
				{
					Tracer.TraceFormatInfo(Properties.Resources.STR_ERR_UNABLE_CONN_SERVER,
							   serverName, e);
					// Connection failures are reported with an empty source and end processing for
					// this server.
					errorList.Add(new Error(SeverityLevel.Error,
						String.Empty,
						Funcs.Formatter(Properties.Resources.STR_ERR_UNABLE_CONN_SERVER,
							serverName, e.Message)));
					return;
				}

				if (discoveryData == null || discoveryData.Node == null)
					return;

				try
				{
					CollectSpecifiedPathsInfo(discoveryData, errorList);
				}
				catch (Exception e)
				{
					Tracer.TraceFormatInfo("Cannot collect file paths for {0} \n at: {1}.",
						serverName, e);
					// Path collection failure is reported but not fatal; processing continues with
					// whatever paths were gathered, possibly none.
					errorList.Add(new Error(SeverityLevel.Error, serverName, e.Message));
				}
			}
			finally
			{
				blockingSectionTracker.ExitSection(Section.Validation);
			}

			// 2 Prepare
			dataSaver = CreateDataSaver(discoveryData, omitListStorage,
				out ServerSession prevSession);
			// No shares yields a warning only; collection and analysis still run.
			if ((discoveryData.SharePaths.Count == 0))
			{
				errorList.Add(new Error(SeverityLevel.Warning,
									   serverName,
									   Funcs.Formatter(Properties.Resources.NoFileShares,
													   serverName)));
				Tracer.TraceFormatInfo("No shares on server {0}", serverName);
			}
			// Every resource listener is told of each candidate security-log node, each call with
			// its own error listener writing into this DataSaver.
			foreach (BaseNode node in ShareHelper.GetPossibleSecurityLogNodes(dataSaver.SharePaths).Keys)
			{
				foreach (INodeListener listener in resourceListeners)
				{
					listener.OnNewNode(node, new ServerErrorListener(dataSaver.ServerName, new ErrorListener(dataSaver)));
				}
			}


			// End 2. Prepare
			// 3. save info to disk {
			try
			{
				new ServerInfoCollector(dataSaver, omitListStorage, m_nodeServerInfoProvider,
					m_taskInfo, blockingSectionTracker, m_timeTracker)
				{
					PreviousSession = prevSession,
					SitOnly = m_SitOnly
				}.CollectInfo();
			}
			catch (ThreadAbortException abort)
			{
				Tracer.TraceFormatInfo("Thread[{0}] aborted: {1}.", dataSaver.ServerName, abort);
			}
			catch (Exception exc)
			{
				// Other collection failures are stored in the DataSaver and processing moves on to
				// analysis.
				dataSaver.AddError(new ReportError(SeverityLevel.Error,
														dataSaver.ServerName,
														exc.Message));
				Tracer.TraceFormatInfo("Thread[{0}] aborted: {1}.", dataSaver.ServerName, exc);
			}
			// End 3. save }

			// 4.2 analize data {
			//if session import - skip
			if (m_SitOnly == false)
			{
				DataAnalyzer analyzer = new DataAnalyzer(m_taskInfo, Globals.Edition);

				FsEventOutputCounter siemResultCounter = null;
				AccumulatorFSObj tempAccumulator = null;
				try
				{
					blockingSectionTracker.EnterSection(Section.DataAnalysis);
					List<IOutputConveyer<FsEvent>> outputList = new List<IOutputConveyer<FsEvent>>();

					DateTime sessionStart = dataSaver.Session.StartTime;

					// The SIEM output is built only in the full edition with SIEM integration
					// enabled; if the event source check or output creation fails, a warning is
					// reported and analysis runs with the result output alone.
					if ((Globals.Edition == EditionType.FullEdition) && (m_taskInfo.SiemIntegration))
					{
						try
						{
							SiemEventLog.CheckSource();
							SiemEventLog log = new SiemEventLog();
							siemResultCounter = new FsEventOutputCounter(log.CreateOutput(dataSaver.MOName, dataSaver.ServerName));
							// WriteErrorHandler wraps each output with an ExceptionTracer.
							outputList.Add(new WriteErrorHandler<FsEvent>(CreateSiemOutputStack(sessionStart, omitListStorage, siemResultCounter), new ExceptionTracer()));
						}
						catch (Exception ex)
						{
							string message = Properties.Resources.SiemEventLogWriteError;
							Tracer.TraceFormatInfo(message, ex);
							errorList.Add(new Error(SeverityLevel.Warning,
												   Funcs.MachineName,
												   Funcs.Formatter(message, ex.Message)));
						}

					}

					FsEventOutputCounter resultCounter = new FsEventOutputCounter(m_resultOut);
					outputList.Add(new WriteErrorHandler<FsEvent>(CreateChangesOutputStack(sessionStart, omitListStorage, resultCounter), new ExceptionTracer()));

					// The changes file name is generated from the current UTC time and edition
					// inside the save directory.
					tempAccumulator = new AccumulatorFSObj(Funcs.Combine(dataSaver.SaveToDir,
						ServerSession.GenerateChangesFileName(DateTime.UtcNow, dataSaver.Edition)));

					// The delegate passed to CompositeOutput returns a clone of the event it
					// receives; the composite is then wrapped with the task's report options and
					// omit lists.
					CommonFiltersOutput output = new CommonFiltersOutput(
						new CompositeOutput<FsEvent>(outputList, delegate(FsEvent ev)
						{
							return (FsEvent)ev.Clone();
						}), m_taskInfo.ReportOptions, omitListStorage);

					analyzer.AnalyzeCollectedData(dataSaver, omitListStorage,
						m_nodeServerInfoProvider.GetServerTypeProvider(
							m_nodeServerInfoProvider.GetCredentials(dataSaver.ServerName)),
							m_nodeServerInfoProvider, output);

					// Flushed before being registered so the ChangesFile is built from the
					// completed accumulator; it is disposed in the finally whether or not analysis
					// succeeded.
					tempAccumulator.Flush();
					dataSaver.SessionData.AddChangesFile(new ChangesFile(tempAccumulator));

					// Traces counts for each changes file in the session, followed by the SIEM and
					// result output counters.
					foreach (ChangesFile chg in dataSaver.Session.Changes)
					{
						Tracer.TraceFormatInfo("{0}. Storable Written: Actual = {1}; Accesses = {2}",
							serverName, chg.ChangesCount, chg.AccessesCount);
					}
					if (siemResultCounter != null)
					{
						Tracer.TraceFormatInfo("{0}. SIEM Written: Actual = {1}; Accesses = {2}",
							serverName, siemResultCounter.ChangesCount, siemResultCounter.AccessesCount);
					}
					Tracer.TraceFormatInfo("{0}. Store Written Actual = {1}; Accesses = {2}",
						serverName, resultCounter.ChangesCount, resultCounter.AccessesCount);
				}
				catch (ThreadAbortException abort)
				{
					Tracer.TraceFormatInfo("Analyzing for {0} threw exception: {1}", dataSaver.ServerName, abort);
				}
				catch (Exception ex)
				{
					dataSaver.AddError(new ReportError(SeverityLevel.Error,
						dataSaver.ServerName, ex.Message));
					Tracer.TraceFormatInfo("Analyzing for {0} threw exception: {1}", dataSaver.ServerName, ex);
				}
				finally
				{

					blockingSectionTracker.ExitSection(Section.DataAnalysis);


					if (tempAccumulator != null)
					{
						tempAccumulator.Dispose();
					}
				}
			}
			// Recorded even when analysis was skipped or failed, so the next session's
			// CreateDataSaver picks up this mode and configuration.
			dataSaver.SessionData.LastProcMode = m_taskInfo.ProcMode;

			dataSaver.SessionData.LastConfiguration = new Configuration(m_taskInfo);
			// 5. Remove Old Session {
			try
			{
				// Only event-log and changes files of older sessions are removed; see
				// RemoveLastLogsFiles.
				if (Funcs.NeedRemoveFscrDumps())
				{
					RemoveLastLogsFiles(dataSaver.SaveToDir);
				}
			}
			catch (ThreadAbortException abort)
			{
				Tracer.TraceFormatInfo("Remove old sessions {0} threw exception: {1}", dataSaver.ServerName, abort);
			}
			catch (Exception exc)
			{
				dataSaver.AddError(new Error(SeverityLevel.Warning,
						dataSaver.ServerName, exc.Message));
				Tracer.TraceFormatInfo("Remove old sessions {0} threw exception: {1}", dataSaver.ServerName, exc);
			}
			// } End 5
			dataSaver.ReCreateTempDir();
		}

		/// <summary>
		/// Sorts sessions with ServerSessionComparer, always keeps the last two, and removes
		/// earlier ones that started before now minus the given months and days; for example with
		/// five sessions, months 1 and days 10, the first three are each checked against that
		/// limit.
		/// </summary>
		private void RemoveSessionsByDate(string path, int months, int days)
		{
			List<ServerSession> sessions = new List<ServerSession>(helper.GetServerSessions(path));
			sessions.Sort(new ServerSessionComparer());
			if (sessions.Count <= 2)
			{
				return;
			}
			sessions.RemoveRange(sessions.Count - 2, 2);
			DateTime limit;
			limit = DateTime.UtcNow;
			limit = limit.AddMonths(-months);
			limit = limit.AddDays(-days);
			foreach (ServerSession session in sessions)
			{
				if (session.StartTime < limit)
				{
					ServerSessionHelper.RemoveSessionData(path, session);
					Tracer.TraceFormatInfo(Properties.Resources.STR_BKM_REMOVE_SESSION, session.ServerName, session.StartTime);
				}
			}
		}

		private void RemoveSessionsByCount(string path, int countOfSessionsToRemove)
		{
			RemoveSessionsByCount(helper, path, countOfSessionsToRemove);
		}

		/// <summary>
		/// Keeps the last countOfSessionsToRemove sessions in comparer order and removes every
		/// earlier one; for example five sessions and a count of 2 remove three, while a count of 5
		/// or more removes none.
		/// </summary>
		internal static void RemoveSessionsByCount(ServerSessionHelper helper, string path, int countOfSessionsToRemove)
		{
			List<ServerSession> sessions = new List<ServerSession>(helper.GetServerSessions(path));
			sessions.Sort(new ServerSessionComparer());
			if (sessions.Count <= countOfSessionsToRemove)
				return;

			sessions.RemoveRange(sessions.Count - countOfSessionsToRemove, countOfSessionsToRemove);

			foreach (ServerSession session in sessions)
			{
				ServerSessionHelper.RemoveSessionData(path, session);
				Tracer.TraceFormatInfo(Properties.Resources.STR_BKM_REMOVE_SESSION, session.ServerName, session.StartTime);
			}
		}

		/// <summary>
		/// Deletes file-system snapshot and AD-user snapshot files of every session except the last
		/// in listed order; each failed deletion becomes a warning and the loop continues.
		/// </summary>
		private void RemoveSnapshots(string path, IErrorListener errorHandler)
		{
			List<ServerSession> sessions = new List<ServerSession>(helper.GetServerSessions(path));
			ServerSession lastSession = null;
			foreach (ServerSession session in sessions)
			{
				lastSession = session;
				// IndexOf locates the current session so the last one in the list keeps its
				// snapshots.
				if (sessions.IndexOf(lastSession) == sessions.Count - 1)
					continue;
				foreach (FileSystemSnapshotFile adGroupsSnapshot in lastSession.FileSystemSnapshots)
				{
					string snapshotFile = Funcs.Combine(path, adGroupsSnapshot.FileName);
					try
					{
						if (File.Exists(snapshotFile))
							File.Delete(snapshotFile);
					}
					catch (Exception ex)
					{
						errorHandler.Add(new Error(SeverityLevel.Warning,
												   Funcs.MachineName,
												   Funcs.CurrentCultureFormatter(
													   Properties.Resources.RepositoryFileReadError,
													   snapshotFile, ex)));
					}
				}
				foreach (string adUsersSnapshot in lastSession.AdUsersSnapshots)
				{
					string snapshotFile = Funcs.Combine(path, adUsersSnapshot);
					try
					{
						if (File.Exists(snapshotFile))
							File.Delete(snapshotFile);
					}
					catch (Exception ex)
					{
						errorHandler.Add(new Error(SeverityLevel.Warning,
												   Funcs.MachineName,
												   Funcs.CurrentCultureFormatter(
													   Properties.Resources.RepositoryFileReadError,
													   snapshotFile, ex)));
					}
				}
			}
		}

		/// <summary>
		/// Considers only sessions that have event logs, keeps those of the last such session and
		/// deletes the rest, silently ignoring failed deletions.
		/// </summary>
		private void RemoveArchiveLogs(string path)
		{
			List<ServerSession> sessions = new List<ServerSession>(helper.GetServerSessions(path));

			List<ServerSession> foundSessions = sessions.FindAll(
				delegate(ServerSession session) { return session.EventLogs.Count > 0; });
			foreach (ServerSession session in foundSessions)
			{
				if (foundSessions.IndexOf(session) == foundSessions.Count - 1)
				{
					continue;
				}
				foreach (EventLogFile log in session.EventLogs)
				{
					string fileName = Funcs.Combine(path, log.FileName);
					try
					{
						if (File.Exists(fileName))
							File.Delete(fileName);
					}
					catch (Exception)
					{
					}
				}
			}
		}

		/// <summary>
		/// Sorts sessions, keeps the newest by comparer order and deletes event-log and changes
		/// files of all earlier ones; with one or no session nothing is removed, and deletion
		/// failures are ignored.
		/// </summary>
		private void RemoveLastLogsFiles(string path)
		{
			List<ServerSession> sessions = new List<ServerSession>(helper.GetServerSessions(path));
			sessions.Sort(new ServerSessionComparer());
			if (sessions.Count <= 1)
			{
				return;
			}
			else
			{
				sessions = sessions.GetRange(0, sessions.Count - 1);
			}
			foreach (ServerSession session in sessions)
			{
				foreach (EventLogFile log in session.EventLogs)
				{
					string fileName = Funcs.Combine(path, log.FileName);
					try
					{
						if (File.Exists(fileName))
							File.Delete(fileName);
					}
					catch (Exception)
					{
					}
				}
				foreach (ChangesFile changes in session.Changes)
				{
					string changesName = Funcs.Combine(path, changes.FileName);
					try
					{
						if (File.Exists(changesName))
							File.Delete(changesName);
					}
					catch (Exception)
					{
					}
				}
			}
		}

		/// <summary>
		/// Filters are added in this order: UserStub with an empty user name, then the omit-store
		/// list.
		/// </summary>
		private static IOutputConveyer<FsEvent> CreateChangesOutputStack(DateTime sessionStart, IOmitListProvider omitListStorage, IOutputConveyer<FsEvent> outputConveyer)
		{
			List<IFilter<FsEvent>> filterStack = new List<IFilter<FsEvent>>();
			filterStack.Add(new UserStub(sessionStart, String.Empty));
			filterStack.Add(omitListStorage.GetOmitStoreList());
			FilterChain<FsEvent> chain = new FilterChain<FsEvent>(filterStack);
			return chain.CreateOutputConveyer(outputConveyer);
		}

		private IOutputConveyer<FsEvent> CreateSiemOutputStack(DateTime sessionStart, IOmitListProvider omitListStorage,
			IOutputConveyer<FsEvent> outputConveyer)
		{
			return CreateEventOutputStack(sessionStart, omitListStorage, outputConveyer);
		}


		/// <summary>
		/// Filters are added in this order: UserStub with the System user name, the omit-store
		/// list, UserSplitter, then the omit-report list.
		/// </summary>
		private IOutputConveyer<FsEvent> CreateEventOutputStack(DateTime sessionStart, IOmitListProvider omitListStorage,
			IOutputConveyer<FsEvent> outputConveyer)
		{
			List<IFilter<FsEvent>> filterStack = new List<IFilter<FsEvent>>();
			filterStack.Add(new UserStub(sessionStart, Properties.TechnicalResources.System));
			filterStack.Add(omitListStorage.GetOmitStoreList());
			filterStack.Add(new UserSplitter());
			filterStack.Add(omitListStorage.GetOmitReportList());
			FilterChain<FsEvent> chain = new FilterChain<FsEvent>(filterStack);
			return chain.CreateOutputConveyer(outputConveyer);
		}
	} // class ServerProcessor
} // namespace FSCRLib.Impl

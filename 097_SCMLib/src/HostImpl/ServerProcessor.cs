/*
 * Runs one monitoring-plan refresh for a single server on a worker thread. The steps are: discover
 * the server node, optionally sync session data with an agent or host, refresh user-active flags,
 * create or resume a session, collect server data, analyze it into events for the output conveyer,
 * then close and save the session and prune old session files. An external cancellation token is
 * bridged through Stop to an internal token source, and Work receives only the internal token. The
 * working session is kept in scHostSession between runs; each run starts from it and writes back a
 * copy of the session it used once that session exists.
 */
using System;
using System.IO;
using System.Threading;
using System.Collections.Generic;
using remotinghost;
using SCMLib.Streams.Util;
using SCMLib.DatabaseManagement;
using SCMLib.ServerSessions.Version4;
using SCMLib.ServerSessions.Listeners;
using SCMLib.ServerAnalysis;
using SCMLib.ConfServer.DataCollection;
using Ellavan.WSA.Common;
using SCMLib.ServerSessions;
using SCMLib.Impl;
using SCMLib.Properties;
using SCMLib.ThreadManagement;
using SCMLib.Omits;
using SCMLib.EventAnalysis.Filters;
using System.Net;
using SCMLib.ServerSessions.Version3;
using SCMLib.Agent;
using ServerSession = SCMLib.ServerSessions.Version4.ServerSession;

namespace SCMLib.HostImpl
{
    #region ServerProcessor
    public class ServerProcessor : ThreadWrapper
    {
        #region IsAgent property
        /// <summary>
        /// Static, so the flag is shared by every processor in the process rather than set per
        /// server.
        /// </summary>
        private static bool _isAgent = false;
        public static bool IsAgent
        {
            get { return _isAgent; }
            set { _isAgent = value; }
        }
        #endregion

        #region ServerName, PlanId, ActivityStatus properties
        /// <summary>
        /// The server name is the plan-server key given at construction, so it stays fixed for the
        /// processor's lifetime.
        /// </summary>
        public string ServerName { get { return planServerKey; } }
        public string MonitoringPlanId { get { return options.MonitoringPlanId; } }
        #endregion

        #region IStatusProvider Members
        /// <summary>
        /// Both trackers are injected and only read here; the Status properties below pass their
        /// current state straight through.
        /// </summary>
        private readonly IStatusProvider activityTracker, autoConfigTracker;
        public EllaVan.ChangeReporterConfigurator.DataCollectionStatus.State ActivityStatus { get { return activityTracker.Status; } }
        public EllaVan.ChangeReporterConfigurator.DataCollectionStatus.State AuditAutoConfStatus { get { return autoConfigTracker.Status; } }
        #endregion

        #region scHostSession property
        /// <summary>
        /// Session state carried between runs: CreateNewSession either resumes from it or inherits
        /// its last settings, and Work replaces it with the new session's copy.
        /// </summary>
        private ServerSession scHostSession;
        public ServerSession SessionCopy
        {
            // Callers get the result of Funcs.DeepCopy, not the reference that Work reassigns.
            get { return Funcs.DeepCopy(scHostSession); }
        }
        #endregion

        #region Parameters
        readonly IOutputConveyer<ScEvent> eventStreamWriter;
        readonly ServerProcessorOptions options;
        readonly System.Net.NetworkCredential userCredentials;
        readonly remotinghost.RemoteActivatorManager remoteActivatorManager;
        readonly IOmitListProvider omitListProvider;
        readonly IErrorListener errorListener, autoConfigErrorListener;
        /// <summary>
        /// Optional callback; when it is null, Work skips the user-active flag refresh.
        /// </summary>
        private Action<List<string>> updateActiveFlags;
        /// <summary>
        /// Created in ThreadImpl for each run and cancelled by Stop; it is null until the thread
        /// starts, which is why Stop checks it.
        /// </summary>
        private SCMLib.ThreadManagement.CancellationTokenSource cts;
        /// <summary>
        /// Work enters and exits its validation and data analysis sections on this tracker, and
        /// ServerInfoCollector also receives it.
        /// </summary>
        readonly BlokingSectionTracker refreshSectTracker = new BlokingSectionTracker();
        readonly string planServerKey;
        /// <summary>
        /// External token from the caller; ThreadImpl registers a wait on its handle so that
        /// signalling it calls Stop.
        /// </summary>
        readonly Ellavan.WSA.Common.ICancellationToken cancelToken;

        /// <summary>
        /// Only stores dependencies; no discovery or collection happens until ThreadImpl runs.
        /// </summary>
        internal ServerProcessor(string planServerKey
            , ServerSession scHostSession
            , ServerProcessorOptions options
            , IOmitListProvider omitListProvider
            , System.Net.NetworkCredential userCredentials
            , Ellavan.WSA.Common.ICancellationToken cancelToken
            , remotinghost.RemoteActivatorManager remoteActivatorManager
            , IOutputConveyer<ScEvent> eventStreamWriter
            , IErrorListener errorListener
            , IStatusProvider refreshStatusTracker
            , IErrorListener autoConfigErrorListener
            , IStatusProvider autoConfigTracker
            , ISectionTracker sectionTracker
            , Action<List<string>> updateActiveFlags)
        {
            this.planServerKey = planServerKey;
            this.scHostSession = scHostSession;
            this.options = options;
            this.omitListProvider = omitListProvider;
            this.cancelToken = cancelToken;
            this.userCredentials = userCredentials;
            this.remoteActivatorManager = remoteActivatorManager;
            this.eventStreamWriter = eventStreamWriter;
            this.errorListener = errorListener;
            this.activityTracker = refreshStatusTracker;

            this.autoConfigErrorListener = autoConfigErrorListener;
            this.autoConfigTracker = autoConfigTracker;

            // The external section tracker is optional; when given, it is added to the local
            // refreshSectTracker that Work uses.
            if (sectionTracker != null)
                refreshSectTracker.AddTracker(sectionTracker, false);

            this.updateActiveFlags = updateActiveFlags;
        }
        #endregion

        #region Tool Methods
        /// <summary>
        /// Removes sessions older than the specified period, always keeping the last two sessions
        /// </summary>
        /// <param name="sessionDir">Directory that contains all sessions</param>
        /// <param name="numOfMonths">Number of months, to store
        /// Data stored for less or equal time is kept</param>
        /// <param name="numOfDays">Number of days to store</param>
        public static void RemoveSessionsByDate(string sessionDir, int numOfMonths, int numOfDays)
        {
            var serverSessions = ServerSessionHelper.GetServerSessions(sessionDir);
            // Sorting uses the sessions' own ordering; the two entries left at the end after
            // sorting are the ones kept.
            serverSessions.Sort();

            // With two or fewer sessions there is nothing beyond the kept pair, so the method
            // returns without deleting anything.
            if (serverSessions.Count <= 2)
                return;
            serverSessions.RemoveRange(serverSessions.Count - 2, 2);

            // The cutoff goes back months, then days, from now in UTC. Work passes 0 and 0, so the
            // cutoff is the current time and every remaining session that started before it is
            // removed. Example: with five sessions, the last two after sorting survive and the
            // first three are removed.
            var outdatedDate = DateTime.UtcNow.AddMonths(-numOfMonths).AddDays(-numOfDays);
            foreach (var serverSession in serverSessions)
            {
                // Strictly earlier, so a session starting exactly at the cutoff is kept.
                if (serverSession.SessionTime.Start < outdatedDate)
                {
                    ServerSessionHelper.RemoveSessionData(sessionDir, serverSession);
                    Tracer.TraceFormatInfo(Resources.STR_REMOVING_OLD_SESSION_DATA, serverSession.ServerName, serverSession.SessionTime.Start);
                }
            }
        }

        public override void Stop()
        {
            // The base stop runs first, then the internal token is cancelled so that collection
            // and analysis, which receive that token, see the cancellation.
            base.Stop();
            // cts is null before ThreadImpl has started, in which case only the base stop runs.
            if (cts != null)
            {
                cts.Cancel();
                Tracer.TraceFormatInfo(Resources.STR_SRV_PROC_IS_STOPPED, MonitoringPlanId, ServerName);
            }

        }

        /// <summary>
        /// Collects node info for the server and adds it to the node list, returning it only if no
        /// equal node under the list's comparer was already there; otherwise it returns null. Node
        /// collection runs outside the try, so its exceptions go to the caller, while connection
        /// errors it reports are gathered in connectionErrorList.
        /// </summary>
        protected static BaseNode PerformDiscovery(string serverName, HashSet20<BaseNode> nodeList, ServerDiscoveryOptions opt, IErrorListener errorList)
        {
            var connectionErrorList = new List<Exception>();
            var currentNode = ServerHelper.CollectNodeInfo(serverName, opt, new ErrorsToList2(connectionErrorList));
            BaseNode resultNode = null;

            try
            {
                // Contains and Put run under one lock so two callers sharing the list cannot both
                // add an equal node.
                lock (nodeList)
                {
                    if (!nodeList.Contains(currentNode))
                    {
                        nodeList.Put(currentNode);
                        resultNode = currentNode;
                    }
                    else
                    {
                        // Server present in list
                        var duplicate = nodeList.Get(currentNode);
                        Tracer.TraceFormatInfo(Resources.SERVER_ALREADY_PRESENT, currentNode.ServerData.ServerName, duplicate.ServerData.ServerName);
                    }
                }
            }
            catch (Exception networkError)
            {
                // MatchErrors picks the exception to report from the gathered connection errors
                // and the thrown one; its message goes into both the error entry and the trace.
                var real = ServerHelper.MatchErrors(connectionErrorList, networkError);
                var msg = Resources.STR_ERR_UNABLE_CONN_SERVER_AR;
                var scEx = new SCMLib.ServerSessions.Error(SeverityLevel.Error, currentNode.ServerData.ServerName, string.Format(msg, currentNode.ServerData.ServerName, real.Message));
                errorList.Add(scEx);
                Tracer.TraceFormatInfo(msg, currentNode.ServerData.ServerName, real); ;
            }

            // Null on a duplicate or on a caught failure; Work treats null as nothing to process.
            return resultNode;
        }

        protected override void ThreadImpl()
        {
            // will be deleted after session process if it was not null
            TempPathCleaner tempPath = null;
            RegisteredWaitHandle handle = null;

            try
            {
                // Tags this thread's trace output with the monitoring plan id.
                var oldTraceId = Funcs.Formatter(Resources.STR_SERVER_PROCESSOR_ID_TEMPLATE, MonitoringPlanId);
                Tracer.ThreadLocalSourceId = oldTraceId;

                // A fresh internal source for each run; Work receives its token rather than the
                // external one.
                cts = new SCMLib.ThreadManagement.CancellationTokenSource();

                // Waits on the external token's handle with an infinite timeout (-1) and
                // execute-once set, so the callback fires at most once, when the token is
                // signalled, and calls Stop.
                handle = ThreadPool.RegisterWaitForSingleObject(cancelToken.WaitHandle,
                (state, timeout) =>
                {
                    this.Stop();
                },
                null,
                -1,
                true
                );

                // Built only after the wait is registered; if anything earlier throws, tempPath
                // stays null and the finally block skips it.
                tempPath = new TempPathCleaner(options.TempDir);
                Work(cts.Token);
            }
            finally
            {
                tempPath?.Dispose();

                // Unregistering keeps the callback from calling Stop after the run has ended; this
                // is skipped when no external token was supplied.
                if (cancelToken != null)
                    handle?.Unregister(null);

                cts?.Dispose();
            }
        }

        /// <summary>
        /// Deletes the snapshot files of every session except the last in the list for the
        /// directory, leaving the session records themselves; a file that cannot be deleted is
        /// traced and skipped.
        /// </summary>
        private static void RemoveExtraData(string path)
        {
            var serverSessionList = ServerSessionHelper.GetServerSessions(path);
            foreach (var serverSession in serverSessionList)
            {
                // IndexOf gives the current session's position; only the final entry is skipped,
                // so its snapshots are kept.
                if (serverSessionList.IndexOf(serverSession) == serverSessionList.Count - 1)
                    continue;

                foreach (var snapshot in serverSession.SystemSnapshots)
                {
                    var filePath = Funcs.Combine(path, snapshot.FileName);
                    try
                    {
                        if (File.Exists(filePath))
                            File.Delete(filePath);
                    }
                    catch (Exception ex)
                    {
                        Tracer.TraceFormatInfo(Resources.CANNOT_DELETE_SNAPSHOT, filePath, ex);
                    }
                }
            }
        }

        /// <summary>
        /// Of the sessions that reference event log files, deletes those files for all but the last
        /// such session; delete failures are ignored.
        /// </summary>
        private static void DeleteOldSnaphostsFiles(string path)
        {
            var serverSessionList = ServerSessionHelper.GetServerSessions(path);
            // Sessions without event logs are filtered out first, so the session kept is the last
            // one that actually has event logs, not simply the last session.
            var oldSessions = serverSessionList.FindAll(x => x.EventLogs.Count != 0);

            foreach (var serverSession in oldSessions)
            {
                if (oldSessions.IndexOf(serverSession) == oldSessions.Count - 1)
                    continue;

                foreach (var evt in serverSession.EventLogs)
                {
                    var sitFilePathOld = Funcs.Combine(path, evt.FileName);
                    try
                    {
                        if (File.Exists(sitFilePathOld))
                            File.Delete(sitFilePathOld);
                    }
                    catch
                    {
                        // Never mind
                    }
                }
            }
        }

        private void Work(Ellavan.WSA.Common.ICancellationToken cToken)
        {
            // DISCOVERY STAGE
            BaseNode node = null;
            // Falls back to default discovery options when the plan gives none.
            var discoveryOptions = options.DiscoveryOptions ?? ServerDiscoveryOptions.Default;
            try
            {
                // The section is exited in the finally block, so a failed discovery still ends the
                // validation section.
                refreshSectTracker.EnterSection(Impl.Section.Validation);
                node = PerformDiscovery(ServerName,
                    new HashSet20<BaseNode>(new NodeComparerByAccountDomainSidAndServerSid<BaseNode>()), discoveryOptions, errorListener);
            }
            catch (Exception ex)
            {
                var real = ex;
                Tracer.TraceFormatInfo(Resources.UvblStrUnableConnServerAr, ServerName, real);
                // An exception escaping PerformDiscovery, such as one from node collection, ends
                // the run with one error entry for this server.
                errorListener.Add(new Error(SeverityLevel.Error, ServerName, real.Message));
                return;
            }
            finally
            {
                refreshSectTracker.ExitSection(Impl.Section.Validation);
            }

            // A null node also results when PerformDiscovery caught a connection error and already
            // reported it, so returning here adds no second error.
            if (node == null) // we check, if server node was already handled before => node is null
                return;

            try
            {
                // Sync failures are only traced; the run goes on to merge whatever data is already
                // present.
                if (options.SyncMode != SyncModeType.None)
                {
                    Tracer.TraceInfo(Resources.STR_SYNC_SESSION_BEGIN);
                    // FromAgentToHost pulls over a named pipe, and FromHostToAgent downloads the
                    // session from the host over HTTP into the working directory. Any other mode
                    // except None does nothing here.
                    if (options.SyncMode == SyncModeType.FromAgentToHost)
                    {
                        PullSession();
                    }
                    else if (options.SyncMode == SyncModeType.FromHostToAgent)
                    {
                        this.SendSession(options.SyncOp.HostAddress, options.SyncOp.HostPort);
                    }
                }
            }
            catch (Exception ex)
            {
                Tracer.TraceFormatInfo("Unable to syncronize data for MonitoringPlan ({0}), Server: ({1}). Error: {2}. Data merging will be started now.", MonitoringPlanId, ServerName, ex);
            }

            try
            {
                // update active flags
                if (this.updateActiveFlags != null)
                {
                    // Flags come from the server's usage statistics, read with the run's
                    // credentials; any failure is traced and processing continues.
                    var provider = new SCMLib.UsageStatistics.UsageStatisticsDataProvider(ServerName, userCredentials);
                    this.updateActiveFlags(provider.GetActiveFlags());
                }
            }
            catch (Exception ex)
            {
                Tracer.TraceFormatInfo("Unable to update UserActive flags for MonitoringPlan ({0}), Server: ({1}). Error: {2}. Data merging will be continued now.", MonitoringPlanId, ServerName, ex);
            }

            ServerSessions.DataSaver serverSession = null;
            try
            {
                try
                {
                    // The new saver resumes an unclosed previous session or inherits settings from
                    // a closed one. scHostSession is replaced at once with its copy, so the new
                    // session is what is kept even if a later step fails.
                    serverSession = CreateNewSession(scHostSession, node);
                    // Save session copy to local host
                    scHostSession = serverSession.SessionCopy;
                }
                catch (Exception ex)
                {
                    Tracer.TraceFormatInfo(Resources.STR_ERROR_CANNOT_CREATE_OR_LOAD_SESSION, ServerName, ex);
                    errorListener.Add(new Error(SeverityLevel.Error, ServerName, ex.Message));
                    // Without a session nothing else can run, so the error is reported and the run
                    // ends; serverSession stays null and the finally block does nothing.
                    return;
                }

                // Wraps the event writer so the number of events emitted during analysis can be
                // traced afterward.
                var scEventCounter = new ScEventOutputCounter(eventStreamWriter);

                var resolvers = new List<string>();//resolve RDR1 => RDR0
                resolvers.Add(serverSession.ServerName);
                // The global catalog is added only when the node has a domain DNS name; failing to
                // find it is traced and resolution proceeds with the server name alone.
                if (serverSession.Node.ServerData.DomainDnsName != null)
                {
                    try
                    {
                        resolvers.Add(SCMLib.Agent.SidTranslator.GetGlobalCatalogNameByDomain(serverSession.Node.ServerData.DomainDnsName));
                    }
                    catch (Exception ex)
                    {
                        Tracer.TraceFormatInfo(Resources.STR_CAN_NOT_GET_GC_NAME, serverSession.ServerName, ex);
                    }
                }

                // Both resolvers use the same list: the server first, then the global catalog if
                // it was found.
                var sidTranslator = new SCMLib.Agent.SidTranslator(
                        new SidResolver(resolvers));
                var nameResolver = new SCMLib.EventAnalysis.Filters.NameResolver(resolvers);

                // A session already in DataAnalysis had its collection finished before, so
                // collection is skipped and analysis runs on the stored data.
                if (serverSession.SessionStage != SessionStageType.DataAnalysis)
                {
                    serverSession.SessionStage = SessionStageType.DataCollection;

                    try
                    {
                        var infoCollector = new ServerInfoCollector(serverSession, options, userCredentials,
                            remoteActivatorManager, refreshSectTracker, omitListProvider, errorListener,
                             autoConfigErrorListener);
                        infoCollector.CollectInfo(sidTranslator, cToken);
                    }
                    catch (System.Threading.ThreadAbortException abEx)
                    {
                        Tracer.TraceFormatInfo(Resources.STR_SESSION_OPERATION_WAS_ABORTED, serverSession.ServerName, abEx);
                    }
                    catch (OperationCanceledException cancelEx)
                    {
                        Tracer.TraceFormatInfo(Resources.STR_SESSION_OPERATION_WAS_CANCELED, serverSession.ServerName, cancelEx);
                        // Cancellation ends the run before analysis; the outer finally block still
                        // stores the session copy and disposes the saver.
                        return;
                    }
                    catch (Exception ex)
                    {
                        // Other collection errors are reported but do not stop the run, so
                        // analysis still processes whatever was collected.
                        var errorMsg = string.Format(Resources.DataAnalysisErrors, serverSession.ServerName, ex.Message);
                        errorListener.Add(new Error(SeverityLevel.Error, serverSession.ServerName, errorMsg));
                        Tracer.TraceFormatInfo(Resources.STR_SESSION_OPERATION_WAS_ABORTED, serverSession.ServerName, ex);
                    }
                }

                // The stage is saved before analysis starts, so a session interrupted during
                // analysis is recorded as already past collection.
                serverSession.SessionStage = SessionStageType.DataAnalysis;
                serverSession.SaveSession(false);
                // The analyzer uses the plan configuration, both resolvers and the custom registry
                // keys, and writes events through scEventCounter.
                var da = new DataAnalyzer(options.Config, sidTranslator, nameResolver,
                    omitListProvider.GetCustomRegistryKeysList(), errorListener, options.UseDotNetToCollectEventLogs);
                try
                {
                    refreshSectTracker.EnterSection(Impl.Section.DataAnalysis);
                    Tracer.TraceFormatInfo(Resources.STR_START_SESSION_DATA_ANALYSIS, serverSession.ServerName);
                    // Timing and the DataAnalysis section bracket the analyze call; End is set
                    // only when analysis returns normally.
                    serverSession.DataAnalysisTime.Start = DateTime.UtcNow;
                    da.AnalyzeCollectedData(serverSession, scEventCounter, cToken);
                    serverSession.DataAnalysisTime.End = DateTime.UtcNow;

                    Tracer.TraceFormatInfo(Resources.STR_END_SESSION_DATA_ANALYSIS, serverSession.ServerName);
                }
                catch (System.Threading.ThreadAbortException abEx)
                {
                    Tracer.TraceFormatInfo(Resources.STR_SESSION_OPERATION_WAS_CANCELED, serverSession.ServerName, abEx);
                }
                catch (OperationCanceledException cancelEx)
                {
                    Tracer.TraceFormatInfo(Resources.STR_SESSION_OPERATION_WAS_CANCELED, serverSession.ServerName, cancelEx);
                    // On cancellation the session is left unclosed, with its saved stage already
                    // set to DataAnalysis.
                    return;
                }
                catch (Exception ex)
                {
                    // Analysis errors are reported, and the session is still closed and saved
                    // below.
                    var errorMsg = string.Format(Resources.DataAnalysisErrors, serverSession.ServerName, ex.Message);
                    errorListener.Add(new Error(SeverityLevel.Error, serverSession.ServerName, errorMsg));
                    Tracer.TraceFormatInfo(Resources.STR_SESSION_OPERATION_WAS_CANCELED, serverSession.ServerName, ex);
                }
                finally
                {
                    refreshSectTracker.ExitSection(Impl.Section.DataAnalysis);
                }
                Tracer.TraceFormatInfo(Resources.STR_SCEVENT_COUNTER_VALUE, serverSession.ServerName, scEventCounter.Count);

                // These become the baseline a later run inherits when CreateNewSession finds this
                // session closed.
                serverSession.LastConfiguration = options.Config;
                serverSession.LastCustomRegistryKeys = omitListProvider.GetCustomRegistryKeysList()
                        .GetRegistryKeys(serverSession.ServerName);
                // CloseSession runs before the final save; CreateNewSession checks IsClosed on the
                // previous session to decide between inheriting and resuming.
                serverSession.CloseSession();
                serverSession.SaveSession(true);
                // Per-step timings are traced only with the .NET event log path and the most
                // verbose trace level.
                if (options.UseDotNetToCollectEventLogs && Tracer.TraceLevel == (uint)Tracer.Level.Level100)
                {
                    serverSession.TraceTimings();
                }

                try
                {
                    // Pruning runs only after the session is closed and saved; a failure is
                    // reported as a server error but leaves the saved session in place.
                    if (options.RemoveOldSnapshotAndEventLogs)
                    {
                        // Get rid of old sessions data
                        RemoveSessionsByDate(serverSession.SaveToDir, 0, 0);
                        // Order matters: sessions started before now, except the last two, are
                        // removed first, then old event log files, then the snapshot files of all
                        // but the last remaining session.
                        DeleteOldSnaphostsFiles(serverSession.SaveToDir);
                        RemoveExtraData(serverSession.SaveToDir);
                    }
                    else
                    {
                        Tracer.TraceInfo(Resources.STR_KEEP_OLD_SESSIONS);
                    }
                }
                catch (System.Threading.ThreadAbortException abEx)
                {
                    Tracer.TraceFormatInfo(Resources.STR_SESSION_OPERATION_WAS_ABORTED, serverSession.ServerName, abEx);
                }
                catch (Exception ex)
                {
                    errorListener.Add(new Error(SeverityLevel.Error, serverSession.ServerName, ex.Message));
                    Tracer.TraceFormatInfo(Resources.STR_SESSION_OPERATION_WAS_ABORTED, serverSession.ServerName, ex);
                }
                Tracer.TraceInfo(Resources.STR_DATA_ANALYSIS_TO + serverSession.ServerName);
            }
            finally
            {
                // Runs on every exit after a saver was created, including cancellation, so
                // scHostSession holds the latest state before the saver is disposed.
                if (serverSession != null)
                {
                    scHostSession = serverSession.SessionCopy;
                    serverSession.Dispose();
                }
            }
        }

        /// <summary>
        /// Asks the agent on the server, over its named pipe, to pull the session for this plan and
        /// server; the pipe session is disposed whether the call returns or throws.
        /// </summary>
        private void PullSession()
        {
            Tracer.TraceInfo(Resources.STR_PULLING_SESSION_FROM_AGENT + ServerName + "\t" + Environment.MachineName + "\t");

            using (var clientSession = new SCMLib.Agent.NamedPipe.ClientSession(ServerName, Globals.AgentPipeName))
            {
                var ah = new SCMLib.Agent.NamedPipe.AgentHelper(clientSession);
                ah.PullSession(MonitoringPlanId, ServerName);
            }
        }

        /// <summary>
        /// Downloads this plan's session archive from the host in chunks, unpacks it and moves the
        /// files into the working directory. If the host reports no data, it returns without
        /// touching the working directory.
        /// </summary>
        private void SendSession(string hostServer, int port)
        {
            //sending session data
            Tracer.TraceInfo(Resources.STR_SENDING_SESSION_TO_HOST + hostServer + Resources.STR_FOR_SERVER_ON_AGENT + ServerName + "\t");

            var request = new SCMLib.Agent.Http.Operations.ReceiveSessionDataOperation.SessionDataRequest();
            request.AgentId = AgentConfigurator.AgentId;
            // A new DataStreamId is made for each call, and Offset advances with each chunk
            // received.
            request.DataStreamId = Guid.NewGuid();
            request.MonitoringPlanId = this.MonitoringPlanId;
            request.ServerName = this.ServerName;
            request.Length = 256 * 1024; // send 256 KB at once
            request.Offset = 0;

            string tempFile;
            // A randomly named subdirectory of TempDir holds the archive and the unpack folder,
            // and it is cleaned up when the using block ends, including on the early return.
            using (var outerTempPath = new TempPathCleaner(Funcs.Combine(options.TempDir, System.IO.Path.GetRandomFileName())))
            {
                System.IO.Directory.CreateDirectory(outerTempPath.TempDirectoryPath);
                tempFile = Funcs.Combine(outerTempPath.TempDirectoryPath, "svrdata.zip");
                // The archive file is opened with CreateNew, which throws if the file already
                // exists; the freshly created random directory keeps it new.
                using (var clientSession = new SCMLib.Agent.Http.ClientSession(hostServer, port, true, AgentConfigurator.UseSSL2Host))
                using (var outFile = new FileStream(tempFile, FileMode.CreateNew))
                {
                    var ah = new SCMLib.Agent.Http.AgentHelper(clientSession);

                    while (true)
                    {
                        var data = ah.ReceiveSessionData(request);
                        // A full length of zero or missing data means the host has no session for
                        // this plan and server.
                        if (data.FullLength != 0L && data.Data != null)
                        {
                            outFile.Write(data.Data, 0, data.Data.Length);
                            request.Offset += data.Data.Length;

                            // Example: with a FullLength of 600 KB and replies of up to 256 KB,
                            // the offsets go 256, 512, 600, and the loop stops after the third
                            // chunk.
                            if (request.Offset >= data.FullLength)
                                break;
                        }
                        else
                        {
                            Tracer.TraceInfo(Resources.STR_SESSION_IS_NOT_AVAILABLE_ON_THE_AGENT + this.MonitoringPlanId + "; " + Resources.STR_SERVER + this.ServerName);
                            return;
                        }
                    }
                }

                var unpackPath = Funcs.Combine(outerTempPath.TempDirectoryPath, "Unpack_Dir");
                // Unpacking happens after the file stream is closed, so the whole archive is on
                // disk.
                SitDataReceiver.UnpackFiles(tempFile, unpackPath);

                foreach (var filePath in System.IO.Directory.GetFiles(unpackPath))
                {
                    // Files are moved flat by name into WorkingDir; File.Move throws if a file of
                    // that name already exists there.
                    System.IO.File.Move(filePath, Funcs.Combine(options.WorkingDir, System.IO.Path.GetFileName(filePath)));
                }
            }
        }

        /// <summary>
        /// Builds a DataSaver in WorkingDir for the node. A closed previous session passes on its
        /// last configuration, registry keys and event log positions, plus the event-based offset
        /// unless the .NET event log path is used. An unclosed previous session is loaded so its
        /// run is resumed.
        /// </summary>
        private DataSaver CreateNewSession(ServerSession previousSession, BaseNode node)
        {
            var oldTime = DateTime.Now;
            Tracer.TraceFormatInfo(Resources.STR_START_PREPARE_DATA_FOR_SESSION, node.ServerData.ServerName, oldTime.ToLongTimeString());
            Tracer.TraceFormatInfo(Resources.STR_PROPER_NEW_SESSION, node.ServerData.ServerName);
            Directory.CreateDirectory(options.WorkingDir);
            var session = new DataSaver(options.WorkingDir, node, options.ItemDisplayName, options.ItemType);

            if (previousSession != null && previousSession.IsClosed)
            {
                session.LastConfiguration = previousSession.LastConfiguration;
                session.LastCustomRegistryKeys = previousSession.LastCustomRegistryKeys;
                session.LastEventLogPositions = previousSession.LastEventLogPositions;
                if (!options.UseDotNetToCollectEventLogs)
                    session.AnalizedEventbasedOffset = previousSession.AnalizedEventbasedOffset;
            }
            else if (previousSession != null)
            {
                session.LoadSession(previousSession, true);
            }

            // The node is stored as a copy, replacing any node set by LoadSession, and the session
            // is saved before it is returned.
            session.Node = Funcs.DeepCopy(node);
            session.SaveSession(false);

            return session;
        }
        #endregion
    }
    #endregion
}

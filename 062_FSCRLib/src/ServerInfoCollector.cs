/*
 * Runs one data-collection pass over the file servers behind a session's share paths. CollectInfo
 * starts one NodeThread for each node that still has paths left after the omit list is applied,
 * and each thread calls ProcessServer for its node. ProcessServer connects to an agent where it
 * can, then schedules the SACL task, collects the file-system snapshot, security events, audit
 * state and volume maps, choosing agent-side or direct calls by server type. All threads share the
 * DataSaver, the error listener, one SharedReservation and, when a snapshot is wanted, one
 * DistributedSnapshot. The agent storage GUID is fixed before any thread starts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.AccessControl;

using FSCRLib.Agent;
using FSCRLib.Agent.Operations;
using FSCRLib.Agent.Version0;
using FSCRLib.AuditConfigurator.Celerra;
using FSCRLib.AuditConfigurator.Isilon;
using FSCRLib.AuditConfigurator.NetApp.CMode;
using FSCRLib.AuditConfigurator.NetApp.SevenMode;
using FSCRLib.AuditConfigurator.Windows;
using FSCRLib.DataCollectors;
using FSCRLib.DataCollectors.EventLog;
using FSCRLib.DataCollectors.Snapshot;
using FSCRLib.DataCollectors.Snapshot.Security;
using FSCRLib.Impl;
using FSCRLib.Isilon.PlatformApi;
using FSCRLib.NetAppFunctions.Helper.NonSdk;
using FSCRLib.NetAppFunctions.Helper.NonSdk.ApiWrappers.CMode;
using FSCRLib.NetAppFunctions.Helper.NonSdk.ApiWrappers.Common;
using FSCRLib.Omits;
using FSCRLib.Properties;
using FSCRLib.ServerAnalysis;
using FSCRLib.ServerSessions;
using FSCRLib.ServerSessions.Version2;
using FSCRLib.ShareAnalysis;
using FSCRLib.Streams.Util;
using FSCRLib.Streams.Util.Readers;
using FSCRLib.TaskInfo;
using FSCRLib.TaskInfo.Version2;
using FSCRLib.UFunctions;
using FSCRLib.VolumeManagement;
using sessioninterfaces;
using sessioninterfaces.ComputerCollectionTypes;

namespace FSCRLib
{
    internal partial class ServerInfoCollector
    {
        /// <summary>
        /// Receives output files, session data and errors. ServerName also selects the credentials
        /// used for every node.
        /// </summary>
        private DataSaver _dataSaver;
        private CTaskInfo _cTaskInfo;
        private INodeServerInfoProvider _serverInfoProvider;
        private INodeServerTypeProvider _serverTypeProvider;
        private IOmitListProvider _omitListProvider;
        private IErrorListener _fileListener;
        /// <summary>
        /// Supplies the start time used to filter SACL errors in nonceCollectSACL. Whether it is
        /// null decides whether the 7-mode NetApp configurator is asked to create the event log.
        /// </summary>
        private ServerSession _previousSession = null;
        private BlockingSectionTracker _blocksTracker;
        private TimeTracker _timeTracker;
        /// <summary>
        /// When true, ProcessServer skips creating the agent storage and scheduling the SACL task,
        /// and returns right after the snapshot step.
        /// </summary>
        private bool _sitOnly = false;
        /// <summary>
        /// Used by GetServerNode to build BaseNode objects for agent hosts and fallback hosts.
        /// </summary>
        private INodeInfoCollectorFactory _nodeInfoCollectorFactory;

        public ServerSession PreviousSession
        {
            get { return _previousSession; }
            set { _previousSession = value; }
        }

        public bool SitOnly
        {
            get { return _sitOnly; }
            set { _sitOnly = value; }
        }

        internal ServerInfoCollector(DataSaver dataSaver, IOmitListProvider omitListProvider, INodeServerInfoProvider serverInfoProvider, CTaskInfo cTaskInfo, BlockingSectionTracker blocksTracker, TimeTracker timeTracker)
        {
            _dataSaver = dataSaver;
            _cTaskInfo = cTaskInfo;
            _serverInfoProvider = serverInfoProvider;
            // The type provider is built once from the credentials of the DataSaver's server, and
            // those same credentials are used for every node this collector processes.
            _serverTypeProvider = serverInfoProvider.GetServerTypeProvider(serverInfoProvider.GetCredentials(dataSaver.ServerName));
            _omitListProvider = omitListProvider;
            _blocksTracker = blocksTracker;
            _timeTracker = timeTracker;
            // Every error from every node thread goes through this single listener, which writes
            // into the DataSaver.
            _fileListener = new ErrorListener(dataSaver);
            _nodeInfoCollectorFactory = new FSCRLib.ServerAnalysis.NodeInfoCollectorFactory(serverInfoProvider);
        }

        /// <summary>
        /// Reads the Isilon cluster configuration with the stored settings and credentials and
        /// returns the parsed version. Connection or parse failures are not caught here and reach
        /// the caller.
        /// </summary>
        internal static Version GetIsilonVersion(String serverName, INodeServerInfoProvider serverInfoProvider)
        {
            IsilonFileServerSource isilonSettings = serverInfoProvider.GetIsilonSettings(serverName);
            IsiClusterConfigReader configReader = new IsiClusterConfigReader(IsiConnectionParameters.GetParameters(isilonSettings, serverInfoProvider.GetCredentials(serverName)));
            Version version = configReader.ReadConfig().Version.ParsedVersion;
            return version;
        }

        // Checks if all SharePaths of node are omitted
        private bool IsNodeFullOmitted(BaseNode node, OmitCollectList omitList, IEnumerable<SharePath> paths)
        {
            // Returns true only when every path matches the omit list for this node's server. An
            // empty sequence also yields true, so a node with no candidate paths is skipped as
            // well.
            foreach (var path in paths)
            {
                if (omitList.IsMatch(node.ServerData.ServerName, path.ConstructUncPath()))
                    continue;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Builds one worker per node and runs them all through the monitor. If a snapshot is
        /// wanted, it then finalizes the shared snapshot file and records its bound count in the
        /// session data. The snapshot writer and its temp directory are always released, even when
        /// setup or a thread run throws.
        /// </summary>
        public void CollectInfo()
        {
            DistributedSnapshot snapshotWriter = null;
            TempPathCleaner cleaner = null;
            List<NodeThread> threads = new List<NodeThread>();

            // The snapshot file name is derived from the session start time, so each session
            // writes its own snapshot file in SaveToDir.
            string snapshotFilePath = Funcs.Combine(_dataSaver.SaveToDir, ServerSessionData.ConstructSnapshotName(_dataSaver.Session.StartTime));
            OmitCollectList omitCollectList = _omitListProvider.GetOmitCollectList();
 
            try
            {
                // One reservation object is shared by all node threads. reserveShared and
                // ReserveNode consult it, so a path or agent host granted to one thread can be
                // refused to another.
                SharedReservation reservation = new SharedReservation(ShareHelper.GetDfsEffectivePathList(_dataSaver.SharePaths));

                if (_cTaskInfo.NeedCollectFileSystemSnapshot())
                {
                    // The temp directory gets a random name under TempPath and must exist before
                    // DistributedSnapshot is handed its path.
                    cleaner = new TempPathCleaner(Funcs.Combine(_dataSaver.TempPath, Path.GetRandomFileName()));
                    Funcs.CreateDirectory(cleaner.TempDir);
                    snapshotWriter = new DistributedSnapshot(ShareHelper.GetDfsEffectivePathList(_dataSaver.SharePaths), snapshotFilePath, cleaner.TempDir);
                }

                // Candidate nodes are the keys of the security-log node map, so each node gets at
                // most one thread even when it backs several share paths.
                foreach (BaseNode node in ShareHelper.GetPossibleSecurityLogNodes(_dataSaver.SharePaths).Keys)
                {
                    IEnumerable<SharePath> fullPossibleSubset = ShareHelper.FindPossibleShareSubPathsByNode(_dataSaver.SharePaths, node);

                    // The omit decision uses the full set of possible sub-paths, while the thread
                    // later receives only the current subset found on the next line.
                    if (IsNodeFullOmitted(node, omitCollectList, fullPossibleSubset))
                        continue;

                    IEnumerable<SharePath> currentSubset = ShareHelper.FindCurrentShareSubPathsByNode(_dataSaver.SharePaths, node);
                    // Each thread gets its own Output from the shared writer, or null when no
                    // snapshot is collected. ProcessServer passes this value on unchanged to the
                    // snapshot collectors.
                    threads.Add(new NodeThread(this, node, currentSubset, (snapshotWriter != null) ? snapshotWriter.CreateOutput() : null, reservation));
                }

                // The storage GUID must be set before the threads start. Every thread reads
                // AgentPersistentStorage to create agent storage, schedule SACL tasks and read
                // SACL errors, so all of them must see the same value.
                if (_dataSaver.AgentPersistentStorage == Guid.Empty)
                {
                    _dataSaver.AgentPersistentStorage = Guid.NewGuid();
                }

                // The monitor is sized to the thread count. Finish is called only after Run
                // returns, so all thread outputs have been written before the snapshot is closed.
                ThreadMonitor<NodeThread> monitor = new NodeThreadMonitor(threads.Count);
                monitor.Run(threads.GetEnumerator());

                if (snapshotWriter != null)
                {
                    // Finish returns the number of bounds written. That count is stored on the
                    // snapshot file entry added to the session data.
                    int boundsCount = snapshotWriter.Finish();
                    FileSystemSnapshotFile snapshotFile = new FileSystemSnapshotFile(Path.GetFileName(snapshotWriter.FilePath));
                    snapshotFile.Count = boundsCount;
                    _dataSaver.SessionData.AddFileSystemSnapshot(snapshotFile);
                }
            }
            finally
            {
                // The writer is disposed before the cleaner removes the temp directory that the
                // writer used.
                if (snapshotWriter != null)
                    snapshotWriter.Dispose();

                if (cleaner != null)
                    cleaner.Dispose();
            }
        }

        /// <summary>
        /// Connects to the agent on clientName, checks the connection with Nop, and schedules a
        /// DisableTask SystemAclTask for serverName in the given storage. Any failure is only
        /// traced at Level50, so the caller goes on regardless.
        /// </summary>
        private void SaclTaskManagement(String clientName, Guid storageId, String serverName)
        {
            try
            {
                using (ClientSession gear = new ClientSession(clientName))
                {
                    AgentHelper helper = new AgentHelper(gear);
                    helper.Nop();

                    FSCRLib.Agent.Version0.SystemAclTaskConfig config = new FSCRLib.Agent.Version0.SystemAclTaskConfig();
                    config.StorageId = storageId;
                    config.Activity = new FSCRLib.Agent.Operations.SystemAclTask();
                    config.Activity.ServerName = serverName;
                    config.Activity.Action = FSCRLib.Agent.Operations.SystemAclTask.ActionType.DisableTask;
                    helper.ScheduleSaclTask(config);
                }
            }
            catch (Exception e)
            {
                Tracer.TraceFormatInfo(TraceLevel.Level50, "SaclTaskManagement {0} {1} {2}, failed with {3}", clientName, storageId, serverName, e);
            }
        }

        /// <summary>
        /// Worker that runs ProcessServer for one node on its own thread, carrying the node's
        /// paths, snapshot output and the shared reservation.
        /// </summary>
        private sealed class NodeThread : ThreadWrapper
        {
            private BaseNode _node;
            private DistributedSnapshot.Output _output;
            private IEnumerable<SharePath> _paths;
            private SharedReservation _reservation;
            private ServerInfoCollector _owner;

            public NodeThread(ServerInfoCollector owner, BaseNode baseNode, IEnumerable<SharePath> paths, DistributedSnapshot.Output output, SharedReservation reservation)
            {
                this._owner = owner;
                this._node = baseNode;
                this._paths = paths;
                this._output = output;
                this._reservation = reservation;
            }

            public string GetServerName()
            {
                return this._node.ServerData.ServerName;
            }

            /// <summary>
            /// Every exception from ProcessServer is caught here and turned into an Error on the
            /// shared listener, so a failing node does not end the other threads.
            /// </summary>
            protected override void ThreadRun()
            {
                try
                {
                    this._owner.ProcessServer(this._node, this._paths, this._output, this._reservation);
                }
                catch (Exception e)
                {
                    Tracer.TraceFormatInfo(Resources.DataAnalysisErrors, this._node.ServerData.ServerName, e);
                    this._owner._fileListener.Add(new Error(SeverityLevel.Error, this._node.ServerData.ServerName, Funcs.CurrentCultureFormatter(Resources.DataAnalysisErrors, this._node.ServerData.ServerName, e.Message)));
                }
            }
        }

        private sealed partial class NodeThreadMonitor : ThreadMonitor<NodeThread>
        {
            /// <summary>
            /// Always reports that no thread is overtime.
            /// </summary>
            protected override bool CheckOvertime(NodeThread thread)
            {
                return false;
            }

            /// <summary>
            /// Aborts the thread through HangingMethodWrapper with the value 30u. A failure to
            /// abort is traced and not rethrown.
            /// </summary>
            protected override void OnOvertime(NodeThread thread)
            {
                if (thread == null)
                {
                    throw new ArgumentNullException("thread");
                }
                HangingMethodWrapper wrapper = new HangingMethodWrapper(delegate
                {
                    thread.Abort();
                }, 30u);
                try
                {
                    wrapper.Execute();
                }
                catch (Exception ex)
                {
                    Tracer.TraceFormatInfo("Unable to abort long thread {0}: {1}", thread.GetServerName(), ex);
                }
            }

            /// <summary>
            /// Nothing is done when a node thread ends. Results are already written to the shared
            /// DataSaver and output by the thread itself.
            /// </summary>
            protected override void OnEnd(NodeThread thread)
            {
            }
        }

        /// <summary>
        /// Runs every collection step for one node in a fixed order: agent connection, SACL task,
        /// snapshot, settings, events, audit, volumes, then SACL errors. Most steps catch their own
        /// failures and report them to the listener. Failures in connection settings, event
        /// collection, the NetApp volume version query, or a rethrown snapshot-with-agent error
        /// skip the remaining steps and reach NodeThread. The agent session is disposed in every
        /// case.
        /// </summary>
        private void ProcessServer(BaseNode node, IEnumerable<SharePath> paths, DistributedSnapshot.Output output, SharedReservation reservation)
        {
            Exception exception = null;
            string name = node.ServerData.ServerName;

            ServerType type = _serverTypeProvider.GetServerType(node.ServerData.ServerName);

            BaseNode actualNode;
            // checkLocal describes the node itself and is used by the direct, agent-less calls.
            // The later localhost flag instead compares the agent host with the node.
            bool checkLocal = ServerHelper.CheckLocalHost(node);
            actualNode = node;
            // A configured agent host replaces the node as the machine the agent runs on. Without
            // one, actualNode is the node itself.
            if (!string.IsNullOrEmpty(_cTaskInfo.AgentHostServer))
            {
                actualNode = GetWindowsServerNode(_cTaskInfo.AgentHostServer);
            }

            bool useAgent = false;

            String nodeName = node.ServerData.ServerName;
            try
            {
                // The agent is used only when the task allows it and either a host is configured
                // or the server type passes CheckServerTypeStub. If this check throws, useAgent
                // stays false and the fallback below is tried.
                useAgent = _cTaskInfo.UseAgent && (!string.IsNullOrEmpty(_cTaskInfo.AgentHostServer) || AgentDeploy.CheckServerTypeStub(type));
            }
            catch (Exception e)
            {
                exception = e;
                Tracer.TraceFormatInfo("ProcessServer - exception while checking use-agent mode {0} {1}", nodeName, exception);
            }

            NetworkCredential credentials = _serverInfoProvider.GetCredentials(_dataSaver.ServerName);

            // When the node is reached as the WMI local host, the direct Windows audit and volume
            // calls get null credentials instead of the stored ones.
            bool wmiLocalHost = AgentDeploy.CheckServerTypeStub(type) && ServerHelper.CheckWmiLocalHost(node.ServerData.ServerName, credentials);

            ClientSession clientSession = null;
            String nodeHostNameString = nodeName;
            try
            {
                if (useAgent)
                {
                    try
                    {
                        Tracer.TraceFormatInfo("ProcessServer - configuring agent on {0}", actualNode.ServerData.ServerName);
                        _blocksTracker.EnterSection(Section.AgentMode);

                        // Connecting to the local machine passes null credentials to AgentDeploy,
                        // and the stored credentials otherwise.
                        bool connectToLocalHost = ServerHelper.CheckWmiLocalHost(actualNode.ServerData.ServerName, credentials);

                        AgentDeploy deploy = new AgentDeploy(_cTaskInfo.ProfileName, connectToLocalHost ? null : credentials, _omitListProvider.GetSupportedAgentVersions());
                        clientSession = deploy.ConnectAgent(actualNode.ServerData.ServerName, _fileListener);
                        Tracer.TraceFormatInfo("ProcessServer - config  agent on {0} succeed", actualNode.ServerData.ServerName);

                    }
                    catch (Exception e)
                    {
                        // A failed deployment switches off agent mode, which sends control into
                        // the fallback block below. The error is reported against the agent host.
                        useAgent = false;
                        _fileListener.Add(new Error(SeverityLevel.Error, actualNode.ServerData.ServerName, e.Message));
                    }
                    finally
                    {
                        _blocksTracker.ExitSection(Section.AgentMode);
                    }
                }

                // Try to run Agent on client server
                // If failed try to run agent on host server
                String saclServer = nodeHostNameString;
                // Fallback: tries to deploy an agent on the node itself with null credentials. On
                // success actualNode becomes that node, but useAgent stays false. The later SACL
                // task and SACL error steps, which test only clientSession, then use this session,
                // while the snapshot, event and audit steps take their agent-less paths.
                if (!useAgent)
                {
                    try
                    {
                        Tracer.TraceFormatInfo("ProcessServer - configuring agent on {0}", saclServer);
                        _blocksTracker.EnterSection(Section.AgentMode);
                        // Deployment in the fallback path is serialized across node threads by
                        // locking the shared omit list provider.
                        lock (_omitListProvider)
                        {
                            AgentDeploy deploy = new AgentDeploy(_cTaskInfo.ProfileName, null, _omitListProvider.GetSupportedAgentVersions());
                            clientSession = deploy.ConnectAgent(saclServer, _fileListener);
                        }
                        actualNode = GetWindowsServerNode(saclServer);
                        Tracer.TraceFormatInfo("ProcessServer - config  agent on {0} succeed", saclServer);
                    }
                    catch (Exception e)
                    {
                        _fileListener.Add(new Error(SeverityLevel.Error, saclServer, e.Message));
                    }
                    finally
                    {
                        _blocksTracker.ExitSection(Section.AgentMode);
                    }
                }

                if (useAgent)
                {
                    Tracer.TraceFormatInfo("ProcessServer - connection data spool on {0} host {1} GUID {2}", nodeHostNameString, node.ServerData.ServerName, _dataSaver.AgentPersistentStorage);
                    // With a working agent, if the node's own Windows host is not the agent host,
                    // the SACL task on the node's own host is disabled through SaclTaskManagement.
                    if (!new NodeComparer3().Equals(GetWindowsServerNode(nodeHostNameString), actualNode))
                    {
                        SaclTaskManagement(nodeHostNameString, _dataSaver.AgentPersistentStorage, node.ServerData.ServerName);
                    }
                }
                else if (AgentDeploy.CheckServerTypeStub(type))
                {
                    Tracer.TraceFormatInfo("ProcessServer - connection data spool on {0} host {1} GUID {2}", nodeName, node.ServerData.ServerName, _dataSaver.AgentPersistentStorage);
                    // Without agent mode, for stub-type servers, the SACL task is disabled on the
                    // node when actualNode differs from it. This includes the case where the
                    // fallback connection failed and actualNode is still the configured agent
                    // host.
                    if (!new NodeComparer3().Equals(actualNode, node))
                    {
                        SaclTaskManagement(nodeName, _dataSaver.AgentPersistentStorage, node.ServerData.ServerName);
                    }
                }

                // The agent storage is created under the shared GUID before the SACL task and SACL
                // error steps use it. A failure is reported but does not stop processing.
                if (!_sitOnly && clientSession != null)
                {
                    try
                    {
                        Tracer.TraceFormatInfo("ProcessServer - connection data spool GUID {0} , to agent {1} on ", _dataSaver.AgentPersistentStorage, clientSession.ServerName);
                        AgentHelper helper = new AgentHelper(clientSession);
                        helper.CreatePersistentStorage(_dataSaver.AgentPersistentStorage);
                    }
                    catch (Exception e)
                    {
                        _fileListener.Add(new Error(SeverityLevel.Error, clientSession.ServerName, e.Message));
                    }
                }

                // The agent-side timeout is one less than the AgentMode time limit, times 60. For
                // example, a limit of 10 gives (10 - 1) * 60 = 540 seconds for events, snapshot
                // and audit calls.
                int mapTimeoutInSeconds = (_timeTracker.GetTimeLimit(Section.AgentMode) - 1) * 60;

                // Only paths granted by the shared reservation are kept for this node. A refused
                // path is left out of both the SACL task and the snapshot here.
                ICollection<SharePath> reservedPaths = reserveShared(node, paths, reservation);

                // True when the agent runs on the node itself. Agent tasks are then marked local,
                // local path maps are used, and no credentials are sent.
                bool localhost = new NodeComparer3().Equals(actualNode, node);

                // The SACL task is never scheduled for Isilon, or in sit-only mode. It also needs
                // a live agent session, whichever of the two connection attempts produced it.
                if (!_sitOnly && type != ServerType.Isilon)
                {
                    try
                    {
                        _blocksTracker.EnterSection(Section.AgentMode);

                        if (clientSession != null)
                        {
                            try
                            {
                                // Reads the omit list and custom SACL from the provider at call
                                // time, not from the list captured in CollectInfo.
                                NonceCollect2(clientSession, node, reservedPaths, _omitListProvider.GetOmitCollectList(), _omitListProvider.GetCustomSacl(), localhost);
                            }
                            catch (Exception ex)
                            {
                                var reason = Resources.DataAnalysisErrors;
                                Tracer.TraceFormatInfo(reason, name, ex);
                                _fileListener.Add(new Error(SeverityLevel.Error, name, string.Format(reason, name, ex.Message)));
                            }
                        }
                    }
                    finally
                    {
                        _blocksTracker.ExitSection(Section.AgentMode);
                    }
                }

                // The snapshot comes from the agent only in agent mode. Otherwise the host
                // collects it directly, even if the fallback agent connected.
                if (_cTaskInfo.NeedCollectFileSystemSnapshot())
                {
                    try
                    {
                        _blocksTracker.EnterSection(Section.ShapshotCollection);

                        if (useAgent)
                        {
                            try
                            {
                                // NonceCollectSnapshot2 reports to the DataSaver and then
                                // rethrows. The rethrow is caught here and reported again under
                                // the agent-snapshot message.
                                NonceCollectSnapshot2(clientSession, node, reservedPaths, _omitListProvider.GetOmitCollectList(), output, localhost, mapTimeoutInSeconds);
                            }
                            catch (Exception ex)
                            {
                                var reason = Resources.SnapshotCollectionWithAgentFailed;
                                Tracer.TraceFormatInfo(reason, name, ex);
                                _fileListener.Add(new Error(SeverityLevel.Error, name, string.Format(reason, name, ex.Message)));
                            }
                        }
                        else
                        {
                            try
                            {
                                NoAgentCollectSnapshot(node, reservedPaths, output, checkLocal);
                            }

                            catch (Exception ex)
                            {
                                var reason = Resources.SnapshotCollectionWithoutAgentFailed;
                                Tracer.TraceFormatInfo(reason, name, ex);
                                _fileListener.Add(new Error(SeverityLevel.Error, name, string.Format(reason, name, ex.Message)));
                            }
                        }

                    }
                    finally
                    {
                        _blocksTracker.ExitSection(Section.ShapshotCollection);
                    }
                }

                // Sit-only mode ends the node's work after the SACL and snapshot steps. The
                // finally block below still disposes the session.
                if (_sitOnly)
                {
                    return;
                }

                #region get NetAppSettings

                NaConnectionParameters connectionParameters = null;
                NetAppFileServerSource settings = null;
                IsiConnectionParameters isiConnectionParameters = null;
                IsilonFileServerSource isilonFileServerSource = null;

                // NetApp and Isilon need connection parameters before the event and audit steps.
                // Failing to build them throws a wrapped exception that leaves ProcessServer, so
                // no events, audit or volumes are collected for that node.
                if (type == ServerType.NetApp)
                {
                    try
                    {
                        settings = _serverInfoProvider.GetNetAppSettings(name);
                        connectionParameters = GetNaConnectionParameters(name, _serverInfoProvider.GetCredentials(_dataSaver.ServerName), settings);
                    }
                    catch (Exception e)
                    {
                        Tracer.TraceFormatInfo("ProcessServer, {0} - unable to get settings: {1}", name, e);
                        throw new Exception(Funcs.CurrentCultureFormatter(Resources.UnableToDetermineNetAppFilerConnectionSettings, name, e.Message));
                    }
                }

                if (type == ServerType.Isilon)
                {
                    try
                    {
                        isilonFileServerSource = _serverInfoProvider.GetIsilonSettings(name);
                        isiConnectionParameters = GetIsilonConnectionParameters(name, _serverInfoProvider.GetCredentials(_dataSaver.ServerName), isilonFileServerSource);
                    }
                    catch (Exception e)
                    {
                        Tracer.TraceFormatInfo("ProcessServer, {0} - unable to get settings: {1}", name, e);
                        throw new Exception(Funcs.CurrentCultureFormatter(Resources.UnableToDetermineIsilonClusterConnectionSettings, name, e.Message));
                    }
                }

                #endregion

                #region Event Collection

                // Event collection runs only when some report option is set. Its exceptions are
                // not caught here, so a failure skips the audit and volume steps for this node.
                if (_cTaskInfo.ReportOptions != ReportOptions.None)
                {
                    try
                    {
                        Tracer.TraceFormatInfo("ProcessServer - acquire security logs from {0}, agent local {1} ", name, useAgent);
                        _blocksTracker.EnterSection(Section.EventCollection);
                        if (useAgent)
                        {
                            // Agent mode collects events through the agent for any server type.
                            // The type-specific branches below are used only without the agent.
                            NounceEventCollect(clientSession, node, localhost, mapTimeoutInSeconds);
                        }
                        else if (type == ServerType.Windows)
                        {
                            WindowsEventCollect(name, _cTaskInfo, _dataSaver.Edition, checkLocal);
                        }
                        else if (type == ServerType.NetApp)
                        {
                            NetappLogCollect(name, connectionParameters, settings != null ? settings.ShareLogPath : null, _dataSaver.Edition);
                        }
                        else if (type == ServerType.Celerra)
                        {
                            CelerraLogCollect(name, _dataSaver.Edition);
                        }
                        else if (type == ServerType.Isilon)
                        {
                            // isilonFileServerSource cannot be null here: for Isilon, a failed
                            // settings lookup has already thrown above.
                            IsilonLogCollect(name, isiConnectionParameters, isilonFileServerSource.ShareLogPath, _dataSaver.Edition);
                        }
                        Tracer.TraceFormatInfo("ProcessServer - acquired security logs from {0}", name);
                    }
                    finally
                    {
                        _blocksTracker.ExitSection(Section.EventCollection);
                    }
                }

                #endregion

                #region Audit Checker and AutoConfigurator

                // Audit checking or configuration failures are traced only and are not added to
                // the error listener. Processing then moves on to volumes.
                try
                {
                    Tracer.TraceFormatInfo("ProcessServer - audit state acquisition return from {0}", name);
                    try
                    {
                        _blocksTracker.EnterSection(Section.EventCollection);
                        // ConfigureAuditOnServers chooses between changing audit settings and only
                        // checking them. In both branches Celerra and Isilon call the same checker
                        // methods.
                        if (_cTaskInfo.ConfigureAuditOnServers)
                        {
                            if (type == ServerType.Windows)
                            {
                                if (useAgent)
                                {
                                    NonceAuditConfigurator(clientSession,
                                        node,
                                        new Configuration(_cTaskInfo.ReportOptions, _cTaskInfo.OriginalComputerAudit),
                                        _dataSaver.SessionData.LastConfiguration,
                                        localhost,
                                        checkLocal,
                                        mapTimeoutInSeconds);
                                }
                                else
                                {
                                    AuditConfigurator(node,
                                        new Configuration(_cTaskInfo.ReportOptions, _cTaskInfo.OriginalComputerAudit),
                                        _dataSaver.SessionData.LastConfiguration,
                                        wmiLocalHost ? null : credentials,
                                        checkLocal);
                                }
                            }
                            else if (type == ServerType.NetApp)
                            {
                                NetappAuditConfigurator(name,
                                    connectionParameters,
                                    _cTaskInfo.ReportOptions,
                                    PreviousSession != null);
                            }
                            else if (type == ServerType.Celerra)
                            {
                                // A null primary domain SID is passed as isDomainNotTrusted.
                                CelerraAuditConfigurator(name, _cTaskInfo.ReportOptions, node.ServerData.PrimaryDomainSid == null);
                            }
                            else if (type == ServerType.Isilon)
                            {
                                IsilonAuditConfigurator(name, isilonFileServerSource.ServerZoneName, isiConnectionParameters, _cTaskInfo.ReportOptions);
                            }
                        }
                        else
                        {
                            if (type == ServerType.Windows)
                            {
                                if (useAgent)
                                {
                                    NonceAuditChecker(clientSession, node,
                                        new Configuration(_cTaskInfo.ReportOptions, _cTaskInfo.OriginalComputerAudit),
                                        _dataSaver.SessionData.LastConfiguration,
                                        localhost,
                                        checkLocal,
                                        mapTimeoutInSeconds);
                                }
                                else
                                {
                                    AuditChecker(name, new Configuration(_cTaskInfo.ReportOptions, _cTaskInfo.OriginalComputerAudit), checkLocal);
                                }
                            }
                            else if (type == ServerType.NetApp)
                            {
                                NetappAuditChecker(name, connectionParameters, _cTaskInfo.ReportOptions);
                            }
                            else if (type == ServerType.Celerra)
                            {
                                CelerraAuditConfigurator(name, _cTaskInfo.ReportOptions, node.ServerData.PrimaryDomainSid == null);
                            }
                            else if (type == ServerType.Isilon)
                            {
                                IsilonAuditConfigurator(name, isilonFileServerSource.ServerZoneName, isiConnectionParameters, _cTaskInfo.ReportOptions);
                            }
                        }
                    }
                    finally
                    {
                        _blocksTracker.ExitSection(Section.EventCollection);
                    }
                    Tracer.TraceFormatInfo("ProcessServer - audit state acquired from {0}", name);
                }
                catch (Exception ex)
                {
                    Tracer.TraceFormatInfo("ProcessServer - failed to acquire audit state from {0} : {1}", name, ex);
                }
                #endregion

                #region Volume Prospector
                // Volume maps are gathered only for Windows and NetApp. The agent path stores the
                // result on the node directly, while GetServerVolume fills, saves and reloads the
                // maps itself.
                if (type == ServerType.Windows)
                {
                    if (useAgent)
                    {
                        node.VolumeData.VolumesMap = VolumesCollector(clientSession, node, localhost);
                    }
                    else
                    {
                        GetServerVolume(node, _fileListener, _dataSaver.SaveToDir, wmiLocalHost ? null : credentials, checkLocal);
                    }
                }
                else if (type == ServerType.NetApp)
                {
                    // The NetApp version query inside NonceVolumeProspector is outside its own
                    // try, so a failure there leaves ProcessServer.
                    NonceVolumeProspector(node, connectionParameters, _fileListener);
                }
                #endregion

                if (type != ServerType.Isilon)
                {
                    try
                    {
                        _blocksTracker.EnterSection(Section.AgentMode);

                        // SACL errors are read and the task list inspected only when the
                        // reservation grants the agent host node, so several nodes sharing one
                        // agent host can be refused here.
                        if (clientSession != null && reservation.ReserveNode(actualNode))
                        {
                            try
                            {
                                nonceCollectSACL(clientSession);
                                nonceHardenSaclRegistration(clientSession, node);
                            }
                            catch (Exception ex)
                            {
                                var reason = Resources.DataAnalysisErrors;
                                Tracer.TraceFormatInfo(reason, name, ex);
                                _fileListener.Add(new Error(SeverityLevel.Error, name, string.Format(reason, name, ex.Message)));
                            }
                        }
                    }
                    finally
                    {
                        _blocksTracker.ExitSection(Section.AgentMode);
                    }
                }
            }
            finally
            {
                // The agent session is disposed on every exit, including the sit-only return and
                // exceptions.
                if (clientSession != null)
                    clientSession.Dispose();
            }
        }

        /// <summary>
        /// Collects node information with a listener that discards errors. Only exceptions from the
        /// collector reach the caller.
        /// </summary>
        private static BaseNode DetectAgentServerNode(string serverName, NetworkCredential credentials, INodeInfoCollector collector)
        {
            ServerAnalysis.DummyExceptionListener listener = new FSCRLib.ServerAnalysis.DummyExceptionListener();
            return collector.CollectNodeInfo(serverName, credentials, listener);
        }

        private BaseNode GetServerNode(string serverName, NetworkCredential credentials, ServerType serverType)
        {
            return DetectAgentServerNode(serverName, credentials, _nodeInfoCollectorFactory.GetNodeInfoCollector(serverType));
        }

        /// <summary>
        /// Uses the server type reported by the type provider and the credentials of the
        /// DataSaver's server.
        /// </summary>
        private BaseNode GetServerNode(string serverName)
        {
            return GetServerNode(serverName, _serverInfoProvider.GetCredentials(_dataSaver.ServerName), _serverTypeProvider.GetServerType(serverName));
        }

        /// <summary>
        /// Always treats the host as a Windows server. ProcessServer uses it for agent hosts and
        /// for comparing nodes with NodeComparer3.
        /// </summary>
        private BaseNode GetWindowsServerNode(String hostName)
        {
            return GetServerNode(hostName, _serverInfoProvider.GetCredentials(_dataSaver.ServerName), ServerType.Windows);
        }

        /// <summary>
        /// Builds a volume map for clustered NetApp systems only. Non-clustered systems, or an
        /// unknown clustered flag, return without touching the node. Errors from the volume
        /// enumeration are reported; the version query before the try is not caught.
        /// </summary>
        private static void NonceVolumeProspector(BaseNode node, NaConnectionParameters connectionParameters, IErrorListener listener)
        {
            String name = node.ServerData.ServerName;
            NaSystem system = new NaSystem(connectionParameters);
            NaVersion version = system.GetVersion();

            if (!version.IsClustered.HasValue || !version.IsClustered.Value)
            {
                return;
            }

            try
            {
                NaVolumeEnumerator volumeEnumerator = new NaVolumeEnumerator(connectionParameters);
                VolumesMap volumesMap = new VolumesMap();

                foreach (NaVolumeIdAttributes attributes in volumeEnumerator.IdAttributes)
                {
                    Tracer.TraceFormatInfo(TraceLevel.Level50, "NonceVolumeProspector - {0} volume {1} dsid {2} fsid {3} msid {4} junction {5}", name, attributes.Name, attributes.DataSetId, attributes.FilesystemId, attributes.MasterDataSetId, attributes.JunctionPath);

                    VolumeInfo volumeInfo = new VolumeInfo();
                    // A volume missing its data set id or name is traced, but it is still added to
                    // the map with that field unset.
                    if (attributes.DataSetId.HasValue)
                    {
                        // The data set id is formatted with the "D" format string to become the
                        // device GUID name.
                        volumeInfo.DeviceGuidName = attributes.DataSetId.Value.ToString("D");
                    }
                    else
                    {
                        Tracer.TraceFormatInfo("NonceVolumeProspector - {0} incomplete volume attributes: volume {1} dsid {2} fsid {3} msid {4} junction {5}", name, attributes.Name, attributes.DataSetId, attributes.FilesystemId, attributes.MasterDataSetId, attributes.JunctionPath);
                    }

                    if (attributes.JunctionPath != null)
                    {
                        volumeInfo.AddSymLink(attributes.JunctionPath);
                    }

                    if (attributes.Name != null)
                    {
                        volumeInfo.DeviceName = attributes.Name;
                    }
                    else
                    {
                        Tracer.TraceFormatInfo("NonceVolumeProspector - {0} incomplete volume attributes: volume {1} dsid {2} fsid {3} msid {4} junction {5}", name, attributes.Name, attributes.DataSetId, attributes.FilesystemId, attributes.MasterDataSetId, attributes.JunctionPath);
                    }

                    volumesMap.VolumesList.Add(volumeInfo);
                }

                // The node's map is replaced only after all volumes have been read. An enumeration
                // failure leaves the previous map in place.
                node.VolumeData.VolumesMap = volumesMap;
            }
            catch (Exception e)
            {
                string errorMessage = Resources.VolumeMapCollectionError;
                Tracer.TraceFormatInfo(errorMessage, name, e);
                listener.Add(new Error(SeverityLevel.Error, name, string.Format(errorMessage, name, e.Message)));
            }
        }

        /// <summary>
        /// Fills, saves and reloads the node's volume maps as three separate steps, each with its
        /// own catch. A failure in one is reported as a warning, and the next step still runs.
        /// </summary>
        private static void GetServerVolume(BaseNode node, IErrorListener listener, String outputpath, NetworkCredential credentials, Boolean checkLocal)
        {
            Exception exception = null;
            String Name = node.ServerData.ServerName;
            try
            {
                BaseNode vNode = node;
                ServerAnalysis.ServerErrorListener serverListener = new ServerAnalysis.ServerErrorListener(Name, listener);
                NetworkCredential credentials2 = credentials;
                Boolean vCheckLocal2 = checkLocal;

                ShareHelper.FillVolumesMaps(vNode, serverListener, credentials2, vCheckLocal2);

            }
            catch (Exception e)
            {
                exception = e;
                string errorMessage = Resources.VolumeMapCollectionError;
                Tracer.TraceFormatInfo(errorMessage, Name, exception);
                listener.Add(new Error(SeverityLevel.Warning, Name, string.Format(errorMessage, Name, exception.Message)));
            }

            try
            {
                // The node is cast to ShareNode. A node of another type makes the cast throw,
                // which is caught and reported like any other save failure.
                ShareHelper.SaveVolumesMaps((ServerAnalysis.ShareNode)node, outputpath);
            }
            catch (Exception e)
            {
                string errorMessage = Resources.VolumeMapCollectionError;
                Tracer.TraceFormatInfo(errorMessage, Name, e);
                listener.Add(new Error(SeverityLevel.Warning, Name, string.Format(errorMessage, Name, e.Message)));
            }

            try
            {
                ShareHelper.LoadVolumesMaps((ServerAnalysis.ShareNode)node, outputpath);
            }
            catch (Exception e)
            {
                string errorMessage = Resources.VolumeMapCollectionError;
                Tracer.TraceFormatInfo(errorMessage, Name, e);
                listener.Add(new Error(SeverityLevel.Warning, Name, string.Format(errorMessage, Name, e.Message)));
            }
        }

        /// <summary>
        /// Collects the Windows Security log directly from the server, starting from the last event
        /// positions found by GetWatcherCreatedOnServer, and records the returned log files in the
        /// session data.
        /// </summary>
        private void WindowsEventCollect(String serverName, CTaskInfo cTaskInfo, EditionType edition, bool checkLocal)
        {
            SecurityLogCollector eventCollector = new SecurityLogCollector(Globals.ProductCode, checkLocal, _dataSaver.TempPath);
            var createdOnServer = GetWatcherCreatedOnServer(serverName, _dataSaver.Session, new String[] { "Security" }, _dataSaver.ServerName);
            ICollection<EventLogFile> eventLogCollection = eventCollector.EventCollect(serverName,
                createdOnServer,
                _dataSaver.SaveToDir,
                0,
                cTaskInfo.ReportAuditAceChanges,
                _fileListener);

            _dataSaver.SessionData.AddExistingEventLogFile(eventLogCollection);
        }

        /// <summary>
        /// Applies the preferred audit policies and log settings to the node, comparing them with
        /// the server's last stored configuration. Both returned errors and a thrown failure become
        /// warnings on the listener.
        /// </summary>
        private void AuditConfigurator(BaseNode sonde, Configuration preferrableConfiguration, Configuration serverConfiguration, NetworkCredential remoteCred, Boolean checkLocal)
        {
            List<Error> errors = new List<Error>();
            AuditSettingsChecker checker = new AuditSettingsChecker(preferrableConfiguration, serverConfiguration);
            String serverName;
            errors = new List<Error>();
            serverName = sonde.ServerData.ServerName;
            try
            {
                errors.AddRange(checker.ConfigureAuditPoliciesAndLogs(sonde, remoteCred, checkLocal));
            }
            catch (Exception e)
            {
                String reason = Resources.AuditAutoconfigFailed;
                Tracer.TraceFormatInfo(reason, serverName, e);
                errors.Add(new Error(SeverityLevel.Warning, serverName, Funcs.Formatter(reason, serverName, e.Message)));
            }

            Tracer.TraceErrors(errors);
            foreach (Error error in errors)
            {
                _fileListener.Add(error);
            }
        }

        /// <summary>
        /// Checks audit policies and event-log settings separately, so a failure in one still lets
        /// the other run. A policy failure is an error; a log-settings failure is a warning.
        /// </summary>
        private void AuditChecker(String serverName, Configuration preferrableConfiguration, Boolean checkLocal)
        {
            List<Error> errors = new List<Error>();

            try
            {
                errors.AddRange(AuditSettingsChecker.CheckAuditPolicies(serverName, preferrableConfiguration, checkLocal));
            }
            catch (Exception e)
            {
                String reason = Resources.AuditDetectionFailed;
                Tracer.TraceFormatInfo(reason, serverName, e);
                errors.Add(new Error(SeverityLevel.Error, serverName, Funcs.Formatter(reason, serverName, e.Message)));
            }

            try
            {
                errors.AddRange(AuditSettingsChecker.CheckEventLogSettings(serverName, checkLocal));
            }
            catch (Exception e)
            {
                String reason = Resources.EventLogSettingsDetectionFailed;
                Tracer.TraceFormatInfo(reason, serverName, e);
                errors.Add(new Error(SeverityLevel.Warning, serverName, Funcs.Formatter(reason, serverName, e.Message)));
            }

            Tracer.TraceErrors(errors);
            foreach (Error temp in errors)
            {
                _fileListener.Add(temp);
            }
        }

        /// <summary>
        /// Chooses the cluster-mode or 7-mode checker from the system version. When the
        /// cluster-mode version digit is missing, the fixed version shown is used instead.
        /// </summary>
        private void NetappAuditChecker(String serverName, NaConnectionParameters connectionParameters, ReportOptions reportOptions)
        {
            NaSystem system = new NaSystem(connectionParameters);
            List<Error> errors = new List<Error>();

            try
            {
                NaVersion version = system.GetVersion();

                if (version.IsClustered.HasValue && version.IsClustered.Value)
                {
                    NetAppAuditSettingsCModeChecker checker = new NetAppAuditSettingsCModeChecker(reportOptions);
                    errors.AddRange(checker.CheckSettings(connectionParameters, serverName, version.VersionDigit ?? new Version("8.3.0.49")));
                }
                else
                {
                    NetAppAuditSettings7ModeChecker checker = new NetAppAuditSettings7ModeChecker(reportOptions);
                    errors.AddRange(checker.CheckSettings(connectionParameters, serverName));
                }
            }
            catch (Exception e)
            {
                String reason = Resources.AuditDetectionFailed;
                Tracer.TraceFormatInfo(reason, serverName, e);
                errors.Add(new Error(SeverityLevel.Warning, serverName, Funcs.Formatter(reason, serverName, e.Message)));
            }

            Tracer.TraceErrors(errors);
            foreach (Error error in errors)
            {
                _fileListener.Add(error);
            }
        }

        /// <summary>
        /// For clustered systems this only runs the cluster-mode checker. Only the 7-mode branch
        /// calls ConfigureSettings, with createEventLog passed through.
        /// </summary>
        private void NetappAuditConfigurator(String serverName, NaConnectionParameters connectionParameters, ReportOptions reportOptions, bool createEventLog)
        {
            NaSystem system = new NaSystem(connectionParameters);
            List<Error> errors = new List<Error>();
            try
            {
                NaVersion version = system.GetVersion();

                if (version.IsClustered.HasValue && version.IsClustered.Value)
                {
                    NetAppAuditSettingsCModeChecker checker = new NetAppAuditSettingsCModeChecker(reportOptions);
                    errors.AddRange(checker.CheckSettings(connectionParameters, serverName, version.VersionDigit ?? new Version("8.3.0.49")));
                }
                else
                {
                    NetAppAuditSettings7ModeChecker checker = new NetAppAuditSettings7ModeChecker(reportOptions);
                    errors.AddRange(checker.ConfigureSettings(connectionParameters, serverName, createEventLog));
                }
            }
            catch (Exception e)
            {
                String reason = Resources.AuditAutoconfigFailed;
                Tracer.TraceFormatInfo(reason, serverName, e);
                errors.Add(new Error(SeverityLevel.Warning, serverName, Funcs.Formatter(reason, serverName, e.Message)));
            }

            Tracer.TraceErrors(errors);
            foreach (Error error in errors)
            {
                _fileListener.Add(error);
            }
        }

        /// <summary>
        /// Both the configure and the check paths in ProcessServer call this method. A thrown
        /// failure is traced with the detection message but reported with the autoconfig message.
        /// </summary>
        private void CelerraAuditConfigurator(String serverName, ReportOptions reportOptions, Boolean isDomainNotTrusted)
        {
            CelerraAuditSettingsChecker checker = new CelerraAuditSettingsChecker(reportOptions);
            List<Error> errors = new List<Error>();
            try
            {
                errors.AddRange(checker.CheckSettings(serverName, isDomainNotTrusted));
            }
            catch (Exception e)
            {
                Tracer.TraceFormatInfo(Resources.AuditDetectionFailed, serverName, e);
                errors.Add(new Error(SeverityLevel.Warning, serverName, Funcs.Formatter(Resources.AuditAutoconfigFailed, serverName, e.Message)));
            }

            Tracer.TraceErrors(errors);
            foreach (Error error in errors)
            {
                _fileListener.Add(error);
            }
        }

        /// <summary>
        /// Reads the cluster configuration to get the version the checker needs. A read or check
        /// failure is reported as a warning naming the connection's server.
        /// </summary>
        private void IsilonAuditConfigurator(String serverName, String serverZone, IsiConnectionParameters connectionParameters, ReportOptions reportOptions)
        {
            IsiClusterConfigReader configReader = new IsiClusterConfigReader(connectionParameters);
            List<Error> errors = new List<Error>();
            try
            {
                IsiClusterConfig config = configReader.ReadConfig();
                IsilonAuditSettingsChecker checker = new IsilonAuditSettingsChecker(reportOptions);
                errors.AddRange(checker.CheckSettings(connectionParameters, serverName, serverZone, config.Version.ParsedVersion));
            }
            catch (Exception e)
            {
                string reason = Resources.AuditDetectionFailed;
                Tracer.TraceFormatInfo(reason, connectionParameters.Server, e);
                errors.Add(new Error(SeverityLevel.Warning, serverName, Funcs.CurrentCultureFormatter(reason, connectionParameters.Server, e.Message)));
            }

            Tracer.TraceErrors(errors);
            foreach (Error error in errors)
            {
                _fileListener.Add(error);
            }
        }

        /// <summary>
        /// With stored settings the parameters come from NaConnectionParameters.GetParameters.
        /// Otherwise they are built from the server name and the admin credentials, and the
        /// transport is detected by contacting the server.
        /// </summary>
        internal static NaConnectionParameters GetNaConnectionParameters(String serverName, NetworkCredential adminCreds, NetAppFileServerSource settings)
        {
            NaConnectionParameters connectionParameters;

            if (settings != null)
            {
                Tracer.TraceFormatInfo("GetNaConnectionParameters - createNetAppManager - custom settings for {0}", serverName);
                Tracer.TraceFormatInfo("GetNaConnectionParameters - createNetAppManager - {0}", serverName, settings.UseCustomCredentials, settings.UseCustomCredentials ? settings.Login : adminCreds.UserName);
                Tracer.TraceFormatInfo("GetNaConnectionParameters - createNetAppManager - {0} {1}", serverName, NaConnectionParameters.GetServerName(settings));

                connectionParameters = NaConnectionParameters.GetParameters(settings, adminCreds);
            }
            else
            {
                Tracer.TraceFormatInfo("GetNaConnectionParameters - createNetAppManager - standard settings for {0}", serverName);
                Tracer.TraceFormatInfo("GetNaConnectionParameters - createNetAppManager - {0} creds {1}", serverName, adminCreds.UserName);

                connectionParameters = new NaConnectionParameters();
                connectionParameters.Server = serverName;
                connectionParameters.Credentials = adminCreds;
                connectionParameters.Transport = NetAppFunctions.Common.NaVerificator.DetectTransportType(connectionParameters.Server, connectionParameters.Credentials);

                Tracer.TraceFormatInfo("GetNaConnectionParameters - createNetAppManager - {0} transport {1}", serverName, connectionParameters.Transport);

            }

            return connectionParameters;
        }

        /// <summary>
        /// Settings are required. A null value throws ArgumentOutOfRangeException, which
        /// ProcessServer wraps into its Isilon connection-settings error.
        /// </summary>
        private IsiConnectionParameters GetIsilonConnectionParameters(String serverName, NetworkCredential adminCredentials, IsilonFileServerSource settings)
        {
            IsiConnectionParameters connectionParameters = null;

            if (settings != null)
            {
                connectionParameters = IsiConnectionParameters.GetParameters(settings, adminCredentials);
            }
            else
            {
                throw new ArgumentOutOfRangeException("settings", serverName, null);
            }

            return connectionParameters;
        }

        /// <summary>
        /// Collects NetApp audit logs only for the full edition; other editions return without
        /// adding anything. The system version chooses the cluster-mode or 7-mode collector, and
        /// each reads its own log name from the previous positions.
        /// </summary>
        private void NetappLogCollect(String serverName, NaConnectionParameters connectionParameters, String sharePath, EditionType edition)
        {
            SecurityLogCollector eventCollector = new SecurityLogCollector(Globals.ProductCode, false, _dataSaver.TempPath);
            ICollection<EventLogFile> collection = new List<EventLogFile>();
            if (edition != EditionType.FullEdition)
                return;

            NaSystem system = new NaSystem(connectionParameters);
            NaVersion version = system.GetVersion();
            Tracer.TraceFormatInfo("NetAppGetEvents - {0} - got version {1}", connectionParameters.Server, version.Version);
            Tracer.TraceFormatInfo("NetappLogCollect - OntapRotationPause={0} CDotAuditLogDateTolerance={1} CDotEscapeEventCharacters={2}", _cTaskInfo.OntapRotationPause, _cTaskInfo.CDotAuditLogDateTolerance, _cTaskInfo.CDotEscapeEventCharacters.Count);
            OntapCollectionSettings ontapCollectionSettings = new OntapCollectionSettings();
            ontapCollectionSettings.CustomLogSharePath = sharePath;
            ontapCollectionSettings.LogNameDateTolerance = _cTaskInfo.CDotAuditLogDateTolerance;
            ontapCollectionSettings.RotationPause = _cTaskInfo.OntapRotationPause;
            ontapCollectionSettings.EscapeEventCharacters = _cTaskInfo.CDotEscapeEventCharacters;
            if (version.IsClustered.HasValue && version.IsClustered.Value)
            {
                collection = eventCollector.EventCollectNetAppCMode(serverName, connectionParameters, ontapCollectionSettings, GetWatcherCreatedOnServer(serverName, _dataSaver.Session, new String[] { "NetApp/EllaVanAudit" }, _dataSaver.SaveToDir), _dataSaver.SaveToDir, _fileListener);
            }
            else
                collection = eventCollector.EventCollectNetApp(serverName, connectionParameters, ontapCollectionSettings, GetWatcherCreatedOnServer(serverName, _dataSaver.Session, new String[] { "EllaVanAudit" }, _dataSaver.SaveToDir), _dataSaver.SaveToDir, _fileListener);
            _dataSaver.SessionData.AddExistingEventLogFile(collection);
        }

        /// <summary>
        /// Collects Celerra security logs only for the full edition, starting from the stored
        /// Security log positions.
        /// </summary>
        private void CelerraLogCollect(String serverName, EditionType edition)
        {
            SecurityLogCollector eventCollector = new SecurityLogCollector(Globals.ProductCode, false, _dataSaver.TempPath);
            ICollection<EventLogFile> collection = new List<EventLogFile>();
            if (edition != EditionType.FullEdition)
                return;

            collection = eventCollector.EventCollectCelerra(serverName, GetWatcherCreatedOnServer(serverName, _dataSaver.Session, new String[] { "Security" }, _dataSaver.SaveToDir), _dataSaver.SaveToDir, _fileListener);
            _dataSaver.SessionData.AddExistingEventLogFile(collection);
        }

        private void IsilonLogCollect(String serverName, IsiConnectionParameters connectionParameters, String sharePath, EditionType edition)
        {
            SecurityLogCollector eventCollector = new SecurityLogCollector(Globals.ProductCode, false, _dataSaver.TempPath);
            ICollection<EventLogFile> collection = new List<EventLogFile>();

            if (edition != EditionType.FullEdition)
            {
                return;
            }

            // The cluster configuration is read only for tracing. A failure is traced and
            // collection continues.
            try
            {
                IsiClusterConfigReader configReader = new IsiClusterConfigReader(connectionParameters);
                IsiClusterConfig config = configReader.ReadConfig();
                Tracer.TraceFormatInfo("IsilonLogCollect - connected to server {0}, cluster {1}, parsed version {2}, version {3}", connectionParameters.Server, serverName, config.Version.ParsedVersion, config.Version.Version);
            }
            catch (Exception e)
            {
                Tracer.TraceFormatInfo("IsilonLogCollect - Unable to get version, server {0}, cluster {1}: {2}", connectionParameters.Server, serverName, e);
            }

            Tracer.TraceFormatInfo("IsilonLogCollect cluster {0} - failures {1}", serverName, String.Join(", ", new List<UInt32>(_cTaskInfo.IsilonFailureNtStatuses).ConvertAll(x => x.ToString()).ToArray()));
            Tracer.TraceFormatInfo("IsilonLogCollect cluster {0} - settings DateTolerance {1} EventLimit {2} EventPerMByteArchiveFactor {3}", serverName, _cTaskInfo.IsiAuditLogDateTolerance, _cTaskInfo.IsiEventLimit, _cTaskInfo.IsiEventPerMByteArchiveFactor);
            IsilonCollectionSettings ontapCollectionSettings = new IsilonCollectionSettings();
            ontapCollectionSettings.LogSharePath = sharePath;
            ontapCollectionSettings.LogDateTolerance = _cTaskInfo.IsiAuditLogDateTolerance;
            ontapCollectionSettings.EventLimit = _cTaskInfo.IsiEventLimit;
            ontapCollectionSettings.EventPerMByteArchiveFactor = _cTaskInfo.IsiEventPerMByteArchiveFactor;
            // The start positions come from the current session's entries whose log name is
            // AUDIT_LOG_MASK, without filtering by server.
            collection = eventCollector.EventCollectIsilon(serverName, ontapCollectionSettings, GetWatcherCreatedOnServer(_dataSaver.Session, "AUDIT_LOG_MASK", _dataSaver.SaveToDir), _dataSaver.SaveToDir, _fileListener);
            _dataSaver.SessionData.AddExistingEventLogFile(collection);
        }

        #region NonceCollection

        /// <summary>
        /// Runs event collection through the agent in three stages: schedule and wait, take the
        /// result files into SaveToDir, then clean the agent's operation data. A failure in the
        /// first stage reports an error and returns. The later two stages are independent, so
        /// cleaning is still tried when taking the result failed.
        /// </summary>
        private void NounceEventCollect(ClientSession session, BaseNode node, Boolean local, Int32 serverTimeoutInSeconds)
        {
            Exception error = null;
            EventTask task = new EventTask();
            AgentHelper helper = new AgentHelper(session);
            OperationResult<ServerSession> result = null;
            String name = node.ServerData.ServerName;
            try
            {
                Tracer.TraceFormatInfo("NounceEventCollect - scheduling event collection task on {0}", name);

                task.ServerName = name;
                task.ProcMode = _cTaskInfo.ProcMode;
                task.ManagedObjectName = _cTaskInfo.ProfileName;
                task.LastEventList.Clear();
                task.Audit = 0;
                task.ReportAuditAceChanges = _cTaskInfo.ReportAuditAceChanges;
                task.IsLocal = local;
                // For a remote target the task carries the account name and the password encrypted
                // with EllaVanEncription, and the agent uses them to reach the server.
                if (!local)
                {
                    NetworkCredential credentials = _serverInfoProvider.GetCredentials(_dataSaver.ServerName);
                    task.UserAccount = credentials.UserName;
                    task.UserPassword = EllaVanEncription.Encrypt(credentials.Password);
                }
                var createdOnServer = GetWatcherCreatedOnServer(name, _dataSaver.Session, new String[] { "Security" }, _dataSaver.SaveToDir);
                foreach (var elpi in createdOnServer)
                {
                    task.LastEventList.Add(elpi);
                }

                try
                {
                    // Failing to read the backup log settings is only traced, and collection
                    // continues without them.
                    task.ReadBackupLogSettings();
                }
                catch (Exception e)
                {
                    Tracer.TraceFormatInfo("Error reading backup settings for task - continuing with collection - {0}", e);
                }

                OperationResult<ServerSession> collectResult = helper.CollectEvents(task, serverTimeoutInSeconds);
                Tracer.TraceFormatInfo("NounceEventCollect - collect finished successfully on {0}", name);
                result = collectResult;
            }
            catch (Exception e)
            {
                error = e;
                _fileListener.Add(new Error(SeverityLevel.Error, name, Funcs.Formatter(Resources.STR_ERR_AGENT_OPERATION, error.Message)));
                Tracer.TraceFormatInfo("NounceEventCollect - failed on {0} with {1}", name, error);
                return;
            }

            StorageData storageData = new StorageData(result.OperationId, string.Empty);
            try
            {
                Tracer.TraceFormatInfo("NounceEventCollect - take operation result on {0}", name);
                helper.TakeOperationResult(result.OperationId, storageData, _dataSaver.SaveToDir);
                Tracer.TraceFormatInfo("NounceEventCollect - took operation result successfully on {0}", name);
                // Event log files are added only after TakeOperationResult has copied them. Errors
                // the agent returned are forwarded one by one to the listener.
                _dataSaver.SessionData.AddExistingEventLogFile(result.ReturnedValueInternal.EventLogs);

                foreach (var strError in result.ReturnedValueInternal.Errors)
                    _fileListener.Add(strError);
            }
            catch (Exception e)
            {
                _fileListener.Add(new Error(SeverityLevel.Error, name, Funcs.Formatter(Resources.STR_ERR_AGENT_OPERATION, e.Message)));
                Tracer.TraceFormatInfo("NounceEventCollect - failed to take operation result {0} with {1}", name, e);
            }

            try
            {
                Tracer.TraceFormatInfo("NounceEventCollect - clean operation data on {0}, operationId {1}", name, result.OperationId);
                helper.CleanOperationData(result.OperationId);
                Tracer.TraceFormatInfo("NounceEventCollect - cleaned operation data successfully on {0}, operationId {1}", name, result.OperationId);
            }
            catch (Exception e)
            {
                _fileListener.Add(new Error(SeverityLevel.Error, name, Funcs.Formatter(Resources.STR_ERR_AGENT_OPERATION, e.Message)));
                Tracer.TraceFormatInfo("NounceEventCollect - failed to clean operation data on {0}, operationId {1} with {2}", name, result.OperationId, e);
            }
        }

        /// <summary>
        /// Returns every entry of the session whose log name equals standardName, ignoring case.
        /// outputPath is not used.
        /// </summary>
        private ICollection<LastEventInfo> GetWatcherCreatedOnServer(ServerSession session, String standardName, String outputPath)
        {
            List<LastEventInfo> list = new List<LastEventInfo>();
            foreach (LastEventInfo eventInfo in session.EventLogPosition)
                if (StringComparer.OrdinalIgnoreCase.Equals(eventInfo.LogName, standardName))
                    list.Add(eventInfo);
            return list;
        }

        /// <summary>
        /// For each log name, the start position is the initial position, replaced by the last
        /// event found in the sessions stored under outputPath, and replaced again by a matching
        /// entry in the given session. For example, if the stored sessions end at some event but
        /// the given session also holds a Security entry for the server, that session entry is
        /// returned.
        /// </summary>
        private ICollection<LastEventInfo> GetWatcherCreatedOnServer(string serverName, ServerSession previousSession, ICollection<String> standardNames, String outputPath)
        {
            List<LastEventInfo> list = new List<LastEventInfo>();
            var webServiceSessionHelper = new ServerSessionHelper(true, _fileListener);
            List<ServerSession> webServiceSessions = new List<ServerSession>(webServiceSessionHelper.GetServerSessions(outputPath));

            foreach (String standardName in standardNames)
            {
                LastEventInfo emptyLastEvent = LastEventInfo.GetInitialEventInfo(standardName, serverName);
                LastEventInfo lastEvent = emptyLastEvent;
                EventLogFile lastLogEvent = ECHelper.GetLastEventLog(webServiceSessions, serverName, standardName);
                if (lastLogEvent != null)
                {
                    lastEvent = ECHelper.GetLastEvent(lastLogEvent);
                }
                foreach (LastEventInfo eventInfo in previousSession.EventLogPosition)
                    if (StringComparer.OrdinalIgnoreCase.Equals(eventInfo.LogName, standardName) && StringComparer.OrdinalIgnoreCase.Equals(eventInfo.ServerName, serverName))
                    {
                        lastEvent = eventInfo;
                        break;
                    }
                list.Add(lastEvent);
            }
            return list;
        }

        /// <summary>
        /// Loads the sessions stored under outputPath with checkLocal set to true, then takes the
        /// last position for each log name from them.
        /// </summary>
        private ICollection<LastEventInfo> GetWatcherCreatedOnServer(String serverName, ICollection<String> standardNames, String outputPath)
        {
            Boolean checkLocal = true;

            var webServiceSessionHelper = new ServerSessionHelper(checkLocal, _fileListener);
            List<ServerSession> webServiceSessions = new List<ServerSession>(webServiceSessionHelper.GetServerSessions(outputPath));
            ICollection<LastEventInfo> collection = GetWatcherCreatedOnServer(webServiceSessions, standardNames, serverName);
            return collection;
        }

        /// <summary>
        /// Returns one entry per log name, in the order given: the last event found in the sessions
        /// for the host, or the initial event info when none is found.
        /// </summary>
        private static ICollection<LastEventInfo> GetWatcherCreatedOnServer(ICollection<ServerSession> sessions, ICollection<String> standardNames, String hostName)
        {
            String logName;
            List<LastEventInfo> list = new List<LastEventInfo>();
            foreach (String standardName in standardNames)
            {
                logName = standardName;
                EventLogFile lastLogEvent = ECHelper.GetLastEventLog(sessions, hostName, logName);
                if (lastLogEvent != null)
                {
                    list.Add(ECHelper.GetLastEvent(lastLogEvent));
                }
                else
                {
                    list.Add(LastEventInfo.GetInitialEventInfo(logName, hostName));
                }
            }
            return list;
        }

        /// <summary>
        /// Builds a snapshot task for the agent, runs it, and copies the snapshot files into a
        /// fresh temp directory. It then cleans the agent's operation data and streams every
        /// snapshot object into output. A scheduling failure is recorded on the DataSaver and
        /// rethrown. The temp directory is always removed.
        /// </summary>
        private void NonceCollectSnapshot2(ClientSession session, BaseNode node, IEnumerable<SharePath> paths, OmitCollectList omitCollectList, IOutputConveyer<FSObject> output, Boolean local, Int32 serverTimeoutInSeconds)
        {
            SnapshotTask task = new SnapshotTask();
            AgentHelper helper = new AgentHelper(session);
            OperationResult<ServerSession> result = null;
            String Name = node.ServerData.ServerName;
            try
            {
                Tracer.TraceFormatInfo("NonceCollectSnapshot2 - scheduling snapshot collection to {0}", Name);

                task.ServerName = Name;
                task.SpList = new List<String>();

                Dictionary<String, HashSet20<String>> mapDict;
                // Remote targets use UNC-based path and bound maps, and local targets use the
                // local-path variants.
                if (!local)
                {
                    mapDict = SnapshotCollector.MakePathMap(paths, node);
                }
                else
                {
                    mapDict = SnapshotCollector.MakeLocalPathMap(paths, node);
                }

                IDictionary<String, HashSet20<String>> boundMap;
                if (!local)
                {
                    boundMap = SnapshotCollector.MakeBoundMap2(paths, node);
                }
                else
                {
                    boundMap = SnapshotCollector.MakeLocalBoundMap(paths, node);
                }

                // SpList, MappedPaths and PathBounds are parallel lists, filled at the same index
                // for each key. Every key in mapDict must also exist in boundMap, or the lookup
                // throws.
                foreach (String key in mapDict.Keys)
                {
                    task.SpList.Add(key);
                    task.MappedPaths.Add(new List<string>(mapDict[key].Keys));
                    task.PathBounds.Add(new List<string>(boundMap[key].Keys));
                }

                task.ManagedObjectName = omitCollectList.MoName;
                task.OmitCollectLines = new List<String>(omitCollectList.GetLines());

                if (!local)
                {
                    NetworkCredential credentials = _serverInfoProvider.GetCredentials(_dataSaver.ServerName);
                    task.UserAccount = credentials.UserName;
                    task.UserPassword = EllaVanEncription.Encrypt(credentials.Password);
                }
                task.Options = new SnapshotCollector.Options();
                task.Options.IsLocal = local;
                task.Options.LocalThreadNum = (UInt32)_cTaskInfo.LocalSnaphotCollectionThreadNum;
                task.Options.RemoteThreadNum = (UInt32)_cTaskInfo.RemoteSnaphotCollectionThreadNum;
                task.Options.StopCheckOnMaxError = _cTaskInfo.AacStopCheckOnMaxError;
                task.AccessErrorLimit = _cTaskInfo.AccessErrorLimit;

                // For Isilon, the snapshot is limited to the Audit section of the security
                // descriptors.
                if (_serverTypeProvider.GetServerType(node.ServerData.ServerName) == ServerType.Isilon)
                {
                    task.Options.FilteredAcSections = AccessControlSections.Audit;
                }

                OperationResult<ServerSession> collectResult = helper.CollectSnapshot(task, serverTimeoutInSeconds);
                // CheckResult runs before the result is accepted, so a failed agent operation goes
                // to the catch and rethrows.
                collectResult.CheckResult();
                Tracer.TraceFormatInfo("NonceCollectSnapshot2 - collect finished successfully on {0}", Name);
                result = collectResult;
            }
            catch (Exception e)
            {
                Tracer.TraceFormatInfo("NonceCollectSnapshot2 - failed to collect snapshot - {0} {1}", Name, e);
                _dataSaver.AddError(new Error(SeverityLevel.Error, Name, Funcs.Formatter(Resources.STR_ERR_AGENT_OPERATION, e.Message)));
                throw;
            }

            StorageData storageData = new StorageData(result.OperationId, string.Empty);
            TempPathCleaner cleaner = new TempPathCleaner(Funcs.Combine(_dataSaver.TempPath, Path.GetRandomFileName()));
            try
            {
                Funcs.CreateDirectory(cleaner.TempDir);
                try
                {
                    Tracer.TraceFormatInfo("NonceCollectSnapshot2 - take operation result on {0}", node.ServerData.ServerName);
                    helper.TakeOperationResult(result.OperationId, storageData, cleaner.TempDir);
                    Tracer.TraceFormatInfo("NonceCollectSnapshot2 - took operation result successfully on {0}", node.ServerData.ServerName);
                    // Errors returned by the agent are added only when taking the result
                    // succeeded.
                    _dataSaver.AddError(result.ReturnedValueInternal.Errors);
                }
                catch (Exception e)
                {
                    Tracer.TraceFormatInfo("NonceCollectSnapshot2 - failed to take operation result {0} with {1}", Name, e);
                    _fileListener.Add(new Error(SeverityLevel.Error, node.ServerData.ServerName, Funcs.Formatter(Resources.STR_ERR_AGENT_OPERATION, e.Message)));
                }

                try
                {
                    Tracer.TraceFormatInfo("NonceCollectSnapshot2 - clean operation data on {0}, operationId {1}", node.ServerData.ServerName, result.OperationId);
                    helper.CleanOperationData(result.OperationId);
                    Tracer.TraceFormatInfo("NonceCollectSnapshot2 - cleaned operation data successfully on {0}, operationId {1}", node.ServerData.ServerName, result.OperationId);
                }
                catch (Exception e)
                {
                    Tracer.TraceFormatInfo("NonceCollectSnapshot2 - failed to clean operation data on {0}, operationId {1} with {2}", node.ServerData.ServerName, result.OperationId, e);
                    _fileListener.Add(new Error(SeverityLevel.Error, node.ServerData.ServerName, Funcs.Formatter(Resources.STR_ERR_AGENT_OPERATION, e.Message)));
                }

                // Runs after the cleanup step, whatever the outcome of taking the result, and
                // reads each returned snapshot file from the temp directory.
                foreach (FileSystemSnapshotFile file in result.ReturnedValueInternal.FileSystemSnapshots)
                {
                    PassBounds(cleaner.TempDir, file, output);
                }
            }
            finally
            {
                cleaner.Dispose();
            }
        }

        /// <summary>
        /// Reads SACL errors from the agent storage, keeps only those with Time not earlier than
        /// the previous session's start, merges them and forwards them. With no previous session,
        /// DateTime.MinValue keeps every error. It then retains the storage with the value 2880 (60
        /// * 24 * 2).
        /// </summary>
        private void nonceCollectSACL(ClientSession session)
        {
            AgentHelper helper = new AgentHelper(session);
            ICollection<Error> errors = helper.CollectSaclErrors(_dataSaver.AgentPersistentStorage);

            DateTime collectionTime = (_previousSession != null) ? _previousSession.StartTime : DateTime.MinValue;
            errors = new List<Error>(errors).FindAll(x => x.Time >= collectionTime);

            foreach (var error in ErrorHandler2.MergeAuditErrors(_dataSaver.ServerName, errors))
            {
                _fileListener.Add(error);
            }

            helper.RetainStorage(_dataSaver.AgentPersistentStorage, 60 * 24 * 2);
        }

        /// <summary>
        /// Scans the agent's recurrent tasks for SACL task configs. When a task has not completed
        /// since its last change (LastComplete &lt;= LastChange) and its action is not Check,
        /// AuditAutoConfigRunning is set. The flag is only OR-ed, so once true it stays true.
        /// </summary>
        private void nonceHardenSaclRegistration(ClientSession session, BaseNode node)
        {
            FSCRLib.Agent.Version0.SystemAclTaskConfig config = null;

            bool isSACLMaintaining = true;

            AgentHelper helper = new AgentHelper(session);
            foreach (RecurrentTaskConfigBase task in helper.GetRecurrentTaskList(_dataSaver.AgentPersistentStorage))
            {
                config = task as FSCRLib.Agent.Version0.SystemAclTaskConfig;
                if (config == null)
                    continue;

                Tracer.TraceFormatInfo("taskList - cacheKey {0} sact {1} action {2} completed {3}", _dataSaver.ServerName, config.Activity.ServerName, config.Activity.Action, config.LastComplete);

                Tracer.TraceFormatInfo("taskList - cacheKey {0} sact {1} action {2} listeqinfo {3}", _dataSaver.ServerName, config.Activity.ServerName, config.Activity.Action, config.LastComplete <= config.LastChange);
                if (config.LastComplete <= config.LastChange)
                {
                    switch (config.Activity.Action)
                    {
                        case FSCRLib.Agent.Operations.SystemAclTask.ActionType.Check: break;
                        default: _dataSaver.AuditAutoConfigRunning |= isSACLMaintaining; break;
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Builds a recurrent SACL task for the node's reserved paths and schedules it under the
        /// shared storage GUID with the interval, TTL and runtime limits from the task info. A
        /// failure is recorded on the DataSaver and rethrown to ProcessServer.
        /// </summary>
        private void NonceCollect2(ClientSession session, BaseNode node, IEnumerable<SharePath> paths, OmitCollectList omitCollectList, CustomSacl customSacl, bool local)
        {
            SystemAclTask task = new SystemAclTask();
            AgentHelper helper = new AgentHelper(session);

            String Name = node.ServerData.ServerName;
            try
            {
                Tracer.TraceFormatInfo("NonceCollect2 - configuring system sacl task via {0} to {1}", session.ServerName, Name);

                task.ServerName = Name;
                task.SpList = new List<String>();

                Dictionary<String, HashSet20<String>> mapDict;
                if (!local)
                {
                    mapDict = SnapshotCollector.MakePathMap(paths, node);
                }
                else
                {
                    mapDict = SnapshotCollector.MakeLocalPathMap(paths, node);
                }

                IDictionary<String, HashSet20<String>> boundMap;
                if (!local)
                {
                    boundMap = SnapshotCollector.MakeBoundMap2(paths, node);
                }
                else
                {
                    boundMap = SnapshotCollector.MakeLocalBoundMap(paths, node);
                }

                foreach (String key in mapDict.Keys)
                {
                    task.SpList.Add(key);
                    task.MappedPaths.Add(new List<String>(mapDict[key].Keys));
                    task.PathBounds.Add(new List<String>(boundMap[key].Keys));
                }

                task.ManagedObjectName = omitCollectList.MoName;
                task.OmitCollectLines = new List<String>(omitCollectList.GetLines());
                task.Options = new SnapshotCollector.Options();
                task.Options.IsLocal = local;
                task.Options.LocalThreadNum = (UInt32)_cTaskInfo.LocalSnaphotCollectionThreadNum;
                task.Options.RemoteThreadNum = (UInt32)_cTaskInfo.RemoteSnaphotCollectionThreadNum;
                // The traversal filter covers Access, Owner and Group. Audit is left out here,
                // while the snapshot for Isilon uses Audit alone.
                task.Options.FilteredAcSections = AccessControlSections.Access | AccessControlSections.Owner | AccessControlSections.Group;
                task.Options.StopCheckOnMaxError = _cTaskInfo.AacStopCheckOnMaxError;

                // A custom SACL stored for the omit list's MoName takes priority. Otherwise the
                // audit SDDL is generated for Everyone from the report options.
                if (customSacl.TryGetSd(omitCollectList.MoName, out RawSecurityDescriptor rawSd))
                {
                    task.SddlAudit = rawSd.GetSddlForm(AccessControlSections.Audit);
                }
                else
                {
                    task.SddlAudit = SystemAclTuner2.GenerateSddlEveryone(_cTaskInfo.ReportOptions);
                }

                // With audit configuration on, existing SACLs are overwritten or appended to
                // depending on AacOverwriteExistingAcl. With it off, the task only checks.
                if (_cTaskInfo.ConfigureAuditOnServers)
                {
                    if (_cTaskInfo.AacOverwriteExistingAcl)
                    {
                        task.Action = FSCRLib.Agent.Operations.SystemAclTask.ActionType.Overwrite;
                    }
                    else
                    {
                        task.Action = FSCRLib.Agent.Operations.SystemAclTask.ActionType.Append;
                    }
                }
                else
                {
                    task.Action = FSCRLib.Agent.Operations.SystemAclTask.ActionType.Check;
                }

                if (!local)
                {
                    NetworkCredential credentials = _serverInfoProvider.GetCredentials(_dataSaver.ServerName);
                    task.UserAccount = credentials.UserName;
                    task.UserPassword = EllaVanEncription.Encrypt(credentials.Password);
                }

                task.SpeedLimit = _cTaskInfo.AacTraverseJobSpeedLimit;
                task.AccessErrorLimit = _cTaskInfo.AccessErrorLimit;
                task.IncorrectAuditErrorLimit = _cTaskInfo.IncorrectAuditErrorLimit;
                task.UnnecessaryAuditErrorLimit = _cTaskInfo.UnnecessaryAuditErrorLimit;

                FSCRLib.Agent.Version0.SystemAclTaskConfig config = new FSCRLib.Agent.Version0.SystemAclTaskConfig();

                config.Activity = task;
                config.StorageId = _dataSaver.AgentPersistentStorage;
                config.IntervalSeconds = _cTaskInfo.AacTraverseJobInterval;
                config.TtlMinutes = _cTaskInfo.AacTraverseJobTtl;
                config.RuntimeLimitMinutes = _cTaskInfo.AacTraverseJobRuntimeLimit;

                helper.ScheduleSaclTask(config);
                Tracer.TraceFormatInfo("NonceCollect2 - configuration of system sacl task via {0} succeed on {1}", session.ServerName, Name);
            }
            catch (Exception e)
            {
                Tracer.TraceFormatInfo("NonceCollect2 - failed to configure system sacl task via {0} - {1} {2}", session.ServerName, Name, e);
                _dataSaver.AddError(new Error(SeverityLevel.Error, Name, Funcs.Formatter(Resources.STR_ERR_AGENT_OPERATION, e.Message)));
                throw;
            }
        }

        /// <summary>
        /// Asks the agent for the node's volume map with the value 60u and saves it under the
        /// DataSaver's server name. If the query or the save fails and no map was returned, it
        /// tries to load a stored map by the agent session's server name. It returns null when both
        /// fail.
        /// </summary>
        private VolumesMap VolumesCollector(ClientSession session, BaseNode node, bool local)
        {
            AgentHelper helper = new AgentHelper(session);
            String currentServer = node.ServerData.ServerName;
            Tracer.TraceFormatInfo("VolumesCollector {0}", session.ServerName);
            VolumesMap volumesMap = null;

            try
            {
                VolumeProspectTask task = new VolumeProspectTask();
                task.ServerName = currentServer;
                task.IsLocal = local;
                if (!local)
                {
                    NetworkCredential credentials = _serverInfoProvider.GetCredentials(_dataSaver.ServerName);
                    task.UserAccount = credentials.UserName;
                    task.UserPassword = EllaVanEncription.Encrypt(credentials.Password);
                }
                volumesMap = helper.GetVolumesMap(task, _fileListener, 60u);

                Funcs.SaveVolumesMap(_dataSaver.SaveToDir, _dataSaver.ServerName, volumesMap);
            }
            catch (Exception e)
            {
                Tracer.TraceFormatInfo("VolumesCollector {0} {1}", session.ServerName, e);
            }

            try
            {
                if (volumesMap == null)
                {
                    volumesMap = Funcs.LoadVolumesMap(_dataSaver.SaveToDir, session.ServerName);
                }
            }
            catch (Exception e)
            {
                Tracer.TraceFormatInfo("VolumesCollector {0}", e);
            }
            return volumesMap;
        }
        /// <summary>
        /// Collects the snapshot on this host without an agent, streaming unsorted objects to
        /// output. The error handler buffers audit errors and enforces the access error limit. The
        /// ACL tuner is built from an empty SDDL list.
        /// </summary>
        private void NoAgentCollectSnapshot(BaseNode node, ICollection<SharePath> paths, IOutputConveyer<FSObject> output, Boolean checkLocal)
        {
            String Name = node.ServerData.ServerName;
            String msg = "Collecting Snapshot for host {0}, check local {1}, share paths {2}.";
            Tracer.TraceFormatInfo(msg, Name, checkLocal, String.Join(", ", new List<SharePath>(paths).ConvertAll(x => x.ConstructUncPath()).ToArray()));
            ErrorHandler2.Options errorHandlerOptions = new ErrorHandler2.Options();
            errorHandlerOptions.SecurityAccessMode = SecurityInterceptor.TuneMode.None;
            errorHandlerOptions.EnableAuditErrorBuffering = true;
            errorHandlerOptions.AccessErrorLimit = _cTaskInfo.AccessErrorLimit;

            ErrorHandler2 errorHandler = new ErrorHandler2(node.ServerData.ServerName, _fileListener, errorHandlerOptions);

            SnapshotCollector.Options options = new SnapshotCollector.Options();
            options.IsLocal = checkLocal;
            options.LocalThreadNum = (UInt32)_cTaskInfo.LocalSnaphotCollectionThreadNum;
            options.RemoteThreadNum = (UInt32)_cTaskInfo.RemoteSnaphotCollectionThreadNum;

            if (_serverTypeProvider.GetServerType(node.ServerData.ServerName) == ServerType.Isilon)
            {
                options.FilteredAcSections = AccessControlSections.Audit;
            }

            SnapshotCollector collector = new SnapshotCollector(_dataSaver.TempPath,
                _omitListProvider.GetOmitCollectList(),
                errorHandler,
                new SystemAclTuner2(SystemAclTuner2.SddlToAceList(true, String.Empty)),
                options);

            collector.CollectUnsorted(paths, node, output);
        }

        /// <summary>
        /// Keeps each path the shared reservation grants and traces each refusal. The returned list
        /// keeps the input order.
        /// </summary>
        private ICollection<SharePath> reserveShared(BaseNode server, IEnumerable<SharePath> paths, SharedReservation reservation)
        {
            List<SharePath> answer = new List<SharePath>();
            foreach (SharePath path in paths)
            {
                if (reservation.ReservePath(path))
                {
                    answer.Add(path);
                    Tracer.TraceFormatInfo("reserveShared - server {0}: path {1} successfully reserved", server.ServerData.ServerName, path.ConstructUncPath());
                }
                else
                {
                    Tracer.TraceFormatInfo("reserveShared - server {0}: path {1} wasn't reserved", server.ServerData.ServerName, path.ConstructUncPath());
                }
            }
            return answer;
        }

        /// <summary>
        /// Reads every object of one snapshot file in tempDir and writes it to output in file
        /// order.
        /// </summary>
        private static void PassBounds(String tempDir, FileSystemSnapshotFile soulFile, IOutputConveyer<FSObject> output)
        {
            foreach (FSObject obj in new ConveyerToReader<FSObject>(new SnapshotReader(tempDir, soulFile)))
            {
                output.Write(obj);
            }
        }

        /// <summary>
        /// Checks each non-omitted path's SACL directly against the Everyone ACEs built from the
        /// report options. Missing entries are reported as incorrect audit, and extra entries as
        /// unnecessary audit. Errors are buffered in the handler and flushed at the end.
        /// </summary>
        private void EvilCollectSacl(String local, IEnumerable<SharePath> paths, CTaskInfo taskInfo, IErrorListener listener)
        {
            ErrorHandler2.Options errorHandlerOptions = new ErrorHandler2.Options();
            errorHandlerOptions.EnableAuditErrorBuffering = true;
            errorHandlerOptions.SecurityAccessMode = SecurityInterceptor.TuneMode.Check;
            ErrorHandler2 errorHandler = new ErrorHandler2(local, listener, errorHandlerOptions);

            SystemAclTuner2 checker = new SystemAclTuner2(SystemAclTuner2.GenerateEveryone(taskInfo.ReportOptions));

            Exception error = null;
            try
            {
                // Reading a SACL needs the Windows security privilege. If enabling it fails, the
                // error is traced and the checks still run, so each path's read can then fail and
                // be reported through the handler.
                PrivilegeCounter.GetInstance().SetPrivileges(SecurityConstants.Privilege.SE_SECURITY_NAME, true);
            }
            catch (Exception e)
            {
                error = e;
                Tracer.TraceFormatInfo("EvilCollectSacl - failed to set SE_SECURITY_NAME - {0}", error);
            }

            // Perform proper check
            foreach (SharePath path in paths)
            {
                String itemName = path.ConstructUncPath();
                if (!_omitListProvider.GetOmitCollectList().IsMatch(path.Share.Node.ServerData.ServerName, path.ConstructUncPath()))
                {
                    // The handler's root is switched to the current path before any error for it
                    // is reported.
                    errorHandler.OnRootChange(path.ConstructUncPath());
                    try
                    {
                        RawSecurityDescriptor rawSD = null;
                        String SDDLAudit = null;

                        using (FileSecurityU fileSecurity = new FileSecurityU(itemName, AccessControlSections.Audit, false))
                        {
                            rawSD = fileSecurity.RawSd;
                            SDDLAudit = rawSD.GetSddlForm(AccessControlSections.Audit);
                        }

                        ICollection<GenericAce> errorAceList = checker.CheckExisting(rawSD.SystemAcl, AceKeeper.TreeType.Direct, AceKeeper.FileType.Folder);

                        // The direct check is confirmed by the effective check, and only ACEs that
                        // still fail the effective check are reported.
                        if (errorAceList.Count > 0)
                        {
                            errorAceList = checker.CheckExistingEffective(rawSD, AceKeeper.TreeType.Direct, AceKeeper.FileType.Folder);
                        }

                        if (errorAceList.Count > 0)
                        {
                            errorHandler.ProceedError(new IncorrectAuditException(path.ConstructUncPath(), true, SDDLAudit, errorAceList));
                        }

                        // The reverse check uses the existing SACL as the expected list and tests
                        // the generated Everyone descriptor against it. ACEs it reports are
                        // present on the path beyond what the options require.
                        SystemAclTuner2 newSACLchecker = new SystemAclTuner2(SystemAclTuner2.SddlToAceList(true, SDDLAudit));

                        ICollection<GenericAce> unnessarisedAce = newSACLchecker.CheckExistingEffective(new RawSecurityDescriptor(SystemAclTuner2.GenerateSddlEveryone(taskInfo.ReportOptions)), AceKeeper.TreeType.Direct, AceKeeper.FileType.Folder);
                        if (unnessarisedAce.Count > 0)
                        {
                            errorHandler.ProceedError(new UnnecessaryAuditException(path.ConstructUncPath(), true, SDDLAudit, unnessarisedAce));
                        }
                    }
                    catch (Exception e)
                    {
                        errorHandler.ProceedError(e, itemName);
                    }
                }
            }

            errorHandler.Flush();
        }

        /// <summary>
        /// Builds an agent audit task from the preferred and stored configurations and sets
        /// CheckOnly to false so the agent applies changes. Credentials are sent only for remote
        /// targets. A failure becomes an error on the listener without a server name.
        /// </summary>
        private void NonceAuditConfigurator(ClientSession session, BaseNode node, Configuration preferrableConfiguration, Configuration serverConfiguration, Boolean local, Boolean checkLocal, Int32 serverTimeoutInSeconds)
        {
            AuditSettingsTask task = AuditSettingsChecker.CreateConfigTaskForAgent(node, preferrableConfiguration, serverConfiguration, checkLocal);
            AgentHelper helper = new AgentHelper(session);
            String serverName = node.ServerData.ServerName;

            task.ServerName = serverName;
            task.CheckOnly = false;
            task.IsLocal = local;
            if (!local)
            {
                NetworkCredential credentials = _serverInfoProvider.GetCredentials(_dataSaver.ServerName);
                task.UserAccount = credentials.UserName;
                task.UserPassword = EllaVanEncription.Encrypt(credentials.Password);
            }

            try
            {
                helper.ConfigurePoliciesAndLogs(_dataSaver, task, serverTimeoutInSeconds);
            }
            catch (Exception e)
            {
                Tracer.TraceFormatInfo("NonceAuditConfigurator - failed to configure auditstate for {0} with {1}", serverName, e);
                _fileListener.Add(new Error(SeverityLevel.Error, string.Format(Resources.STR_ERR_AGENT_OPERATION, e.Message)));
            }
        }

        /// <summary>
        /// Same task as NonceAuditConfigurator, but with CheckOnly set to true, so the agent only
        /// reports the audit state.
        /// </summary>
        private void NonceAuditChecker(ClientSession session, BaseNode node, Configuration preferrableConfiguration, Configuration serverConfiguration, Boolean local, Boolean checkLocal, Int32 serverTimeoutInSeconds)
        {
            AuditSettingsTask task = AuditSettingsChecker.CreateConfigTaskForAgent(node, preferrableConfiguration, serverConfiguration, checkLocal);
            AgentHelper helper = new AgentHelper(session);
            String serverName = node.ServerData.ServerName;

            task.ServerName = serverName;
            task.CheckOnly = true;
            task.IsLocal = local;
            if (!local)
            {
                NetworkCredential credentials = _serverInfoProvider.GetCredentials(_dataSaver.ServerName);
                task.UserAccount = credentials.UserName;
                task.UserPassword = EllaVanEncription.Encrypt(credentials.Password);
            }

            try
            {
                helper.ConfigurePoliciesAndLogs(_dataSaver, task, serverTimeoutInSeconds);
            }
            catch (Exception e)
            {
                Tracer.TraceFormatInfo("NonceAuditChecker - unable acquire auditstate for {0} with {1}", serverName, e);
                _fileListener.Add(new Error(SeverityLevel.Error, string.Format(Resources.STR_ERR_AGENT_OPERATION, e.Message)));
            }
        }
    }
}

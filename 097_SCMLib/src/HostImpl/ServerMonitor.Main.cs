namespace SCMLib.HostImpl
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Threading;

    using Ellavan.AuditCore;
    using Ellavan.WSA.Common;

    using remotinghost;
    using SCMLib.ConfigurationManagement;
    using SCMLib.HostImpl.AuditArchive;
    using SCMLib.HostImpl.Queue;
    using SCMLib.LogManagement;
    using SCMLib.ServerSessions;
    using SCMLib.ServerSessions.AgentState;
    using SCMLib.ServerSessions.Listeners;
    using SCMLib.ServerSessions.TaskState.Version0;
    using SCMLib.UsageStatistics;
    using SCMLib.ServerSessions.AgentState.Version1;
    using SCMLib.Streams.Util;
    using DataCollectionStatus = EllaVan.ChangeReporterConfigurator.DataCollectionStatus.State;

    using TaskInfo = SCMLib.TaskInfo.Version3;

    /// <summary>
    /// The host's plan loop: reads the global and plan settings, routes every plan server to the
    /// activity, SIT or agent queue, and moves each queue through discovery and processing.
    /// </summary>
    public partial class ServerMonitor : ThreadWrapper, IDisposable
    {
        /// <summary>Time between two passes of the main loop.</summary>
        private static readonly TimeSpan PassPeriod = TimeSpan.FromSeconds(1);

        /// <summary>How long a discovery may take before the server goes back to waiting.</summary>
        private static TimeSpan eft = TimeSpan.FromMinutes(5);

        private readonly ConfigurationManager egh;
        private readonly IConfigServer egg;
        private readonly EventLogWrapper ege;
        private readonly UsageStatisticUpdater egk;
        private readonly IServerSessionConsumer egl;
        private readonly SCMLib.ThreadManagement.CancellationTokenSource egj = new SCMLib.ThreadManagement.CancellationTokenSource();
        private readonly AuditArchiveUploader auditArchiveUploader = new AuditArchiveUploader();
        private readonly IErrorListener egf;

        private readonly PlanInfoKeeper pik = new PlanInfoKeeper();
        private readonly PlanStorageInfoKeeper psik;
        private readonly ServerTaskStateKeeper stsk = new ServerTaskStateKeeper();
        private readonly RemoteAgentStateKeeper rask = new RemoteAgentStateKeeper();
        private readonly OmitListProviderSource omitListProviderSource = new OmitListProviderSource();
        private readonly LicenseUsageUpdater efs = new LicenseUsageUpdater();
        private readonly ErrorAggregatorByMpAndServer egm = new ErrorAggregatorByMpAndServer();

        /// <summary>Plan ids with a forced run in progress, and the servers that run waits for.</summary>
        private readonly Dictionary<string, ForcedUpdateInfo> forcedUpdateList = new Dictionary<string, ForcedUpdateInfo>(StringComparer.Ordinal);

        /// <summary>Guards plan creation, update and routing.</summary>
        private readonly object efi = new object();

        /// <summary>Set once the first population has brought the queues in line with the configuration.</summary>
        private readonly ManualResetEvent efn = new ManualResetEvent(false);

        private readonly BaseServerQueue<IReadOnlyServerTaskState> ActivityQueue = new BaseServerQueue<IReadOnlyServerTaskState>("Activity");
        private readonly BaseServerQueue<IReadOnlyServerTaskState> SitQueue = new BaseServerQueue<IReadOnlyServerTaskState>("Sit");
        private readonly BaseServerQueue<IReadOnlyServerTaskState> AgentsQueue = new BaseServerQueue<IReadOnlyServerTaskState>("Agents");

        // Global settings (ReadGlobalSettings).
        private bool efo;
        private bool efr;
        private int efp;
        private SCMLib.Throttling.CpuLimitEngine efq;
        private TimeSpan efu;
        private TimeSpan efv;
        private int efx = 20;
        private int efy = 32;
        private TaskInfo.TwinStorageSettings efz;
        private TaskInfo.TwinStorageSettings ega;
        private TaskInfo.TwinStorageSettings egb;
        private TaskInfo.TwinStorageSettings egc;
        private SCMLib.ConfServer.CustomCertificateType egd;

        public ServerMonitor(IConfigServer configServer, ConfigurationManager configurationManager, EventLogWrapper eventLog,
            IServerSessionConsumer repository, UsageStatisticUpdater statUpdater)
        {
            egg = configServer;
            egh = configurationManager;
            ege = eventLog;
            egl = repository;
            egk = statUpdater;
            psik = new PlanStorageInfoKeeper(egi);
            egf = new SCMLib.LogManagement.EventLogListener(ege, null, new ItemNameProvider(null));
            egh.MpChanged += UpdateSpecificTaskMonitoringPlanInfo;
            HostServices.Instance.AgentPlanManager = new AgentPlanManager(this);
        }

        /// <summary>Set once the plans have been read for the first time.</summary>
        public WaitHandle Populated => efn;

        internal IServerSessionConsumer Repository => egl;

        public IServerSessionConsumer ServerSessionConsumer => egl;

        internal RemoteAgentStateKeeper RemoteAgentStates => rask;

        private UsageStatisticUpdater statUpdaterSource => egk;

        private ErrorAggregatorByMpAndServer SeverityNoneErrorsAggregator => egm;

        /// <summary>The audit archive's uploader, which every plan storage feeds.</summary>
        private Uploader<IACNode> egi => auditArchiveUploader.Uploader;

        protected override void ThreadImpl()
        {
            var activatorManager = new RemoteActivatorManager(Environment.Is64BitProcess ? HostProcessPlatform.x64 : HostProcessPlatform.x86);
            var lastPopulation = DateTime.MinValue;
            auditArchiveUploader.Start();
            try
            {
                while (!IsStopRequested)
                {
                    try
                    {
                        UpdateLicenseUsageFlags();
                        // Plans and global settings are read again once the repopulation interval
                        // has passed; plan changes in between come through MpChanged.
                        if ((DateTime.UtcNow - lastPopulation).Duration() >= efu)
                        {
                            ReadGlobalSettings();
                            ApplyHostCpuRateLimit();
                            omitListProviderSource.Reload();
                            PopulateGlobal(egh.GetGuidsMoWithAS().ToList());
                            lastPopulation = DateTime.UtcNow;
                        }
                        MoveWaiting();
                        PerformDiscovery(egj.Token);
                        StartProcessing(egj.Token, activatorManager);
                        CheckForcedUpdateTimeouts();
                        egm.FlushExpired(pik);
                    }
                    catch (Exception ex)
                    {
                        Tracer.TraceFormatInfo("ServerMonitor pass failed: {0}", ex);
                    }
                    if (egj.Token.WaitHandle.WaitOne(PassPeriod))
                        break;
                }
            }
            finally
            {
                egj.Cancel();
                foreach (var queue in new[] { ActivityQueue, SitQueue, AgentsQueue })
                    foreach (var processing in queue.CopyServersInProcessing())
                        queue.StopProcessing(processing.Key, TimeSpan.FromSeconds(30));
                lock (forcedUpdateList)
                    foreach (var forced in forcedUpdateList.Values)
                        forced.CancelCompletitionRoutine();
                auditArchiveUploader.Stop();
                auditArchiveUploader.Join(30000);
            }
        }

        public override void Stop()
        {
            base.Stop();
            egj.Cancel();
        }

        public void Dispose()
        {
            egh.MpChanged -= UpdateSpecificTaskMonitoringPlanInfo;
            egj.Cancel();
            psik.Dispose();
            pik.Dispose();
            auditArchiveUploader.Dispose();
            efn.Close();
        }
        #region Server state and timing

        private TimeSpan GetPlanTime(string planId, Func<TaskInfo.CTaskInfo, TimeSpan> read)
        {
            return pik.TryFindTaskInfo(planId, out TaskInfo.CTaskInfo taskInfo) ? read(taskInfo) : TimeSpan.Zero;
        }

        /// <summary>Validity of the last activity data: the plan's data collection period.</summary>
        private TimeSpan egu(string planId) => GetPlanTime(planId, GetDataCollectionInterval);

        /// <summary>Validity of the last SIT data: the plan's snapshot period.</summary>
        private TimeSpan egv(string planId) => GetPlanTime(planId, GetSitCollectionInterval);

        /// <summary>How long a forced run waits for an agent's audit data.</summary>
        private TimeSpan ehu(TaskInfo.CTaskInfo info)
        {
            return info.ForcedDataCollectionAgentTimeLimitMinutes == 0 ?
                TimeSpan.Zero : TimeSpan.FromMinutes(info.ForcedDataCollectionAgentTimeLimitMinutes);
        }

        private TimeSpan GetExpirationTimeForPlan(string planId) => GetPlanTime(planId, GetMaxAgentInactivity);

        private TimeSpan GetAgentRedeployInterval(string planId) => GetPlanTime(planId, GetMaxAgentInactivity);

        private TimeSpan GetAgentConnectionTimeout(string planId) => GetPlanTime(planId, GetMaxAgentInactivity);

        /// <summary>A server with a forced run waiting for it starts at once.</summary>
        private bool CheckServerForStart(PlanServer server) => IsForcedUpdatePending(server);

        private bool NeedToSignal(PlanServer server) => IsForcedUpdatePending(server);

        /// <summary>Stamps the start of an activity pass (in the state and in a forced run).</summary>
        private void UpdateLastAttempt(PlanServer server, DateTime time, bool save)
        {
            stsk.UpdateSavingAuditData(server, time);
            UpdateSavingAuditData(server, time);
            if (save)
                SaveServerState(server);
        }

        /// <summary>Stamps the start of a SIT pass.</summary>
        private void UpdateSitTimes(PlanServer server, DateTime time, bool save)
        {
            stsk.UpdateSavingSitData(server, time);
            if (save)
                SaveServerState(server);
        }

        /// <summary>
        /// Ends a server's activity pass: a good pass makes its start the last saved time; either
        /// way the server no longer holds a forced run.
        /// </summary>
        private void ehe(PlanServer server, bool succeeded)
        {
            if (succeeded)
            {
                stsk.ShiftLastSavedAuditData(server);
                CommitSavingAuditData(server);
            }
            UpdateLastSavedAuditData(server, DateTime.UtcNow, egj.Token);
            SaveServerState(server);
        }

        /// <summary>Ends a server's SIT pass.</summary>
        private void ehb(PlanServer server, bool succeeded)
        {
            if (succeeded)
                stsk.ShiftLastSavedSitData(server);
            SaveServerState(server);
        }

        private void egz(PlanServer server, bool stateSyncRequired, bool save)
        {
            stsk.UpdateStateSync(server, stateSyncRequired);
            if (save)
                SaveServerState(server);
        }

        /// <summary>A server leaving the plan no longer holds a forced run.</summary>
        private void WriteActivityRecord(PlanServer server, DateTime time, ICancellationToken token)
        {
            UpdateLastSavedAuditData(server, time, token);
        }

        private void SaveServerState(PlanServer server)
        {
            if (TryGetServerSessionDir(server, out string dir))
            {
                Directory.CreateDirectory(dir);
                stsk.TrySaveState(dir, server);
            }
        }

        private void UpdateComponentStatus(StatusComponent component, PlanServer server, DataCollectionStatus status, bool save)
        {
            if (stsk.UpdateComponentStatus(server, component, status, out bool changed) && changed && save)
                SaveServerState(server);
        }

        /// <summary>The plan's status follows the worst status of its servers.</summary>
        private void UpdateCriticalErrorsStatus(PlanServer server, bool save)
        {
            if (!pik.Plans.TryGetValue(server.MonitoringPlanId, out PlanInfo planInfo))
                return;
            var statuses = planInfo.ServerCollection
                .Select(ps => stsk.TryFindReadOnlyState(ps, out IReadOnlyServerTaskState state) ? state.ComponentStatuses.GetTotalStatus() : DataCollectionStatus.Completed)
                .ToArray();
            planInfo.UiSummaryStatus = SummaryStatusUpdater.SumUpStatus(statuses);
            if (save)
                pik.TrySavePlanState(GetMpDir(server.MonitoringPlanId), server.MonitoringPlanId);
        }

        /// <summary>Reports a failed pass to the server's listener; true once reported.</summary>
        private bool ehs(PlanServer server, IReadOnlyServerTaskState state, bool forced, string reason, IErrorListener listener)
        {
            listener.Add(new SCMLib.ServerSessions.Error(forced ? SeverityLevel.Error : SeverityLevel.Warning, state.ServerName, reason, DateTime.UtcNow));
            return true;
        }

        /// <summary>The plan's filtered listener for one server and component.</summary>
        private bool eht(PlanServer server, StatusComponent component, bool save, out IErrorListener listener)
        {
            listener = null;
            if (!pik.Plans.TryGetValue(server.MonitoringPlanId, out PlanInfo planInfo))
                return false;
            var scope = new ServerScopeErrorListener(UpdateComponentStatus, server, component, save);
            listener = planInfo.CreateFilteredErrorListener(SCMLib.Omits.ErrorOutputToListener.CreateCompositeErrorListener(
                new IErrorListener[] { planInfo.ErrorListener, scope, planInfo.SummaryErrorListener }));
            return true;
        }

        #endregion

        #region Plans and agents

        private void StopPlanProcessing(string planId)
        {
            RemoveForcedUpdate(planId);
            foreach (var queue in new[] { ActivityQueue, SitQueue, AgentsQueue })
                foreach (var processing in queue.CopyServersInProcessing().Where(kv => kv.Key.MonitoringPlanId == planId))
                    queue.StopProcessing(processing.Key, TimeSpan.FromSeconds(30));
        }

        /// <summary>A server with a hub in the plan's compression list is collected through that hub.</summary>
        private bool MigrateServerCandidateName(PlanServer server, out string agentServerName)
        {
            agentServerName = null;
            if (!pik.Plans.TryGetValue(server.MonitoringPlanId, out PlanInfo planInfo) || planInfo.OmitListProvider == null)
                return false;
            agentServerName = planInfo.OmitListProvider.GetCompressionList().GetHub(server.ServerName);
            return !string.IsNullOrEmpty(agentServerName);
        }

        /// <summary>The id of an agent the server already had carries over to its hub.</summary>
        private bool ConvertToLicenseServer(PlanServer server, out string agentId)
        {
            agentId = null;
            if (rask.TryFindByName(server.ServerName, out RemoteAgentState state))
                agentId = state.AgentId;
            return !string.IsNullOrEmpty(agentId);
        }

        private string GetAgent(PlanServer server, PlanInfo planInfo)
        {
            return stsk.TryFindReadOnlyState(server, out IReadOnlyServerTaskState state) ? state.AgentServerName : null;
        }

        /// <summary>An agent whose session folder exists has already been deployed.</summary>
        private bool CheckIfPathExistsForPlan(PlanServer server, out string path)
        {
            return TryGetServerSessionDir(server, out path) && Directory.Exists(path);
        }

        internal bool TryFindAgentAliasesById(string agentId, out ICollection<string> aliases)
        {
            aliases = null;
            if (!rask.TryFindById(agentId, out RemoteAgentState state))
                return false;
            aliases = state.AgentAliases;
            return true;
        }

        internal IEnumerable<SCMLib.Agent.PlanConfig.Version3.AgentPlanConfig> GetAgentPlanConfigsOnlyForThatAgent(IEnumerable<string> aliases)
        {
            return pik.GetAgentPlanConfigsOnlyForThatAgent(aliases);
        }

        internal ICollection<PlanForceInfo> GetPlanForceInfoOnlyForThatAgent(ICollection<string> aliases)
        {
            var result = new List<PlanForceInfo>();
            lock (forcedUpdateList)
                foreach (var forced in forcedUpdateList.Values)
                    if (pik.Plans.TryGetValue(forced.PlanId, out PlanInfo planInfo) && planInfo.HasServersServingByThatAgent(aliases))
                        result.Add(new PlanForceInfo { MonitoringPlanId = forced.PlanId, Time = forced.Time });
            return result;
        }

        internal void UpdateLastAgentConnection(string agentId, DateTime time, bool save)
        {
            rask.UpdateLastAgentConnection(agentId, time, save);
        }

        internal void UpdateDataCollectionStatus(string agentId, SCMLib.Agent.PlanState.Version0.AgentPlanState state)
        {
            rask.CreateAndAddRemotePlanState(agentId, state);
        }

        /// <summary>An agent that finished the forced run releases the servers it serves.</summary>
        internal void UpdateForcedUpdateList(string agentId, string planId, DateTime lastCompletedCallerTime)
        {
            if (!TryFindAgentAliasesById(agentId, out ICollection<string> aliases))
                return;
            lock (forcedUpdateList)
            {
                if (!forcedUpdateList.TryGetValue(planId, out ForcedUpdateInfo forced) || lastCompletedCallerTime < forced.Time)
                    return;
                var served = forced.Servers.Values.Where(s => s.AgentServerName != null && aliases.Contains(s.AgentServerName)).Select(s => s.ServerName).ToList();
                foreach (var serverName in served)
                    UpdateLastSavedAuditData(new PlanServer(planId, serverName), lastCompletedCallerTime, egj.Token);
            }
        }

        internal void PushAuditData(string planId, IEnumerable<byte[]> data)
        {
            if (psik.TryFindPlanStorageInfo(planId, out IPlanStorageInfo storage))
                storage.ActivityQueueIo.EnqueueBinary(data.ToList());
        }

        internal void PushHealthData(string planId, IEnumerable<SCMLib.ServerSessions.Error> errors)
        {
            if (!pik.Plans.TryGetValue(planId, out PlanInfo planInfo))
                return;
            var listener = planInfo.CreateFilteredErrorListener(SCMLib.Omits.ErrorOutputToListener.CreateCompositeErrorListener(
                new IErrorListener[] { planInfo.ErrorListener, planInfo.SummaryErrorListener }));
            foreach (var error in errors)
                listener.Add(error);
        }

        internal void PushDiscoveryData(string agentId, string planId, string discoveredServer, DateTime lastDiscoveryTime)
        {
            stsk.UpdateDiscoverySuccessDate(new PlanServer(planId, discoveredServer), lastDiscoveryTime);
        }

        internal void PushStatisticsData(string agentId, string planId, string counterName, List<string> flags, TimeSpan? duration)
        {
            if (flags != null)
                egk?.UpdateFlagCounter(planId, agentId, flags);
            if (duration.HasValue)
                egk?.UpdateDurationCounter(planId, counterName, duration.Value);
        }

        internal void ReportDiscSpaceIssue(string agentId, string planId)
        {
            if (pik.Plans.TryGetValue(planId, out PlanInfo planInfo))
                planInfo.ErrorListener.Add(new SCMLib.ServerSessions.Error(SeverityLevel.Warning, agentId,
                    string.Format("Agent {0} has too little free disk space to keep collecting data.", agentId), DateTime.UtcNow));
        }

        /// <summary>The server's last session, packed for the agent that takes it over.</summary>
        internal SessionDataSender CreateSessionDataSender(string planId, string serverName)
        {
            var server = new PlanServer(planId, serverName);
            if (!TryGetServerSessionDir(server, out string dir))
                return null;
            stsk.TryFindServerSession(server, out var session);
            var temp = new TempPathCleaner(Funcs.Combine(GetMpTempDir(planId), Path.GetRandomFileName()));
            Directory.CreateDirectory(temp.TempDirectoryPath);
            var path = Funcs.Combine(temp.TempDirectoryPath, "fullData.zip");
            ServerSessionHelper.Serialize(session, dir, path);
            return new SessionDataSender(path, temp);
        }

        /// <summary>Receives a server's session from its agent into the server's session folder.</summary>
        internal SessionDataReceiver CreateSessionDataReceiver(string planId, string serverName)
        {
            if (!TryGetServerSessionDir(new PlanServer(planId, serverName), out string dir))
                return null;
            Directory.CreateDirectory(dir);
            Directory.CreateDirectory(GetMpTempDir(planId));
            return new SessionDataReceiver(dir, GetMpTempDir(planId));
        }

        /// <summary>The activity of one server goes, as activity records, to the plan's queue storage.</summary>
        private IOutputConveyer<SCMLib.DatabaseManagement.ScEvent> CreateConveyerForServer(PlanServer server, ItemDisplayInfo displayInfo,
            IPlanInfo planInfo, IPlanStorageInfo planStorageInfo, DateTime time)
        {
            var taskInfo = planInfo.TaskInfo;
            var converter = new Ellavan.WSA.ChangesProcessing.AcNodeConverter(SCMLib.ConfServer.CollectorConfigLoader.CollectorDatabaseProductCode,
                SCMLib.ConfServer.CollectorConfigLoader.CollectorGuid, taskInfo.ManagedObjectUiName, new Guid(taskInfo.ManagedObjectGuid),
                server.ServerName, planInfo.OmitListProvider.GetOmitReportArList(), displayInfo);
            return new ScEventToAcNodeOutput(converter, planStorageInfo.ActivityQueueOutput);
        }

        private sealed class ScEventToAcNodeOutput : IOutputConveyer<SCMLib.DatabaseManagement.ScEvent>
        {
            private readonly Ellavan.WSA.ChangesProcessing.AcNodeConverter converter;
            private readonly IOutputConveyer<IACNode> output;

            public ScEventToAcNodeOutput(Ellavan.WSA.ChangesProcessing.AcNodeConverter converter, IOutputConveyer<IACNode> output)
            {
                this.converter = converter;
                this.output = output;
            }

            public void Write(SCMLib.DatabaseManagement.ScEvent item)
            {
                foreach (IACNode node in converter.Convert(item))
                    using (node)
                        output.Write(node);
            }

            public void Flush()
            {
                output.Flush();
            }
        }

        #endregion

        #region Forced and out-of-turn runs (DcsShim)

        /// <summary>Starts a forced run of the plan: each of its servers starts at once.</summary>
        public void Force(string planId)
        {
            if (!pik.Plans.TryGetValue(planId, out PlanInfo planInfo))
                return;
            var forced = new ForcedUpdateInfo(planId, DateTime.UtcNow);
            foreach (var server in planInfo.ServerCollection)
                if (stsk.TryFindReadOnlyState(server, out IReadOnlyServerTaskState state))
                    forced.Servers[server.ServerName] = (ServerTaskState)state.Clone();
            lock (forcedUpdateList)
            {
                RemoveForcedUpdate(planId);
                forcedUpdateList[planId] = forced;
                planInfo.SummaryStatus = DataCollectionStatus.Completed;
                planInfo.UiSummaryStatus = DataCollectionStatus.RunInProgress;
                if (forced.Servers.Count == 0)
                    forced.RunCompletitionRoutine(this, egj.Token);
            }
        }

        public bool IsForceInProgress(string planId)
        {
            lock (forcedUpdateList)
                return forcedUpdateList.ContainsKey(planId);
        }

        /// <summary>Closes a forced run (the completion routine's thread).</summary>
        private void ForceUpdate(string planId, ICancellationToken cancellationToken)
        {
            CompleteForcedUpdate(planId, cancellationToken);
            UpdateCriticalErrorsStatus(new PlanServer(planId, string.Empty), true);
        }

        public void CollectActivityOutOfTurn(string planId, string itemId)
        {
            foreach (var server in GetServers(planId, itemId))
            {
                ActivityQueue.MoveFromWaitingToDiscoveryQueue(server);
                AgentsQueue.MoveFromWaitingToDiscoveryQueue(server);
            }
        }

        public void CollectSitOutOfTurn(string planId, string itemId)
        {
            foreach (var server in GetServers(planId, itemId))
                SitQueue.MoveFromWaitingToDiscoveryQueue(server);
        }

        /// <summary>The plan's servers of one item, or all of them when no item is named.</summary>
        private IEnumerable<PlanServer> GetServers(string planId, string itemId)
        {
            if (!pik.Plans.TryGetValue(planId, out PlanInfo planInfo))
                return Enumerable.Empty<PlanServer>();
            if (itemId == null)
                return planInfo.ServerCollection.ToList();
            return planInfo.FindAllServersByItemId(itemId).Select(s => new PlanServer(planId, s)).ToList();
        }

        public bool TryGetStatus(string planId, out DataCollectionStatus status)
        {
            status = DataCollectionStatus.Failed;
            if (!pik.Plans.TryGetValue(planId, out PlanInfo planInfo))
                return false;
            status = planInfo.UiSummaryStatus;
            return true;
        }

        public bool TryGetItemStatus(string planId, out Dictionary<string, DataCollectionStatus> statuses)
        {
            statuses = null;
            if (!pik.Plans.TryGetValue(planId, out PlanInfo planInfo))
                return false;
            statuses = new Dictionary<string, DataCollectionStatus>(planInfo.PlanState.GetItemStatuses());
            return true;
        }

        #endregion

        /// <summary>Names of the usage statistics counters kept for each plan.</summary>
        private static class Counters
        {
            public const string Counter_PlanSitProdedureDuration = "PlanSitProcedureDuration";
            public const string Counter_PlanSnapshotCollectionDuration = "PlanSnapshotCollectionDuration";
            public const string Counter_PlanEventCollectionDuration = "PlanEventCollectionDuration";
            public const string Counter_PlanDataAnalysisDuration = "PlanDataAnalysisDuration";
        }

        /// <summary>Hands the agent id a deployment returns back to the agent states under the agent's name.</summary>
        private sealed class AgentIdSubmitter : IAgentIdSubmitter
        {
            private readonly Action<string, string, bool> update;
            private readonly string agentServerName;

            public AgentIdSubmitter(Action<string, string, bool> update, string agentServerName)
            {
                this.update = update;
                this.agentServerName = agentServerName;
            }

            public void Submit(string agentId)
            {
                update(agentServerName, agentId, true);
            }
        }

        /// <summary>
        /// A forced run of one plan: the time it was asked for and a state copy of each of its
        /// servers; once every server has saved audit data newer than Time, the completion routine
        /// closes the run on its own thread.
        /// </summary>
        private sealed class ForcedUpdateInfo
        {
            private ForceUpdateInfo routine;

            public ForcedUpdateInfo(string planId, DateTime time)
            {
                PlanId = planId;
                Time = time;
            }

            public string PlanId { get; }

            public DateTime Time { get; }

            public Dictionary<string, ServerTaskState> Servers { get; } = new Dictionary<string, ServerTaskState>(StringComparer.OrdinalIgnoreCase);

            public void RunCompletitionRoutine(ServerMonitor owner, ICancellationToken cancellationToken)
            {
                // The routine runs once per forced run.
                if (routine != null)
                    return;
                routine = new ForceUpdateInfo(owner, PlanId, cancellationToken);
                routine.Start();
            }

            public void CancelCompletitionRoutine()
            {
                routine?.Stop();
            }
        }

        private partial class ErrorAggregatorByMpAndServer
        {
            private sealed class MpState
            {
                public List<SCMLib.ServerSessions.Error> Errors { get; } = new List<SCMLib.ServerSessions.Error>();

                public DateTime LastAddTime { get; set; }
            }

            /// <summary>Writes the plan's gathered errors to its error listener at once.</summary>
            public void ForceFlush(PlanInfo planInfo)
            {
                MpState mpState;
                lock (this.lockObj)
                {
                    if (!this.errorsByMp.TryGetValue(planInfo.PlanId, out mpState))
                        return;
                    this.errorsByMp.Remove(planInfo.PlanId);
                }
                Flush(planInfo, mpState.Errors);
            }

            /// <summary>Flushes the plans whose last error is older than the flush period.</summary>
            public void FlushExpired(PlanInfoKeeper planInfoKeeper)
            {
                List<string> expired;
                lock (this.lockObj)
                    expired = this.errorsByMp.Where(kv => DateTime.UtcNow - kv.Value.LastAddTime >= DefaultFlushPeriod).Select(kv => kv.Key).ToList();
                foreach (var mpId in expired)
                {
                    if (planInfoKeeper.Plans.TryGetValue(mpId, out PlanInfo planInfo))
                        ForceFlush(planInfo);
                    else
                        lock (this.lockObj)
                            this.errorsByMp.Remove(mpId);
                }
            }

            /// <summary>
            /// The errors of one server go out as one message of at most MaxHelathMessageLinesCount
            /// lines.
            /// </summary>
            private static void Flush(PlanInfo planInfo, List<SCMLib.ServerSessions.Error> errors)
            {
                foreach (var byServer in errors.GroupBy(e => e.ServerName ?? string.Empty, StringComparer.OrdinalIgnoreCase))
                {
                    var first = byServer.First();
                    var lines = byServer.Select(e => e.Text).Distinct().Take(MaxHelathMessageLinesCount);
                    planInfo.ErrorListener.Add(new SCMLib.ServerSessions.Error(first.Severity, byServer.Key, string.Join(Environment.NewLine, lines), first.Time));
                }
            }
        }
    }
}

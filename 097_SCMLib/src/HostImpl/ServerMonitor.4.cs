/*
 * Builds the per-server processors that a monitoring plan runs in three modes (snapshot "Sit"
 * collection, regular collection, and agent mode) and records timestamps for each mode in its
 * matching PostProcess method. Each factory looks up the server's display info and credential in
 * the plan and returns null when either is missing. Otherwise it fills a ServerProcessorOptions
 * from the plan's task info and wires composite error listeners that feed the plan listener and a
 * server-scope listener tied to one status component. Nested helpers group errors per plan under a
 * lock, run a cancellable forced update on its own thread, and time processing sections into usage
 * statistics and performance counters.
 */
namespace SCMLib.HostImpl
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Management;
    using System.Net;
    using System.Threading;

    using Ellavan.WSA.Common;

    using SCMLib.ConfServer;
    using SCMLib.ConfServer.DataCollection;
    using SCMLib.HostImpl.Queue;
    using SCMLib.Impl;
    using SCMLib.ServerSessions;
    using SCMLib.ServerSessions.Listeners;
    using SCMLib.ServerSessions.TaskState.Version0;
    using SCMLib.TaskInfo.Version3;
    using SCMLib.ThreadManagement;
    using SCMLib.UsageStatistics;

    public partial class ServerMonitor :
        ThreadWrapper,
        IDisposable
    {
        private partial class ErrorAggregatorByMpAndServer
        {
            public static readonly TimeSpan DefaultFlushPeriod = TimeSpan.FromSeconds(60);
            public const int MaxHelathMessageLinesCount = 10;

            /// <summary>
            /// Guards errorsByMp and the MpState objects it holds. Add keeps the lookup, insert and
            /// append under one lock so that two threads adding the first error for the same plan
            /// id cannot each create a state and lose errors.
            /// </summary>
            private object lockObj = new object();

            /// <summary>
            /// Keyed by plan id with the default case-sensitive string comparer. An entry is
            /// created only when the first error for that id arrives.
            /// </summary>
            private Dictionary<string, MpState> errorsByMp = new Dictionary<string, MpState>();

            /// <summary>
            /// Appends the error to the plan's list and creates the state on first use. The same
            /// error added twice is stored twice. A null mpId fails in the dictionary lookup before
            /// anything is stored.
            /// </summary>
            public void Add(string mpId, SCMLib.ServerSessions.Error error)
            {
                lock (this.lockObj)
                {
                    if (!this.errorsByMp.TryGetValue(mpId, out MpState mpState))
                    {
                        mpState = new MpState();
                        this.errorsByMp[mpId] = mpState;
                    }

                    mpState.Errors.Add(error);
                    // Overwritten on every add, so it holds the UTC time of the most recent error
                    // for the plan, not the first.
                    mpState.LastAddTime = DateTime.UtcNow;
                }
            }
        }

        /// <summary>
        /// Runs the owner's ForceUpdate for one plan on its own thread. An external cancel handle
        /// is linked to an internal token source, so signalling the handle stops this thread and
        /// cancels the running update.
        /// </summary>
        private sealed class ForceUpdateInfo : ThreadWrapper
        {
            private ICancellationToken cancelHandle;
            /// <summary>
            /// Created only inside ThreadImpl, so it is null until the thread starts. Stop and the
            /// finally block use null-conditional calls for that reason.
            /// </summary>
            private SCMLib.ThreadManagement.CancellationTokenSource cts;
            private string planId;
            private ServerMonitor owner;

            public ForceUpdateInfo(ServerMonitor owner, string planId, ICancellationToken cancelHandle)
            {
                this.owner = owner;
                this.planId = planId;
                this.cancelHandle = cancelHandle;
            }

            /// <summary>
            /// Base stop comes first, then the token is cancelled so that the ForceUpdate call on
            /// the worker thread can see the cancellation. Before the thread has started, only the
            /// base stop takes effect.
            /// </summary>
            public override void Stop()
            {
                base.Stop();
                this.cts?.Cancel();
            }

            protected override void ThreadImpl()
            {
                RegisteredWaitHandle registeredWaitHandle = null;

                try
                {
                    this.cts = new SCMLib.ThreadManagement.CancellationTokenSource();
                    // One-shot registration (executeOnlyOnce is true) with no timeout.
                    // ProcessCancellation runs on a pool thread at most once, when the external
                    // handle is signalled.
                    registeredWaitHandle = ThreadPool.RegisterWaitForSingleObject(
                        this.cancelHandle.WaitHandle, 
                        this.ProcessCancellation, 
                        null, 
                        Timeout.Infinite, 
                        true);
                    // Runs synchronously on this thread; the finally block runs only after the
                    // forced update has returned.
                    this.ExecuteForceUpdate(this.cts.Token);
                }
                finally
                {
                    // Unregistering stops the callback from firing after the update has finished.
                    // Passing null means no wait handle is signalled when unregistration
                    // completes.
                    if (registeredWaitHandle != null &&
                        this.cancelHandle != null)
                    {
                        registeredWaitHandle.Unregister(null);
                    }
                    
                    // Disposed last, after the wait registration has been removed.
                    this.cts?.Dispose();
                }
            }

            /// <summary>
            /// Any exception from ForceUpdate is traced and swallowed, so the thread ends normally.
            /// The finally block removes the plan from the owner's forcedUpdateList while holding
            /// the lock on that list. It removes the plan only when the token was not cancelled, so
            /// a cancelled update leaves its plan id in the list.
            /// </summary>
            private void ExecuteForceUpdate(ICancellationToken cancellationToken)
            {
                try
                {
                    this.owner.ForceUpdate(this.planId, cancellationToken);
                }
                catch (Exception error)
                {
                    Tracer.TraceFormatInfo("ExecuteForceUpdate for MP = {0} finished with unbound exception = {1}", this.planId, error);
                }
                finally
                {
                    lock (this.owner.forcedUpdateList)
                    {
                        if (!cancellationToken.IsCancellationRequested)
                        {
                            this.owner.forcedUpdateList.Remove(this.planId);
                        }
                    }
                }
            }

            /// <summary>
            /// With an infinite timeout, timedOut is always false here. The state check keeps the
            /// callback from calling Stop again on a thread that has already stopped or is
            /// stopping.
            /// </summary>
            private void ProcessCancellation(object state, bool timedOut)
            {
                if (!(this.IsStopped || this.IsStopRequested))
                {
                    this.Stop();
                }
            }
        }

        /// <summary>
        /// Times processing sections with a single stopwatch. EnterSection starts it and
        /// ExitSection reports the elapsed time and resets it. Calls must pair up without nesting,
        /// because an inner ExitSection resets the shared stopwatch that the outer section is still
        /// using.
        /// </summary>
        private sealed class MonitoringPlanSectionTracker : ISectionTracker
        {
            private readonly UsageStatisticUpdater statUpdater;
            private readonly string planId;
            private readonly string serverName;
            /// <summary>
            /// Maps each section to a counter name. A section missing from the map is still timed
            /// but is neither reported nor counted. A null map is allowed and disables all
            /// reporting.
            /// </summary>
            private readonly Dictionary<Section, string> sectionCounters;
            private readonly Stopwatch stopwatch;

            public MonitoringPlanSectionTracker(
                UsageStatisticUpdater statUpdater,
                string planId,
                string serverName,
                Dictionary<Section, string> sectionCounters)
            {
                this.statUpdater = statUpdater;
                this.planId = planId;
                this.serverName = serverName;
                this.sectionCounters = sectionCounters;
                this.stopwatch = new Stopwatch();
            }

            public void EnterSection(Section section)
            {
                // Starts for every section, including unmapped ones. Starting an already running
                // stopwatch has no effect.
                this.stopwatch.Start();
                if (this.sectionCounters != null && this.sectionCounters.TryGetValue(section, out string counterName))
                {
                    // Opens the collecting-operations count for this counter. The matching call
                    // with false is in ExitSection, and only mapped sections take either call.
                    PerformanceCounters.AdjustCollectingOperations(counterName, true);
                }
            }

            public void ExitSection(Section section)
            {
                if (this.sectionCounters != null && this.sectionCounters.TryGetValue(section, out string counterName))
                {
                    // When statUpdater is null, the duration update is skipped, but the trace line
                    // and the counter adjustment still happen.
                    this.statUpdater?.UpdateDurationCounter(this.planId, counterName, this.stopwatch.Elapsed);
                    Tracer.TraceFormatInfo(
                        Tracer.Level.Level50,
                        string.Format("Section {0} on server {1} took {2}", counterName, this.serverName, this.stopwatch.Elapsed));
                    PerformanceCounters.AdjustCollectingOperations(counterName, false);
                }

                // Reset for every section, mapped or not, so the next EnterSection measures from
                // zero. For example, a section lasting 2 s reports 00:00:02, and the following
                // section starts again at zero.
                this.stopwatch.Reset();
            }
        }

        #region Sit ServerProcessor
        
        /// <summary>
        /// Creates the processor for snapshot ("Sit") collection. It returns null, after a trace
        /// line, when the plan has no display info or no credential for the server, so callers must
        /// handle null. Audit auto-configuration and audit checks are both turned off for this
        /// mode.
        /// </summary>
        internal ServerSitProcessor SitServerProcessorFactory(
            PlanServer server,
            ServerState<IReadOnlyServerTaskState> serverState,
            IPlanInfo planInfo,
            ICancellationToken cancellationToken)
        {
            if (!planInfo.TryFindItemDisplayInfoByServer(serverState.ServerName, out Ellavan.WSA.Common.ItemDisplayInfo displayInfo))
            {
                Tracer.TraceFormatInfo("Skipping MP on servers: {0}. MP {1} with error last time or skipped. Try later", serverState.MonitoringPlanId, serverState.ServerName);
                return null;
            }
            if (!planInfo.TryFindCredentiaByServer(serverState.ServerName, out NetworkCredential credential))
            {
                Tracer.TraceFormatInfo("Skipping MP on servers: {0}. MP {1} proccessing skipped", serverState.MonitoringPlanId, serverState.ServerName);
                return null;
            }

            CTaskInfo taskInfo = planInfo.TaskInfo;
            
            // WorkingDir and TempDir each get their own random name under the plan's temp
            // directory, so every processor created here works in fresh directories that no other
            // run shares.
            var options = new ServerProcessorOptions()
            {
                Config = taskInfo.Configuration,
                IsLocal = false,
                ConfigureAuditAuto = false,
                CheckAudit = false,
                DiscoveryOptions = taskInfo.DiscoveryOptions,
                EtsLogRemoveRetentionMinutes = taskInfo.EtsLogRemoveRetentionMinutes,
                EtsLogRotationMaxBytes = taskInfo.EtsLogRotationMaxBytes,
                CollectEventLogsFineTuning = taskInfo.CollectEventLogsFineTuning,
                LogCollectingTimeout = TimeSpan.FromMinutes(taskInfo.LogCollectingTimeoutMinutes),
                RemoveOldSnapshotAndEventLogs = taskInfo.RemoveOldSnapshotAndEventLogs,
                SoftwareProviderSettings = taskInfo.SoftwareProviderSettings,

                MonitoringPlanId = taskInfo.ManagedObjectGuid,

                WorkingDir = Funcs.Combine(this.GetMpTempDir(taskInfo.ManagedObjectGuid), Path.GetRandomFileName()),
                TempDir = Funcs.Combine(this.GetMpTempDir(taskInfo.ManagedObjectGuid), Path.GetRandomFileName()),

                MonitoringPlanName = taskInfo.ManagedObjectUiName,
                ItemId = displayInfo.Id,
                ItemType = displayInfo.Type,
                ItemDisplayName = displayInfo.DisplayName

            };

            Tracer.TraceFormatInfo("Creating server processor for [{0}], user {1}. Errors sit", server.ServerName, credential.UserName);

            var errorListener = planInfo.ErrorListener;

            // Reports errors as the server's Sit component status through UpdateComponentStatus.
            // The same instance is also passed separately to the processor.
            var serverScopeListener = new ServerScopeErrorListener(this.UpdateComponentStatus, server, StatusComponent.Sit, true);
            
            // Fans errors out to the plan listener, the server-scope listener and the plan summary
            // listener. The result is then wrapped by the plan's filter when it is passed to the
            // processor.
            var filteredMispErrorListener = Omits.ErrorOutputToListener.CreateCompositeErrorListener(
                                                                                                        errorListener,
                                                                                                        serverScopeListener,
                                                                                                        planInfo.SummaryErrorListener);


            // Only snapshot collection is mapped here, to the Sit procedure duration counter. Any
            // other section is timed but not reported.
            var sitProcessor = new ServerSitProcessor(
                                        server.ServerName,
                                        options,
                                        planInfo.OmitListProvider,
                                        credential,
                                        cancellationToken,
                                        this.Repository,
                                        planInfo.CreateFilteredErrorListener(filteredMispErrorListener),
                                        serverScopeListener,
                                        new MonitoringPlanSectionTracker(
                                            this.statUpdaterSource,
                                            planInfo.PlanId,
                                            server.ServerName,
                                            new Dictionary<Section, string>
                                                    {
                                                        { Section.ShapshotCollection, Counters.Counter_PlanSitProdedureDuration }
                                                    }));

            // Set through the type name, so the value applies to the type as a whole, not just the
            // instance returned here.
            ServerSitProcessor.IsAgent = false;

            return sitProcessor;
        }
        
        /// <summary>
        /// Records the server's Sit times using a single UTC timestamp taken when this method runs.
        /// </summary>
        internal void PostProcessServerSit(
            PlanServer server, 
            ServerState<IReadOnlyServerTaskState> serverState,
            IPlanInfo planInfo,
            ServerSitProcessor serverProcessor)
        {
            var currentTime = DateTime.UtcNow;
            this.UpdateSitTimes(server, currentTime, true);
        }
        #endregion
        
        #region Regular server processor

        /// <summary>
        /// Creates the processor for regular collection. Missing display info or a missing
        /// credential yields null. A missing server session is only traced. A missing plan storage
        /// entry throws. Unlike the other two modes, the working directory is the persistent
        /// per-server session directory under the audit archive path.
        /// </summary>
        internal ServerProcessor ServerProcessorFactory(
            PlanServer server,
            ServerState<IReadOnlyServerTaskState> serverState,
            IPlanInfo planInfo,
            ICancellationToken cancellationToken,
            remotinghost.RemoteActivatorManager activatorManager)
        {
            if (!planInfo.TryFindItemDisplayInfoByServer(serverState.ServerName, out Ellavan.WSA.Common.ItemDisplayInfo displayInfo))
            {
                Tracer.TraceFormatInfo("Skipping MP on servers: {0}. MP {1} with error last time or skipped. Try later", serverState.MonitoringPlanId, serverState.ServerName);
                return null;
            }
            if (!planInfo.TryFindCredentiaByServer(serverState.ServerName, out NetworkCredential credential))
            {
                Tracer.TraceFormatInfo("Skipping MP on servers: {0}. MP {1} proccessing skipped", serverState.MonitoringPlanId, serverState.ServerName);
                return null;
            }

            // When no session is found, processing continues with whatever value the lookup left
            // in serverSession.
            if (!this.stsk.TryFindServerSession(server, out var serverSession))
            {
                Tracer.TraceFormatInfo("No session info found for managedObject='{0}' server='{1}'", server.MonitoringPlanId, server.ServerName);
            }
            
            IPlanStorageInfo planStorageInfo;
            // No storage info for the plan throws ArgumentOutOfRangeException carrying the plan
            // id, instead of returning null like the checks above.
            if (!this.psik.TryFindPlanStorageInfo(server.MonitoringPlanId, out planStorageInfo))
            {
                throw new ArgumentOutOfRangeException(nameof(server.MonitoringPlanId), server.MonitoringPlanId, null);
            }
            
            // The conveyer is created with the current UTC time, taken before the options are
            // built.
            var convereryConveyer = CreateConveyerForServer(server, displayInfo, planInfo, planStorageInfo, DateTime.UtcNow);

            var taskInfo = planInfo.TaskInfo;

            var options = new ServerProcessorOptions()
            {
                Config = taskInfo.Configuration,
                IsLocal = false,
                ConfigureAuditAuto = taskInfo.ConfigureAuditOnServers,
                CheckAudit = true,
                DiscoveryOptions = taskInfo.DiscoveryOptions,
                EtsLogRemoveRetentionMinutes = taskInfo.EtsLogRemoveRetentionMinutes,
                EtsLogRotationMaxBytes = taskInfo.EtsLogRotationMaxBytes,
                CollectEventLogsFineTuning = taskInfo.CollectEventLogsFineTuning,
                LogCollectingTimeout = TimeSpan.FromMinutes(taskInfo.LogCollectingTimeoutMinutes),
                RemoveOldSnapshotAndEventLogs = taskInfo.RemoveOldSnapshotAndEventLogs,
                SoftwareProviderSettings = taskInfo.SoftwareProviderSettings,

                MonitoringPlanId = taskInfo.ManagedObjectGuid,

                WorkingDir = ServerSessionHelper.GetServerSessionDir(taskInfo.AuditArchivePath, taskInfo.ManagedObjectDirName, serverState.ServerName),
                TempDir = Funcs.Combine(this.GetMpTempDir(taskInfo.ManagedObjectGuid), Path.GetRandomFileName()),

                MonitoringPlanName = taskInfo.ManagedObjectUiName,
                ItemId = displayInfo.Id,
                ItemType = displayInfo.Type,
                ItemDisplayName = displayInfo.DisplayName
            };
            // A state sync request makes the processor pull the session from the agent; otherwise the enum
            // default is used.
            options.SyncMode = serverState.State.StateSyncRequired ? SyncModeType.FromAgentToHost : default(SyncModeType);

            Tracer.TraceFormatInfo("Creating server processor for [{0}], user {1}. Errors moni", server.ServerName, credential.UserName);

            // Activity errors go to the plan listener, this scope and the summary listener.
            var activityScopeListener = new ServerScopeErrorListener(this.UpdateComponentStatus, server, StatusComponent.Activity, true);

            var activityErrorListener = Omits.ErrorOutputToListener.CreateCompositeErrorListener(
                                                                                                        planInfo.ErrorListener,
                                                                                                        activityScopeListener,
                                                                                                        planInfo.SummaryErrorListener);

            // The audit auto-configuration scope uses its own status component. Its composite
            // listener leaves out the summary listener, so audit configuration errors do not reach
            // the plan summary.
            var auditConfScopeListener = new ServerScopeErrorListener(this.UpdateComponentStatus, server, StatusComponent.AuditAutoConf, true);

            var auditConfErrorListener = Omits.ErrorOutputToListener.CreateCompositeErrorListener(
                                                                                                        planInfo.ErrorListener,
                                                                                                        auditConfScopeListener);


            // Captures the plan id and server name for the processor to call with its flag list.
            // When statUpdaterSource is null, the call does nothing.
            Action<List<string>> actionFlagCounter = (lcFlags) => this.statUpdaterSource?.UpdateFlagCounter(planInfo.PlanId, server.ServerName, lcFlags);
            // The section tracker here maps three sections: snapshot collection, event collection
            // and data analysis. Each reports to its own duration counter.
            var serverProcessor = new ServerProcessor(
                                                        server.ServerName,
                                                        serverSession,
                                                        options,
                                                        planInfo.OmitListProvider,
                                                        credential,
                                                        cancellationToken,
                                                        activatorManager,
                                                        convereryConveyer,
                                                        planInfo.CreateFilteredErrorListener(activityErrorListener),
                                                        activityScopeListener,
                                                        planInfo.CreateFilteredErrorListener(auditConfErrorListener),
                                                        auditConfScopeListener,
                                                        new MonitoringPlanSectionTracker(
                                                            this.statUpdaterSource,
                                                            planInfo.PlanId,
                                                            server.ServerName,
                                                            new Dictionary<Section, string>
                                                                    {
                                                                        { Section.ShapshotCollection, Counters.Counter_PlanSnapshotCollectionDuration },
                                                                        { Section.EventCollection, Counters.Counter_PlanEventCollectionDuration },
                                                                        { Section.DataAnalysis, Counters.Counter_PlanDataAnalysisDuration }
                                                                    }),
                                                        actionFlagCounter);

            // Set through the type name, so the value applies to the ServerProcessor type as a
            // whole.
            ServerProcessor.IsAgent = false;

            return serverProcessor;
        }

        /// <summary>
        /// Records the server's last attempt at the current UTC time.
        /// </summary>
        internal void PostProcessServer(
            PlanServer server,
            ServerState<IReadOnlyServerTaskState> serverState,
            IPlanInfo planInfo,
            ServerProcessor serverProcessor)
        {
            var currentTime = DateTime.UtcNow;
            this.UpdateLastAttempt(server, currentTime, true);
        }

        #endregion


        #region Agent server processor

        /// <summary>
        /// Creates the processor that talks to the server's agent. An unknown agent name throws
        /// before the display info and credential checks, which return null instead. The processor
        /// is keyed by the agent server name, not the plan server name.
        /// </summary>
        internal ServerAgentProcessor AgentServerProcessorFactory(
            PlanServer server,
            ServerState<IReadOnlyServerTaskState> serverState,
            IPlanInfo planInfo,
            ICancellationToken cancellationToken)
        {
            if (!this.rask.TryFindByName(serverState.State.AgentServerName, out var remoteAgentState))
            {
                throw new ArgumentOutOfRangeException(nameof(serverState.State.AgentServerName), serverState.State.AgentServerName, serverState.State.ServerName);
            }
            if (!planInfo.TryFindItemDisplayInfoByServer(serverState.ServerName, out Ellavan.WSA.Common.ItemDisplayInfo displayInfo))
            {
                Tracer.TraceFormatInfo("Skipping MP on servers: {0}. MP {1} with error last time or skipped. Try later", serverState.MonitoringPlanId, serverState.ServerName);
                return null;
            }
            if (!planInfo.TryFindCredentiaByServer(serverState.ServerName, out NetworkCredential credential))
            {
                Tracer.TraceFormatInfo("Skipping MP on servers: {0}. MP {1} proccessing skipped", serverState.MonitoringPlanId, serverState.ServerName);
                return null;
            }

            var currentTime = DateTime.UtcNow;
            var lastTime = remoteAgentState.LastAgentConnection;
            // Duration takes the absolute value, so a last connection recorded 10 minutes in the
            // future also counts as 10 minutes instead of a negative span.
            var agentConnectTimespan = (currentTime - lastTime).Duration();
            
            TimeSpan noReportAgentToDeploy = this.GetExpirationTimeForPlan(server.MonitoringPlanId);
            // Example: with a last connection 3 h ago and a plan expiration of 2 h, deploy is
            // needed. A zero expiration disables deployment whatever the gap.
            var needToDeploy = (agentConnectTimespan >= noReportAgentToDeploy) && (noReportAgentToDeploy != TimeSpan.Zero);

            // The flags combine, so a server that needs both gets Deploy | Signal. With neither,
            // the value stays None.
            AgentModeActions actions = AgentModeActions.None;
            if (needToDeploy)
            {
                actions |= AgentModeActions.Deploy;
            }
            if (this.NeedToSignal(server))
            {
                actions |= AgentModeActions.Signal;
            }

            var taskInfo = planInfo.TaskInfo;

            var options = new ServerProcessorOptions()
            {
                Config = taskInfo.Configuration, 
                ConfigureAuditAuto = taskInfo.ConfigureAuditOnServers && (actions != AgentModeActions.None),
                CheckAudit = true, 
                SoftwareProviderSettings = taskInfo.SoftwareProviderSettings,
                DiscoveryOptions = taskInfo.DiscoveryOptions,
                EtsLogRemoveRetentionMinutes = taskInfo.EtsLogRemoveRetentionMinutes,
                EtsLogRotationMaxBytes = taskInfo.EtsLogRotationMaxBytes,
                CollectEventLogsFineTuning = taskInfo.CollectEventLogsFineTuning,
                LogCollectingTimeout = TimeSpan.FromMinutes(taskInfo.LogCollectingTimeoutMinutes),
                RemoveOldSnapshotAndEventLogs = taskInfo.RemoveOldSnapshotAndEventLogs,
                MonitoringPlanId = taskInfo.ManagedObjectGuid,
                WorkingDir = Funcs.Combine(this.GetMpTempDir(taskInfo.ManagedObjectGuid), Path.GetRandomFileName()),
                TempDir = Funcs.Combine(this.GetMpTempDir(taskInfo.ManagedObjectGuid), Path.GetRandomFileName()),
                
                MonitoringPlanName = taskInfo.ManagedObjectUiName,
                ItemId = displayInfo.Id,
                ItemType = displayInfo.Type,
                ItemDisplayName = displayInfo.DisplayName
            };

            // Plan configs and force-update infos are limited to those matching this agent's
            // aliases.
            var agentPlanConfigs = this.GetAgentPlanConfigsOnlyForThatAgent(remoteAgentState.AgentAliases);
            var agentPlanForceInfos = this.GetPlanForceInfoOnlyForThatAgent(remoteAgentState.AgentAliases);

            Tracer.TraceFormatInfo("Creating agent server processor for [{0}], user {1}. Errors agent", serverState.State.AgentServerName, credential.UserName);


            var errorListener = planInfo.ErrorListener;

            var serverScopeListener = new ServerScopeErrorListener(this.UpdateComponentStatus, server, StatusComponent.Agents, true);

            var filteredMispErrorListener = Omits.ErrorOutputToListener.CreateCompositeErrorListener(
                                                                                                        errorListener, 
                                                                                                        serverScopeListener,
                                                                                                        planInfo.SummaryErrorListener);

            // Binds rask.UpdateAgentId to this agent's name so that the processor can submit the
            // agent id without knowing the name.
            var lastAttemptToDeployUpdater = new AgentIdSubmitter(this.rask.UpdateAgentId, serverState.State.AgentServerName);
            
            // Receives both the plan's omit list provider and the global one, along with the
            // computed actions.
            var serverAgentProcessor = new ServerAgentProcessor(
                                                                serverState.State.AgentServerName,
                                                                agentPlanConfigs,
                                                                agentPlanForceInfos,
                                                                options,
                                                                planInfo.OmitListProvider,
                                                                this.omitListProviderSource.GlobalOmitListProvider,
                                                                credential,
                                                                cancellationToken,
                                                                actions,
                                                                lastAttemptToDeployUpdater,
                                                                planInfo.CreateFilteredErrorListener(filteredMispErrorListener),
                                                                serverScopeListener,
                                                                this.RemoteAgentStates);

            return serverAgentProcessor;
        }

        /// <summary>
        /// Looks up the agent state again and throws if it is gone. It records a deploy attempt at
        /// the current UTC time only when the processor's actions include Deploy, using a bit test
        /// on the flags.
        /// </summary>
        internal void PostProcessAgentServer(
            PlanServer server,
            ServerState<IReadOnlyServerTaskState> serverState,
            IPlanInfo planInfo,
            ServerAgentProcessor agentProcessor)
        {
            if (!this.rask.TryFindByName(serverState.State.AgentServerName, out var remoteAgentState))
            {
                throw new ArgumentOutOfRangeException(nameof(serverState.State.AgentServerName), serverState.State.AgentServerName, serverState.State.ServerName);
            }
            if ((agentProcessor.Actions & AgentModeActions.Deploy) > 0)
            {
                this.rask.UpdateLastAttemptToDeploy(remoteAgentState, DateTime.UtcNow, false);
            }
        }


        #endregion
    }
}

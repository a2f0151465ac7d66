namespace SCMLib.HostImpl
{
    using System;
    using System.Collections.Generic;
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
        private readonly Uploader<IACNode> egi;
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
            egi = new Uploader<IACNode>("AuditArchive", egj.Token);
            psik = new PlanStorageInfoKeeper(egi);
            egf = new SCMLib.LogManagement.EventLogListener(ege, null, new ItemNameProvider(null));
            egh.MpChanged += UpdateSpecificTaskMonitoringPlanInfo;
        }

        /// <summary>Set once the plans have been read for the first time.</summary>
        public WaitHandle Populated => efn;

        internal IServerSessionConsumer Repository => egl;

        public IServerSessionConsumer ServerSessionConsumer => egl;

        internal RemoteAgentStateKeeper RemoteAgentStates => rask;

        private UsageStatisticUpdater statUpdaterSource => egk;

        private ErrorAggregatorByMpAndServer SeverityNoneErrorsAggregator => egm;

        private ServerMonitor HostProcessor => this;

        protected override void ThreadImpl()
        {
            var activatorManager = new RemoteActivatorManager(Environment.Is64BitProcess ? HostProcessPlatform.x64 : HostProcessPlatform.x86);
            var lastPopulation = DateTime.MinValue;
            egi.Start();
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
                egi.Stop();
                egi.Join(30000);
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
            egi.Dispose();
            efn.Close();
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

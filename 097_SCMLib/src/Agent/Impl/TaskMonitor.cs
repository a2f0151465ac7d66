using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SCMLib.Agent.Http.Impl;
using SCMLib.Agent.Http.Operations;
using SCMLib.Agent.PlanConfig.Version3;
using SCMLib.Agent.TaskState.Version0;
using SCMLib.HostImpl;
using SCMLib.HostImpl.Queue;
using SCMLib.ServerSessions;
using SCMLib.ServerSessions.Listeners;

namespace SCMLib.Agent.Impl
{
    /// <summary>
    /// The agent's plans: takes the host's plan configs (pulled on the plan's period, or pushed
    /// through the pipe with forced launches), keeps each plan's state, storages and one task per
    /// served server, reports the plan states back and hands a server's session to the host.
    /// </summary>
    internal class TaskMonitor : ThreadWrapper, IDisposable
    {
        private const int MaxBulkSize = 1000;
        private static readonly TimeSpan DefaultPullPeriod = TimeSpan.FromMinutes(5);

        private readonly HttpUploaderManager uploaderManager;
        private readonly SitUploader sitUploader;
        private readonly AgentPlanInfoKeeper plans = new AgentPlanInfoKeeper();
        private readonly AgentPlanStorageInfoKeeper storages;
        private readonly AgentTaskStateKeeper taskStates = new AgentTaskStateKeeper();
        private readonly object configLock = new object();

        public TaskMonitor(HttpUploaderManager uploaderManager, SitUploader sitUploader)
        {
            this.uploaderManager = uploaderManager;
            this.sitUploader = sitUploader;
            this.storages = new AgentPlanStorageInfoKeeper(uploaderManager, sitUploader);
        }

        public static TaskMonitor TaskMonitorInstance { get; set; }

        public static string GetActivityStorageId(string planId) => planId + ".Activity";

        public static string GetHealthStorageId(string planId) => planId + ".Health";

        /// <summary>Each task's id and its plan.</summary>
        public ICollection<KeyValuePair<Guid, string>> TaskList =>
            taskStates.GetServerCollection().Select(kv => new KeyValuePair<Guid, string>(kv.Value.TaskId, kv.Key.MonitoringPlanId)).ToList();

        public bool TryFindTaskByPlanServer(PlanServer server, out Guid taskId)
        {
            taskId = Guid.Empty;
            if (!taskStates.TryFindReadOnlyState(server, out IReadOnlyAgentTaskState state))
                return false;
            taskId = state.TaskId;
            return true;
        }

        public string GetMpTempDir(string planId) => Funcs.Combine(AgentConfigurator.TempDir, planId);

        /// <summary>Takes plans the host pushes, with the plans it asks to run at once.</summary>
        public void PushForcePlans(ICollection<AgentPlanConfig> planConfigs, ICollection<PlanForceInfo> planForceInfos)
        {
            lock (configLock)
                ApplyPlans(planConfigs, planForceInfos);
        }

        /// <summary>Item1 is 0 when the host answered on its agent port, else the error's code; Item2 the error's text.</summary>
        public Tuple<int, string> TestHostEndpoint(string hostAddress)
        {
            try
            {
                using (var session = new Http.ClientSession(hostAddress, AgentConfigurator.DefaultHostPort, true, AgentConfigurator.UseSSL2Host))
                    new Http.AgentHelper(session).Nop();
                return Tuple.Create(0, string.Empty);
            }
            catch (Exception ex)
            {
                return Tuple.Create(ex.HResult, ex.Message);
            }
        }

        /// <summary>
        /// Sends the server's last session to the plan's host in chunks, as the SIT uploader does;
        /// with no session the host is told so (Remainder -1, no data).
        /// </summary>
        public void PushSession(string planId, string serverName)
        {
            var server = new PlanServer(planId, serverName);
            if (!plans.TryFindAgentPlanConfig(planId, out AgentPlanConfig config) || !TryFindTaskByPlanServer(server, out Guid taskId))
                throw new ArgumentOutOfRangeException(nameof(serverName), serverName, planId);

            var payload = new SendSessionDataOperation.SessionDataPayload
            {
                AgentId = AgentConfigurator.AgentId,
                DataStreamId = Guid.NewGuid(),
                MonitoringPlanId = planId,
                ServerName = serverName
            };
            using (var client = new Http.ClientSession(config.HostAddress, config.HostPort, true, AgentConfigurator.UseSSL2Host))
            using (var temp = new TempPathCleaner(Funcs.Combine(GetMpTempDir(planId), Path.GetRandomFileName())))
            {
                var helper = new Http.AgentHelper(client);
                var sessionDir = AgentConfigurator.GetTaskWorkingDir(taskId);
                var session = ServerSessionHelper.LoadLastSession(sessionDir);
                if (session == null)
                {
                    payload.Remainder = -1;
                    helper.SendSessionData(payload);
                    return;
                }
                Directory.CreateDirectory(temp.TempDirectoryPath);
                var zipPath = Funcs.Combine(temp.TempDirectoryPath, "fullData.zip");
                ServerSessionHelper.Serialize(session, sessionDir, zipPath);
                var buffer = new byte[256 * 1024];
                using (var file = new FileStream(zipPath, FileMode.Open))
                {
                    long sent = 0;
                    do
                    {
                        int read = file.Read(buffer, 0, buffer.Length);
                        payload.Data = new byte[read];
                        Array.Copy(buffer, payload.Data, read);
                        sent += read;
                        payload.Remainder = file.Length - sent;
                        helper.SendSessionData(payload);
                    }
                    while (sent < file.Length);
                }
            }
        }

        protected override void ThreadImpl()
        {
            // Plans kept from the last run are taken up first; the host's answer replaces them.
            lock (configLock)
                ApplyPlans(AgentConfigurator.LoadPlanConfig(), new PlanForceInfo[0]);
            var nextPull = DateTime.MinValue;
            while (!IsStopRequested)
            {
                if (DateTime.UtcNow >= nextPull)
                {
                    nextPull = DateTime.UtcNow + PullPlans();
                    SendPlanStates();
                }
                System.Threading.Thread.CurrentThread.Join(1000);
            }
        }

        /// <summary>Asks the default host for this agent's plans; returns the time until the next pull.</summary>
        private TimeSpan PullPlans()
        {
            var host = AgentConfigurator.DefaultHostName;
            if (string.IsNullOrEmpty(host))
                return DefaultPullPeriod;
            try
            {
                ConfigForceInfo info;
                using (var session = new Http.ClientSession(host, AgentConfigurator.DefaultHostPort, true, AgentConfigurator.UseSSL2Host))
                    info = new Http.AgentHelper(session).SyncAgentPlanConfig();
                lock (configLock)
                    ApplyPlans(info.PlanConfigList, info.PlanForceInfoList);
                var period = info.PlanConfigList.Select(c => c.ConfigPullPeriodSeconds).Where(s => s > 0).DefaultIfEmpty(0).Min();
                return period > 0 ? TimeSpan.FromSeconds(period) : DefaultPullPeriod;
            }
            catch (Exception ex)
            {
                Tracer.TraceFormatInfo("Pulling plans from {0} failed: {1}", host, ex);
                return DefaultPullPeriod;
            }
        }

        private void ApplyPlans(ICollection<AgentPlanConfig> planConfigs, ICollection<PlanForceInfo> planForceInfos)
        {
            var now = DateTime.UtcNow;
            foreach (var config in planConfigs)
            {
                var planId = config.MonitoringPlanId;
                plans.SavePlanConfig(config);
                if (!plans.Plans.ContainsKey(planId))
                    plans.CreatePlan(config);
                storages.Update(planId, config, MaxBulkSize, new ErrorTracer());
                if (!storages.TryFindPlanStorageInfo(planId, out AgentPlanStorageInfo storage))
                    continue;
                var planInfo = plans.UpdatePlan(config, storage.HealthLogQueueOutput, false);
                plans.UpdatePlanState(planInfo, planInfo.ItemIds);
                plans.UpdateLastConfigUpdate(planId, now);
                foreach (var server in planInfo.ServerCollection)
                    if (!taskStates.TryFindReadOnlyState(server, out IReadOnlyAgentTaskState _))
                        taskStates.Add(server, new AgentTaskState(planId, server.ServerName, Guid.NewGuid()));
            }
            foreach (var force in planForceInfos)
                if (plans.Plans.ContainsKey(force.MonitoringPlanId))
                    plans.UpdateForcedLaunch(force.MonitoringPlanId, now, force.Time);
            foreach (var planId in plans.MpList)
                plans.TrySavePlanState(planId);
            storages.CleanEmptyPlanStorages(plans.MpList);
        }

        /// <summary>Reports each plan's state to its host.</summary>
        private void SendPlanStates()
        {
            foreach (var planInfo in plans.PlanList)
            {
                var config = planInfo.PlanConfig;
                try
                {
                    using (var session = new Http.ClientSession(config.HostAddress, config.HostPort, true, AgentConfigurator.UseSSL2Host))
                        new Http.AgentHelper(session).SendAgentPlanState(AgentConfigurator.AgentId,
                            (PlanState.Version0.AgentPlanState)planInfo.PlanState, AgentConfigurator.Instance.LowDiskSpaceMode);
                }
                catch (Exception ex)
                {
                    Tracer.TraceFormatInfo("Sending the state of plan {0} failed: {1}", config.MonitoringPlanId, ex);
                }
            }
        }

        public void Dispose()
        {
            storages.Dispose();
        }
    }
}

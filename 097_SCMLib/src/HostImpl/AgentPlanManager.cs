/*
 * Forwards agent requests for plan settings, plan state and collected data to one shared
 * ServerMonitor, adding little logic of its own. Plan force info and plan configs are looked up
 * through the agent's aliases, and an unknown agent id yields an empty list instead of an error.
 * Health data is the one payload decoded here: each byte block becomes error records before it
 * reaches the monitor. Audit, discovery and statistics data pass through unchanged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SCMLib.Agent.PlanConfig.Version3;
using SCMLib.Agent.PlanState.Version0;
using SCMLib.Streams.Util;

namespace SCMLib.HostImpl
{
    public class AgentPlanManager
    {
        /// <summary>
        /// Every method forwards to this monitor, so all state lives there and not in this class.
        /// </summary>
        private readonly ServerMonitor serverMonitor;
        /// <summary>
        /// Decodes the health data blocks; one instance is reused across all calls.
        /// </summary>
        private readonly BinarySerializer<SCMLib.ServerSessions.Error> ser = new BinarySerializer<SCMLib.ServerSessions.Error>();

        public AgentPlanManager(ServerMonitor sm)
        {
            serverMonitor = sm;
        }

        /// <summary>
        /// The id is first resolved to every alias the agent is known by, so force info recorded
        /// under any of those names is returned.
        /// </summary>
        public ICollection<PlanForceInfo> GetPlanForceInfo(string agentId)
        {
            ICollection<string> aliases;
            if (serverMonitor.TryFindAgentAliasesById(agentId, out aliases))
                return serverMonitor.GetPlanForceInfoOnlyForThatAgent(new HashSet<string>(aliases));
            Tracer.TraceInfo("Plan force info for agent " + agentId + " is not exists. Return an empty list.");
            return new List<PlanForceInfo>();
        }

        /// <summary>
        /// Same alias lookup as for force info, but the alias collection is passed on as is, not
        /// copied into a set.
        /// </summary>
        public IEnumerable<AgentPlanConfig> GetAgentPlanConfigs(string agentId)
        {
            ICollection<string> aliases;
            if (serverMonitor.TryFindAgentAliasesById(agentId, out aliases))
                return serverMonitor.GetAgentPlanConfigsOnlyForThatAgent(aliases);
            Tracer.TraceInfo("Plan config for agent " + agentId + " is not exists. Return an empty list.");
            return new List<AgentPlanConfig>();

        }

        /// <summary>
        /// Records the collection status first, then the last completed forced launch time for the
        /// plan. The result is always true because neither call's outcome is checked.
        /// </summary>
        public bool UpdatePlanState(string agentId, AgentPlanState atsi)
        {
            serverMonitor.UpdateDataCollectionStatus(agentId, atsi);
            serverMonitor.UpdateForcedUpdateList(agentId, atsi.MonitoringPlanId, atsi.LastCompletedForcedLaunchCallerTime);

            return true;
        }

        /// <summary>
        /// Audit blocks stay raw bytes here, unlike health data, which is decoded before
        /// forwarding.
        /// </summary>
        public void PushAuditData(string mpId, IEnumerable<byte[]> data)
        {
            serverMonitor.PushAuditData(mpId, data);
        }

        /// <summary>
        /// Each byte array is an independent serialized block, read from its own memory stream, so
        /// the monitor receives one call per block.
        /// </summary>
        public void PushHealthData(string mpId, IEnumerable<byte[]> data)
        {
            foreach (var block in data)
            {
                using (var stream = new MemoryStream(block))
                    serverMonitor.PushHealthData(mpId, ser.ReadFromStream(stream));
            }
        }

        public void PushDiscoveryData(string agentId, string mpId, string disciveredServer, DateTime lastDiscoveryTime)
        {
            serverMonitor.PushDiscoveryData(agentId,mpId,disciveredServer, lastDiscoveryTime);
        }

        public void PushStatisticsData(string agentId, string mpId, string counterName,List<string> flagsCounterValue, TimeSpan? durationCounterValue)
        {
            serverMonitor.PushStatisticsData(agentId,mpId, counterName,flagsCounterValue, durationCounterValue);
        }

        /// <summary>
        /// The receiver is tied to the monitor's session consumer and to that plan's temporary
        /// directory.
        /// </summary>
        public SitDataReceiver CreateSitDataReceiver(string mpId)
        {
            return new SitDataReceiver(serverMonitor.ServerSessionConsumer, mpId, serverMonitor.GetMpTempDir(mpId));
        }

        internal SCMLib.Agent.Http.Impl.IAgentTokenMap GetAgentTokenMap()
        {
            return serverMonitor.RemoteAgentStates;
        }

        /// <summary>
        /// Stamps the connection time with the current UTC time.
        /// </summary>
        public void UpdateAgentInfo(string agentId)
        {
            serverMonitor.UpdateLastAgentConnection(agentId, DateTime.UtcNow, true);
        }

        public void ReportDiscSpaceIssue(string agentId, string mpId)
        {
            serverMonitor.ReportDiscSpaceIssue(agentId, mpId);
        }

        public SessionDataSender CreateSessionDataSender(string mpId, string serverName)
        {
            return serverMonitor.CreateSessionDataSender(mpId, serverName);
        }

        public SessionDataReceiver CreateSessionDataReceiver(string mpId, string serverName)
        {
            return serverMonitor.CreateSessionDataReceiver(mpId, serverName);
        }

    }
}

/*
 * Gives the agent one typed method per request it sends to the host over a ClientSession. Each
 * method packs its arguments into one operation's payload type and passes it, with the shared
 * defaultTimeOut, to the inherited PerformQuickOperation, naming the operation, input and result
 * types as generic arguments. Calls that only deliver data name NotRequired as their result type
 * and return nothing. SyncAgentPlanConfig, ReceiveSessionData and RefreshToken return what the
 * host sends back.
 */
using SCMLib.Agent.Config;
using SCMLib.Agent.Http;
using SCMLib.Agent.Http.Operations;
using SCMLib.Agent.Http.Operations.Common;

namespace SCMLib.Agent.Http
{
    class AgentHelper : AgentHelper<ClientSession, HostSession>
    {
        public AgentHelper(ClientSession session) : base(session)
        {
        }

        /// <summary>
        /// The agent id comes from AgentConfigurator rather than from a parameter, so the pull
        /// always asks for the plans of the agent configured on this machine.
        /// </summary>
        public ConfigForceInfo SyncAgentPlanConfig()
        {           
            string agentId = AgentConfigurator.AgentId;
            return
                PerformQuickOperation<PullPlansOperation, string, ConfigForceInfo>(agentId,
                                                                                   defaultTimeOut);
        }

        /// <summary>
        /// lowDiskSpaceMode defaults to false, so callers that omit it report the agent as not
        /// being in low-disk-space mode. The flag travels in the same payload as the plan state.
        /// </summary>
        public void SendAgentPlanState(string agentId, Agent.PlanState.Version0.AgentPlanState planState, bool lowDiskSpaceMode = false)
        {
            var syncInfo = new PlanStateSyncOperation.PlanStateSyncInfo
            {
                AgentId = agentId,
                LowDiscSpaceMode = lowDiskSpaceMode,
                PlanState = planState
            };
            PerformQuickOperation<PlanStateSyncOperation,PlanStateSyncOperation.PlanStateSyncInfo, SCMLib.Agent.Operations.NotRequired>
                (syncInfo, defaultTimeOut);     
        }

        public void SendAuditData(SendAuditDataOperation.AuditDataPayload auditData)
        {
            PerformQuickOperation<SendAuditDataOperation, SendAuditDataOperation.AuditDataPayload, SCMLib.Agent.Operations.NotRequired>
                (auditData, defaultTimeOut);
        }       

        public void SendHealthData(SendHealthDataOperation.HealthDataPayload healthData)
        {
            PerformQuickOperation<SendHealthDataOperation, SendHealthDataOperation.HealthDataPayload, SCMLib.Agent.Operations.NotRequired>
                (healthData, defaultTimeOut);
        }

        public void SendDiscoveryData(SendDiscoveredServerInfoOperation.DiscoveryDataPayload discoveryData)
        {
            PerformQuickOperation<SendDiscoveredServerInfoOperation, SendDiscoveredServerInfoOperation.DiscoveryDataPayload, SCMLib.Agent.Operations.NotRequired>
                (discoveryData, defaultTimeOut);
        }

        public void SendStatisticsData(SendUsageStatisticsOperation.StatisticsDataPayload statisticsData)
        {
            PerformQuickOperation<SendUsageStatisticsOperation, SendUsageStatisticsOperation.StatisticsDataPayload, SCMLib.Agent.Operations.NotRequired>
                (statisticsData, defaultTimeOut);
        }

        public void SendSitData(SendSitDataOperation.SitDataPayload sitData)
        {
            PerformQuickOperation<SendSitDataOperation, SendSitDataOperation.SitDataPayload, SCMLib.Agent.Operations.NotRequired>
                (sitData, defaultTimeOut);
        }

        public void SendSessionData(SendSessionDataOperation.SessionDataPayload sessionData)
        {
            PerformQuickOperation<SendSessionDataOperation, SendSessionDataOperation.SessionDataPayload, SCMLib.Agent.Operations.NotRequired>
                (sessionData, defaultTimeOut);
        }

        /// <summary>
        /// Unlike the Send methods, this one hands the host's ReceiveDataPayload back to the
        /// caller.
        /// </summary>
        public ReceiveDataPayload ReceiveSessionData(ReceiveSessionDataOperation.SessionDataRequest sessionData)
        {
            return PerformQuickOperation<ReceiveSessionDataOperation, ReceiveSessionDataOperation.SessionDataRequest, ReceiveDataPayload>
                (sessionData, defaultTimeOut);
        }

        /// <summary>
        /// Builds the request from the agent id and machine name, and returns only the Token bytes
        /// of the result, dropping any other fields of RefreshTokenResult.
        /// </summary>
        public byte[] RefreshToken(string agentId, string agentMachineName)
        {
            RefreshTokenOperation.RefreshTokenRequest data = new RefreshTokenOperation.RefreshTokenRequest();
            data.AgentId = agentId;
            data.AgentMachineName = agentMachineName;

            return PerformQuickOperation<RefreshTokenOperation, RefreshTokenOperation.RefreshTokenRequest, RefreshTokenOperation.RefreshTokenResult>
                (data, defaultTimeOut).Token;
        }
    }
}

/*
 * Agent operation that returns everything the host holds for one agent, whose id arrives as the
 * string parameter. After refreshing the agent's record it collects that agent's plan force
 * entries and plan configurations into one ConfigForceInfo, and any exception becomes a Failure
 * result with its text.
 */
using System;
using SCMLib.Agent.PlanConfig.Version3;
using SCMLib.Agent.Operations;
using SCMLib.HostImpl;
using Ellavan.WSA.Common;

// ReSharper disable once CheckNamespace
namespace SCMLib.Agent.Http.Operations
{
    [ApprovedSecureOperation]
    internal class PullPlansOperation : QuickOperation<string, ConfigForceInfo>
    {
        public PullPlansOperation(Guid sessionId) : base(sessionId)
        {
        }

        protected override void PerformInternal(string param)
        {
            try
            {
                ConfigForceInfo forceInfo = new ConfigForceInfo();

                AgentPlanManager planMgr = HostServices.Instance.AgentPlanManager;
                planMgr.UpdateAgentInfo(param);
                foreach (PlanForceInfo info in planMgr.GetPlanForceInfo(param))
                {
                    forceInfo.PlanForceInfoList.Add(info);
                }

                foreach (AgentPlanConfig cfg in planMgr.GetAgentPlanConfigs(param))
                {
                    forceInfo.PlanConfigList.Add(cfg);
                }

                // The return value is set only after both lists are filled, so a failure partway
                // leaves no partial result.
                operationResult.TypedReturnValue = forceInfo;
                operationResult.Status.Result = ResultType.Success;
            }
            catch (Exception ex)
            {
                operationResult.Status.Result = ResultType.Failure;
                operationResult.Status.ResultException = ex.ToString();
            }
        }
    }
}

/*
 * Agent operation that receives an agent's plan state report. It refreshes the agent's record in
 * the plan manager, stores the plan state and, if the agent reports low disc space, raises a disc
 * space issue for that plan. Any exception becomes a Failure result carrying the exception text
 * rather than propagating.
 */
using System;
using SCMLib.Agent.PlanState.Version0;
using SCMLib.Agent.Operations;
using SCMLib.HostImpl;
using Ellavan.WSA.Common;

// ReSharper disable once CheckNamespace
namespace SCMLib.Agent.Http.Operations
{
    [ApprovedSecureOperation]
    internal class PlanStateSyncOperation : QuickOperation<PlanStateSyncOperation.PlanStateSyncInfo, NotRequired>
    {
        public PlanStateSyncOperation(Guid sessionId) : base(sessionId)
        {
        }

        protected override void PerformInternal(PlanStateSyncInfo param)
        {
            try
            {
                AgentPlanManager planMgr = HostServices.Instance.AgentPlanManager;
                planMgr.UpdateAgentInfo(param.AgentId);
                planMgr.UpdatePlanState(param.AgentId, param.PlanState);

                // The disc issue is keyed by the monitoring plan id taken from the reported plan
                // state, not by a separate field.
                if (param.LowDiscSpaceMode)
                {
                    planMgr.ReportDiscSpaceIssue(param.AgentId, param.PlanState.MonitoringPlanId);
                }

                operationResult.Status.Result = ResultType.Success;
            }
            catch (Exception ex)
            {
                operationResult.Status.Result = ResultType.Failure;
                operationResult.Status.ResultException = ex.ToString();
            }
        }

        /// <summary>
        /// Serializable payload; AgentId identifies the agent in every plan manager call above.
        /// </summary>
        [Serializable]
        public class PlanStateSyncInfo
        {
            public string AgentId
            {
                get;
                set;
            }

            public bool LowDiscSpaceMode
            {
                get;
                set;
            }

            public AgentPlanState PlanState
            {
                get;
                set;
            }
        }
    }
}

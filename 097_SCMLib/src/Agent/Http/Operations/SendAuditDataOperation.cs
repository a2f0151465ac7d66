/*
 * Agent operation that accepts audit data for one monitoring plan. It refreshes the agent's
 * record, then hands all blocks of the payload to the plan manager in one call; Success carries no
 * return value and any exception becomes a Failure result with its text.
 */
using System;
using SCMLib.Agent.Operations;
using SCMLib.HostImpl;
using Ellavan.WSA.Common;

// ReSharper disable once CheckNamespace
namespace SCMLib.Agent.Http.Operations
{
    [ApprovedSecureOperation]
    internal class SendAuditDataOperation : QuickOperation<SendAuditDataOperation.AuditDataPayload, NotRequired>
    {
        public SendAuditDataOperation(Guid sessionId) : base(sessionId)
        {
        }

        protected override void PerformInternal(AuditDataPayload param)
        {
            try
            {
                AgentPlanManager planMgr = HostServices.Instance.AgentPlanManager;
                planMgr.UpdateAgentInfo(param.AgentId);
                // The whole array of byte blocks is pushed together, so each call's blocks go to
                // the plan manager as one batch.
                planMgr.PushAuditData(param.MonitoringPlanId, param.Data);

                operationResult.Status.Result = ResultType.Success;
            }
            catch (Exception ex)
            {
                operationResult.Status.Result = ResultType.Failure;
                operationResult.Status.ResultException = ex.ToString();
            }
        }

        [Serializable]
        internal class AuditDataPayload
        {
            public string AgentId
            {
                get;
                set;
            }

            public string MonitoringPlanId
            {
                get;
                set;
            }

            /// <summary>
            /// Audit data as a list of separate byte blocks, kept apart rather than joined.
            /// </summary>
            public byte[][] Data
            {
                get;
                set;
            }
        }
    }
}

/*
 * Accepts a health data batch from an agent, refreshes that agent's record with the plan manager,
 * then pushes the byte-array batch for the plan and reports Success or Failure.
 */
using System;
using SCMLib.Agent.Operations;
using SCMLib.HostImpl;

namespace SCMLib.Agent.Http.Operations
{
	[ApprovedSecureOperation]
	class SendHealthDataOperation : QuickOperation<SendHealthDataOperation.HealthDataPayload, NotRequired>
	{
		public SendHealthDataOperation(Guid sessionId) : base(sessionId)
		{
		}


		protected override void PerformInternal(HealthDataPayload data)
		{
			try
			{
				var manager = HostServices.Instance.AgentPlanManager;
				// Runs before the push, so if it throws the batch is not pushed and the status is
				// Failure with the exception text.
				manager.UpdateAgentInfo(data.AgentId);
				manager.PushHealthData(data.MonitoringPlanId, data.Data);
				operationResult.Status.Result = ResultType.Success;
			}
			catch (Exception e)
			{
				operationResult.Status.Result = ResultType.Failure;
				operationResult.Status.ResultException = e.ToString();
			}
		}


		[Serializable]
		internal class HealthDataPayload
		{
			public string AgentId { get; set; }

			public string MonitoringPlanId { get; set; }

			public byte[][] Data { get; set; }
		}
	}
}

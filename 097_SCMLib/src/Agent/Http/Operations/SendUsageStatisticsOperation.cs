/*
 * Forwards one usage statistics sample for an agent and plan to the host's plan manager. The
 * sample is a named counter with an optional list of flag values and an optional duration. Any
 * exception becomes a Failure status carrying the exception text.
 */
using System;
using System.Collections.Generic;
using SCMLib.Agent.Operations;
using SCMLib.HostImpl;

namespace SCMLib.Agent.Http.Operations
{
	[ApprovedSecureOperation]
	class SendUsageStatisticsOperation : QuickOperation<SendUsageStatisticsOperation.StatisticsDataPayload, NotRequired>
	{
		public SendUsageStatisticsOperation(Guid sessionId) : base(sessionId)
		{
		}

		protected override void PerformInternal(SendUsageStatisticsOperation.StatisticsDataPayload data)
		{
			try
			{
				HostServices.Instance.AgentPlanManager.PushStatisticsData(data.AgentId, data.MonitoringPlanId, data.CounterName, data.FlagsCounterValue, data.DurationCounterValue);
				operationResult.Status.Result = ResultType.Success;
			}
			catch (Exception e)
			{
				operationResult.Status.Result = ResultType.Failure;
				operationResult.Status.ResultException = e.ToString();
			}
		}

		
		[Serializable]
		internal class StatisticsDataPayload
		{
			public string AgentId { get; set; }

			public string MonitoringPlanId { get; set; }

			public string CounterName { get; set; }

			public List<string> FlagsCounterValue { get; set; }

			/// <summary>
			/// Nullable, so a sample can carry flags without a duration.
			/// </summary>
			public TimeSpan? DurationCounterValue { get; set; }
		}
	}
}

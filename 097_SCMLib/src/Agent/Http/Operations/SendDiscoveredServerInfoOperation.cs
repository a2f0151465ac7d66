/*
 * Receives a discovery report from an agent and passes its agent id, plan id, discovered server
 * and last discovery time to the host's plan manager in one call. Any exception is caught and
 * becomes a Failure status carrying the exception text.
 */
using System;
using SCMLib.Agent.Operations;
using SCMLib.HostImpl;
using System.Runtime.Serialization;

namespace SCMLib.Agent.Http.Operations
{
	[ApprovedSecureOperation]
	class SendDiscoveredServerInfoOperation : QuickOperation<SendDiscoveredServerInfoOperation.DiscoveryDataPayload, NotRequired >
	{
		public SendDiscoveredServerInfoOperation(Guid sessionId) : base(sessionId)
		{
		}

		protected override void PerformInternal(DiscoveryDataPayload data)
		{
			try
			{
				HostServices.Instance.AgentPlanManager.PushDiscoveryData(data.AgentId, data.MonitoringPlanId, data.DiscoveredServer, data.LastDiscoveryTime);
				operationResult.Status.Result = ResultType.Success;
			}
			catch (Exception e)
			{
				operationResult.Status.Result = ResultType.Failure;
				operationResult.Status.ResultException = e.ToString(); 
			}
		}


		[DataContract, Serializable]
		internal class DiscoveryDataPayload
		{
			[DataMember]
			public string AgentId { get; set; }

			[DataMember]
			public string MonitoringPlanId { get; set; }

			[DataMember]
			public string DiscoveredServer { get; set; }

			/// <summary>
			/// Left out of the serialized form when it holds DateTime's default value, so a payload
			/// without it deserializes as DateTime.MinValue.
			/// </summary>
			[DataMember( IsRequired = false, EmitDefaultValue = false  )]
			public DateTime LastDiscoveryTime { get; set; }
		}
	}
}

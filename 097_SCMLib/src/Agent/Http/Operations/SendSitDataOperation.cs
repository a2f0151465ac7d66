using System;
using SCMLib.HostImpl;
using SCMLib.Agent.Operations;

namespace SCMLib.Agent.Http.Operations
{
	/// <summary>
	/// Same chunked stream protocol as session data, but the receiver is keyed only by plan and has
	/// no server name.
	/// </summary>
	[ApprovedSecureOperation]
	class SendSitDataOperation : SendDataStreamOperation<SendSitDataOperation.SitDataPayload>, IOpManagement<HostSession>
	{
		public SendSitDataOperation(Guid sessionId) : base(sessionId)
		{
		}

		private IOpManager<HostSession> sessionManager;

		public IOpManager<HostSession> MessageHandler
		{
			get { return sessionManager; }
			set { sessionManager = value; }
		}

		protected override void PerformInternal(SitDataPayload data)
		{
			try
			{
				var session = MessageHandler.SearchSessionByGuid(SessionId);
				SitDataReceiver receiver;
				if (session.TryGetResourceById(data.DataStreamId, out var receiverObj))
				{
					receiver = (SitDataReceiver) receiverObj;
				}
				else
				{
					HostServices.Instance.AgentPlanManager.UpdateAgentInfo(data.AgentId);
					receiver = HostServices.Instance.AgentPlanManager.CreateSitDataReceiver(data.MonitoringPlanId);
					session.AddResources(data.DataStreamId, receiver);
				}
				//Handle the special case when service does not send any data because it's totally offline
				//The operation must be completed in this case and everything should be cleaned up
				if (data.Remainder == -1)
				{
					// Unlike the session handler, a -1 marker here never sets a result status.
					receiver.Dispose();
					session.RemoveResource(data.DataStreamId);
					return;
				}

				receiver.Write(data.Data);
				//Handle zero data stream (stream is empty, nothing has been sent in payload.Data). Zero data stream is applicable also in case if StreamCypher has been changed
				if (data.Remainder == 0)
				{
					receiver.Submit();
					receiver.Dispose();
					session.RemoveResource(data.DataStreamId);
				}
				operationResult.Status.Result = ResultType.Success;
			}
			catch (Exception e)
			{
				operationResult.Status.Result = ResultType.Failure;
				operationResult.Status.ResultException = e.ToString();
			}
		}

		[Serializable]
		internal class SitDataPayload : DataPayload
		{
			public string MonitoringPlanId { get; set; }
		}
	}
}

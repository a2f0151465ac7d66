using System;
using SCMLib.HostImpl;
using SCMLib.Agent.Operations;

namespace SCMLib.Agent.Http.Operations
{
	/// <summary>
	/// Receives one chunk of a session data stream; the receiver for a stream is kept in the
	/// session's resources under DataStreamId, so later chunks reuse it.
	/// </summary>
	[ApprovedSecureOperation]
	class SendSessionDataOperation : SendDataStreamOperation<SendSessionDataOperation.SessionDataPayload>, IOpManagement<HostSession>
	{
		public SendSessionDataOperation(Guid sessionId) : base(sessionId)
		{
		}

		private IOpManager<HostSession> sessionManager;

		public IOpManager<HostSession> MessageHandler
		{
			get { return sessionManager; }
			set { sessionManager = value; }
		}

		protected override void PerformInternal(SessionDataPayload data)
		{
			try
			{
				// The session is looked up by the operation's SessionId, not by anything in the
				// payload.
				var session = MessageHandler.SearchSessionByGuid(SessionId);
				SessionDataReceiver receiver;
				if(session.TryGetResourceById(data.DataStreamId, out var receiverObj))
				{
					receiver = (SessionDataReceiver) receiverObj;
				}
				else
				{
					// The agent info update and receiver creation happen only on the first chunk
					// of a stream.
					HostServices.Instance.AgentPlanManager.UpdateAgentInfo(data.AgentId);
					receiver = HostServices.Instance.AgentPlanManager.CreateSessionDataReceiver(data.MonitoringPlanId, data.ServerName);
					session.AddResources(data.DataStreamId, receiver);
				}
				//Handle the special case when service does not send any data because it's totally offline
				//The operation must be completed in this case and everything should be cleaned up
				if (data.Remainder == -1)
				{
					// On -1 the receiver is disposed without Submit, so nothing written earlier is
					// handed on.
					receiver.Dispose();
					session.RemoveResource(data.DataStreamId);
					// Success is set only when no data came with the -1 marker; otherwise the
					// result status is left as it was.
					if (data.Data == null)
					{
						Tracer.TraceInfo("Service doesn't send any data for plan " + data.MonitoringPlanId + " and server " + data.ServerName + " And Data was never sent to the server.");
						operationResult.Status.Result = ResultType.Success;
					}
					return;
				}
				receiver.Write(data.Data);
				//Handle zero data stream (stream is empty, nothing has been sent in payload.Data). Zero data stream is applicable also in case if StreamCypher has been changed
				if (data.Remainder == 0)
				{
					// Remainder 0 marks the last chunk: submit, then dispose and drop the resource
					// so a reused DataStreamId starts a new receiver.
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
		internal class SessionDataPayload : DataPayload
		{
			public string ServerName { get; set; }
			public string MonitoringPlanId { get; set; }
		}
	}
}

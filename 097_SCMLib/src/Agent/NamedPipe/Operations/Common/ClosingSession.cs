/*
 * Named-pipe version of the session-closing operation: it finds its own session through the
 * message handler and calls Disconnect instead of Dispose, reporting Failure when no session has
 * this id.
 */
using SCMLib.Agent;
using SCMLib.Agent.NamedPipe.Operations.Common;
using System;
using SCMLib.Agent.Operations;

namespace SCMLib.Agent.NamedPipe.Operations.Common
{
	[ApprovedSecureOperation]
	class ClosingSession : Agent.Operations.ClosingSession<HostSession>
	{
		public ClosingSession(Guid sessionId) : base(sessionId)
		{
		}

		protected override void PerformInternal(NotRequired a)
		{
            Guid guid = base.SessionId;
            // OpManagerBase.ProcessMessage sets MessageHandler before Perform because this class
            // implements IOpManagement; without it this lookup would fail.
            HostSession hostSession = this.MessageHandler.SearchSessionByGuid(base.SessionId);
			if (hostSession == null)
			{
				this.operationResult.Status.Result = ResultType.Failure;
				this.operationResult.Status.ResultException = new ArgumentOutOfRangeException("session not found", guid.ToString()).ToString();
				return;
			}
			// When the manager's session type is HostSession, OpManagerBase.FilterResponse returns
			// null for this operation, so no reply is sent.
			hostSession.Disconnect();
		}
	}
}

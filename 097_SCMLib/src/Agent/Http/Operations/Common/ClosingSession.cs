/*
 * Agent operation that ends its own session. It looks up the session by id and only sets its close
 * flag, so the message handler closes the session after sending this operation's reply.
 */
using System;

using SCMLib.Agent;
using SCMLib.Agent.Http.Impl;
using SCMLib.Agent.Operations;
using SCMLib.HostImpl;
using Ellavan.WSA.Common;

// ReSharper disable once CheckNamespace
namespace SCMLib.Agent.Http.Operations.Common
{
    [ApprovedSecureOperation]
    internal class ClosingSession : SCMLib.Agent.Operations.ClosingSession<HostSession>
    {
        public ClosingSession(Guid sessionId) : base(sessionId)
        {
        }

        protected override void PerformInternal(NotRequired param)
        {
            HostSession session = MessageHandler.SearchSessionByGuid(SessionId);
            // An unknown session id gives a Failure result whose exception text names SessionId
            // and the id.
            if (session == null)
            {
                operationResult.Status.Result = ResultType.Failure;
                operationResult.Status.ResultException = new ArgumentOutOfRangeException("SessionId", SessionId.ToString()).ToString();
                return;
            }

            session.IsCloseRequested = true;
        }
    }
}

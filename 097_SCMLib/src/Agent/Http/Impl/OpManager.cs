/*
 * Plugs a response filter into the shared operation manager: when an operation's result is a
 * ClosingSession, the session is flagged for closing, and the message passes through unchanged.
 */
using SCMLib.Agent.Http.Operations.Common;
using SCMLib.HostImpl;
using Ellavan.WSA.Common;

// ReSharper disable once CheckNamespace
namespace SCMLib.Agent.Http.Impl
{
    internal class OpManager : OpManagerBase<HostSession>
    {
        protected override AgentMessage FilterResponse(AgentMessage msg, HostSession session, object opRes)
        {
            if (opRes is ClosingSession)
            {
                session.IsCloseRequested = true;
            }

            return msg;
        }
   }
}

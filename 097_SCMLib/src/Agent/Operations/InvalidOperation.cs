/*
 * Serves as the reply type for rejected messages; performing it always throws
 * AgentOperationException, even though it is approved.
 */
using System;
using SCMLib.Agent;

namespace SCMLib.Agent.Operations
{
    [ApprovedSecureOperation]
    class InvalidOperation : QuickOperation<NotRequired, NotRequired>
    {
        public InvalidOperation(Guid sessionId) : base(sessionId)
        {
        }

        protected override void PerformInternal(NotRequired aParam)
        {
            throw new AgentOperationException("This operation type is not valid");
        }
    }
}

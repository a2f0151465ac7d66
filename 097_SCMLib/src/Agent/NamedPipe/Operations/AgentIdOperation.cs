/*
 * Answers a request that needs no input with the agent's id as a string, reporting Success, or
 * Failure with the exception text if reading the id throws.
 */
using SCMLib.Agent;
using SCMLib.Agent.NamedPipe.Operations;
using SCMLib.Agent.NamedPipe.Operations.Common;
using SCMLib.Agent.Operations;
using System;

namespace SCMLib.Agent.NamedPipe.Operations
{
    /// <summary>
    /// AgentOperationsValidator only builds types that carry this attribute from a type name sent
    /// by a client.
    /// </summary>
    [ApprovedSecureOperation]
    class AgentIdOperation : QuickOperation<NotRequired, string>
    {
        public AgentIdOperation(Guid sessionId) : base(sessionId)
        {
        }

        protected override void PerformInternal(NotRequired a)
        {
            try
            {
                this.operationResult.Status.Result = ResultType.Success;
                // The id is read from the static AgentConfigurator, so every session gets the same
                // value.
                this.operationResult.TypedReturnValue = AgentConfigurator.AgentId;
            }
            catch (Exception ex)
            {
                Tracer.TraceFormatInfo("Cannot get agent id, error {0}", new object[] { ex });
                this.operationResult.Status.Result = ResultType.Failure;
                this.operationResult.Status.ResultException = ex.ToString();
                return;
            }
            this.operationResult.Status.Result = ResultType.Success;
        }
    }
}

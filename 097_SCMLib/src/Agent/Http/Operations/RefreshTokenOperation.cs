/*
 * Agent operation that issues a new token for an agent. It asks the agent token map held by the
 * plan manager to generate a token for the given agent id and machine name, traces the issue and
 * returns the raw token bytes; any exception becomes a Failure result with its text.
 */
using System;
using Ellavan.WSA.Common;
using SCMLib.Agent.Operations;
using SCMLib.HostImpl;

// ReSharper disable once CheckNamespace
namespace SCMLib.Agent.Http.Operations
{
    [ApprovedSecureOperation]
    internal class RefreshTokenOperation : QuickOperation<RefreshTokenOperation.RefreshTokenRequest, RefreshTokenOperation.RefreshTokenResult>
    {
        public RefreshTokenOperation(Guid sessionId) : base(sessionId)
        {
        }

        protected override void PerformInternal(RefreshTokenRequest param)
        {
            try
            {
                // Both request fields are passed to GenerateToken, so the token is tied to the
                // pair of agent id and machine name.
                byte[] token = HostServices.Instance.AgentPlanManager.GetAgentTokenMap().GenerateToken(param.AgentId, param.AgentMachineName);
                // The trace names the agent and machine but not the token bytes.
                Tracer.TraceFormatInfo("Generated token for agent id: " + param.AgentId + ", agentMachine: " + param.AgentMachineName);

                operationResult.TypedReturnValue = new RefreshTokenResult()
                                                   {
                                                       Token = token
                                                   };

                operationResult.Status.Result = ResultType.Success;
            }
            catch (Exception ex)
            {
                operationResult.Status.Result = ResultType.Failure;
                operationResult.Status.ResultException = ex.ToString();
            }
        }

        /// <summary>
        /// Serializable request naming the agent and the machine it runs on.
        /// </summary>
        [Serializable]
        public class RefreshTokenRequest
        {
            public string AgentId
            {
                get;
                set;
            }

            public string AgentMachineName
            {
                get;
                set;
            }
        }

        /// <summary>
        /// The token travels as raw bytes; the message handler reads tokens from a request header
        /// as Base64 and decodes them back to bytes before checking them.
        /// </summary>
        [Serializable]
        public class RefreshTokenResult
        {
            public byte[] Token
            {
                get;
                set;
            }
        }
    }
}

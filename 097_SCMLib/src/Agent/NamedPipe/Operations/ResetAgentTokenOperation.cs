/*
 * Long operation that replaces the agent's auth token for a host. It stores the temporary token
 * from the request and registers the certificate thumbprint if one is given. It then opens an HTTP
 * client session to the host and stores the token returned by RefreshToken. Any exception at any
 * step gives Failure with its text, and the steps already done stay done.
 */
using SCMLib.Agent;
using SCMLib.Agent.Http;
using SCMLib.Agent.NamedPipe.Operations;
using SCMLib.Agent.Operations;
using SCMLib.ServerAnalysis;
using System;

namespace SCMLib.Agent.NamedPipe.Operations
{
	[ApprovedSecureOperation]
	class ResetAgentTokenOperation : SimpleLongOperation<ResetAgentTokenOperation.ResetAgentTokenRequest, string>
	{
		public ResetAgentTokenOperation(Guid sessionId) : base(sessionId)
		{
		}

		protected override OperationThreadBase<string> GetImpl()
		{
            ResetAgentTokenOperation.Impl impl = new ResetAgentTokenOperation.Impl(this);
			return impl;
		}

		[Serializable]
		public class ResetAgentTokenRequest
		{
            public string HostAddress { get; set; }
            public int HostPort { get; set; }
            public byte[] TempToken { get; set; }
            public string CertificateThumbprint { get; set; }
		}

        private sealed class Impl:SimpleLongOperation<ResetAgentTokenOperation.ResetAgentTokenRequest, string>.OperationThread<ResetAgentTokenOperation>
		{
            public Impl(ResetAgentTokenOperation operation) : base(operation)
            {
            }

            protected override void ThreadImpl()
            {
                try
                {
                    var s = this.operation.Param;
                    // The trace prints a placeholder instead of TempToken, so the token bytes are
                    // not logged.
                    Tracer.TraceFormatInfo(string.Format("Got a new authtoken for the, {0}, {1}, {2}, {3}",
                        s.HostAddress, s.HostPort, "<hidden>", s.CertificateThumbprint), new object[0]);

                    // The temporary token is stored before the session is opened. The refreshed
                    // token later overwrites it for the same host, with the last argument true
                    // instead of false.
                    AgentConfigurator.SetAgentAuthToken(s.HostAddress, s.TempToken, false);

                    // Only null skips registration; an empty string is still passed to
                    // RegisterThumbprint.
                    if (s.CertificateThumbprint != null)
                    {
                        AgentConfigurator.RegisterThumbprint(s.HostAddress, s.CertificateThumbprint);
                    }

                    // The using block disposes the client session even when RefreshToken throws.
                    using (Http.ClientSession session = new Http.ClientSession(s.HostAddress, s.HostPort, true, AgentConfigurator.UseSSL2Host))
                    {
                        Http.AgentHelper ah = new Http.AgentHelper(session);

                        // The new token is requested with the agent id and the local machine name.
                        var token = ah.RefreshToken(AgentConfigurator.AgentId, ServerHelper.MachineName);

                        Tracer.TraceFormatInfo("Resetting token new authtoken obtained", new object[0]);

                        AgentConfigurator.SetAgentAuthToken(s.HostAddress, token, true);

                        this.OperationResult.TypedReturnValue = "New Token assigned";
                        this.OperationResult.Status.Result = ResultType.Success;
                    }
                }
                catch (Exception e)
                {
                    // The message is already formatted here, so the argument array is empty.
                    Tracer.TraceFormatInfo(string.Format("Cannot reset token error {0}", e), new object[0]);

                    this.OperationResult.Status.Result = ResultType.Failure;
                    this.OperationResult.Status.ResultException = e.ToString();

                    return;
                }
            }
        }
	}
}

/*
 * Wraps agent requests sent over a named-pipe client session. Each public method builds a
 * parameter object and passes it, with an operation type and an expected return type, to the base
 * class's PerformQuickOperation or PerformLongOperation using defaultTimeOut. The quick path hands
 * back the typed value directly. The long path returns a result whose Status is inspected. Failure
 * handling differs by method: PullSession only traces a failure, while TestHostEndpoint and
 * ResetAgentToken throw AgentOperationException carrying the status exception.
 */
using System;
using SCMLib.Agent.Operations;

namespace SCMLib.Agent.NamedPipe
{
    internal class AgentHelper : SCMLib.Agent.AgentHelper<ClientSession, HostSession>
    {
        public AgentHelper(ClientSession session) : base(session)
        {
        }

        #region Misc

        public string GetAgentVersion()
        {
            // The version operation takes no input, so a null typed as NotRequired fills the
            // generic parameter slot; the string it returns is passed through unchanged.
            const NotRequired parameter = null;
            var operationResult = PerformQuickOperation<Operations.VersionChecker, NotRequired, string>(parameter, defaultTimeOut);
            return operationResult;
        }

        public string GetAgentId()
        {
            NotRequired parameter = null;
            string result = base.PerformQuickOperation<Operations.AgentIdOperation, NotRequired, string>(parameter, base.defaultTimeOut);
            return result;
        }

        #endregion

        public void PullSession(string monitoringPlanId, string serverName)
        {
            var @params = new Operations.PullSessionOperation.SessionInfo
            {
                MonitoringPlanId = monitoringPlanId,
                ServerName = serverName
            };

            // Unlike the quick path, PerformLongOperation yields a result object whose Status and
            // TypedReturnValue are read separately.
            var result = PerformLongOperation<Operations.PullSessionOperation, Operations.PullSessionOperation.SessionInfo, NotRequired>(@params, defaultTimeOut);
            // Only ResultType.Failure is traced; the caller gets no return value or exception
            // either way, and any other status returns without a trace.
            if (result.Status.Result == ResultType.Failure)
            {
                Tracer.TraceInfo(result.Status.ResultException);
            }
        }

        public void PushPlans(System.Collections.Generic.ICollection<SCMLib.Agent.PlanConfig.Version3.AgentPlanConfig> configs, System.Collections.Generic.ICollection<SCMLib.HostImpl.PlanForceInfo> forceInfos)
        {
            // Convert to simple collections to avoid Serialization Error while crossing AppDomains
            ConfigForceInfo forceInfo = new ConfigForceInfo();
            // Items are copied one at a time into the ConfigForceInfo lists, keeping the
            // enumeration order of the incoming collections.
            foreach (var item in configs)
            {
                forceInfo.PlanConfigList.Add(item);
            }
            foreach (var item in forceInfos)
            {
                forceInfo.PlanForceInfoList.Add(item);
            }

            // The NotRequired return type means no value comes back, and the status is not
            // inspected here.
            PerformQuickOperation<Operations.PushPlansOperation, ConfigForceInfo, NotRequired>(forceInfo, defaultTimeOut);
        }

        public (int code, string msg) TestHostEndpoint(string hostAddress)
        {
            var result = PerformLongOperation<Operations.TestHostEndpointOperation, string, Operations.TestHostEndpointOperation.TestHostEndpointResult>(hostAddress, defaultTimeOut);
            // Any status other than Success throws, so the tuple below is only built from a
            // successful result.
            if (result.Status.Result != ResultType.Success)
            {
                throw new AgentOperationException(result.Status.ResultException);
            }

            // For example, a result with Code 0 and Message "OK" comes back as (0, "OK").
            return (result.TypedReturnValue.Code, result.TypedReturnValue.Message);
        }

        /// <summary>
        /// Resets Agent token on Host side
        /// </summary>
        public bool ResetAgentToken(string hostAddress, int hostPort, byte[] tempToken)
        {
            // The certificate thumbprint is read from CertificationHelper when the request is
            // built, so the host receives whatever value is current at this call.
            var requestData = new SCMLib.Agent.NamedPipe.Operations.ResetAgentTokenOperation.ResetAgentTokenRequest()
            {
                HostAddress = hostAddress,
                HostPort = hostPort,
                TempToken = tempToken,
                CertificateThumbprint = SCMLib.SSLCertification.CertificationHelper.HttpCertificateThumbprint,
            };

            var result = PerformLongOperation<SCMLib.Agent.NamedPipe.Operations.ResetAgentTokenOperation, SCMLib.Agent.NamedPipe.Operations.ResetAgentTokenOperation.ResetAgentTokenRequest, string>(requestData, defaultTimeOut);
            if (result.Status.Result != ResultType.Success)
            {
                // The trace records the status, the exception and the typed return value together,
                // so a failed reset can be diagnosed from the log alone.
                Tracer.TraceFormatInfo($@"Failed to reset AgentToken, result.Status.Result = '{result.Status.Result}', result.Status.ResultException = '{result.Status.ResultException}', result.TypedReturnValue = '{result.TypedReturnValue}'");
                throw new AgentOperationException(result.Status.ResultException);
            }

            Tracer.TraceFormatInfo($@"Successfully reset AgentToken, result.Status.Result = '{result.Status.Result}'");
            // Failure always throws above, so this method returns true whenever it returns at all.
            return true;
        }


    }
}

/*
 * Sends a batch of records to the host as audit data, tagged with the configured agent id and this
 * output's monitoring plan id.
 */
using System.Collections.Generic;
using SCMLib.Agent.Http.Operations;

namespace SCMLib.Agent.Http.Impl
{
	internal class HttpActivityBulkOutput : HttpBulkOutput
	{
		internal HttpActivityBulkOutput(string host, int port, string mpId) : base(host, port, mpId)
		{
		}

		protected override void Write_(IEnumerable<byte[]> recordsSet)
		{
			SendAuditDataOperation.AuditDataPayload payload = new SendAuditDataOperation.AuditDataPayload();
			payload.AgentId = AgentConfigurator.AgentId;
			payload.MonitoringPlanId = mpId;

			payload.Data = new List<byte[]>(recordsSet).ToArray();
			agentOperationsHelper.SendAuditData(payload);
		}
	}
}

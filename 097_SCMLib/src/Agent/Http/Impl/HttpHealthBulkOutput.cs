/*
 * Sends a batch of records to the host as health data, tagged with the configured agent id and
 * this output's monitoring plan id.
 */
using SCMLib.Agent.Http.Operations;
using System.Collections.Generic;

namespace SCMLib.Agent.Http.Impl
{
	class HttpHealthBulkOutput : HttpBulkOutput
	{
		internal HttpHealthBulkOutput(string host, int port, string mpId) : base(host, port, mpId)
		{
		}

		protected override void Write_(IEnumerable<byte[]> recordsSet)
		{
			SendHealthDataOperation.HealthDataPayload payload = new SendHealthDataOperation.HealthDataPayload();
			payload.AgentId = AgentConfigurator.AgentId;
			payload.MonitoringPlanId = mpId;

			payload.Data = new List<byte[]>(recordsSet).ToArray();
			agentOperationsHelper.SendHealthData(payload);
		}
	}
}

using SCMLib.Agent.Http.Operations;
using System.Collections.Generic;

namespace SCMLib.Agent.Http.Impl
{
	class HttpHealthBulkOutput : HttpBulkOutput
	{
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

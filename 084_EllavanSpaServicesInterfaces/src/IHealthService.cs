/*
 * WCF contract that returns a uint count of logged events for each LogEventLevel, along with the
 * inherited Ping.
 */
using System.Collections.Generic;
using System.ServiceModel;

namespace Ellavan.Spa.Services.Interfaces
{
	[ServiceContract]
	public interface IHealthService : IPingService
	{
		[OperationContract]
		[FaultContract(typeof (ServerRuntimeException))]
		IDictionary<LogEventLevel, uint> GetLogEventsSummary();
	}
}

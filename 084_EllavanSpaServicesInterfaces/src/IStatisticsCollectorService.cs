/*
 * WCF contract for statistics collection keyed by an item Guid: start, fetch and cancel.
 * TryGetCollectedStatistics follows the Try pattern, returning a bool with the statistics in an
 * out parameter that WCF carries back in the reply.
 */
using System;
using System.ServiceModel;
using Ellavan.Spa.Sit.CollectUsageStatistics;

namespace Ellavan.Spa.Services.Interfaces
{
	[ServiceContract]
	public interface IStatisticsCollectorService: IPingService
	{
		[OperationContract]
		[FaultContract(typeof(ServerRuntimeException))]
		void StartCollect(Guid itemId);

		[OperationContract]
		[FaultContract(typeof(ServerRuntimeException))]
		bool TryGetCollectedStatistics(Guid itemId, out SPAUsageStatistics result);

		[OperationContract]
		[FaultContract(typeof(ServerRuntimeException))]
		void CancelCollect(Guid itemId);
	}
}

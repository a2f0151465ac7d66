/*
 * WCF contract for a collection run. StartCollect takes a SitConfiguration and CancelCollect stops
 * the run, and each returns a bool. GetTaskState, GetCollectStatusLevel and GetAvailableSnapshots
 * let a client poll progress and results.
 */
using System.Collections.Generic;
using System.ServiceModel;
using Ellavan.Spa.Services.Interfaces.StateInTime;

namespace Ellavan.Spa.Services.Interfaces
{
	[ServiceContract]
	public interface IStateInTimeService : IPingService
	{
		[OperationContract]
		[FaultContract(typeof (ServerRuntimeException))]
		LogEventLevel GetCollectStatusLevel();

		[OperationContract]
		[FaultContract(typeof (ServerRuntimeException))]
		List<string> GetAvailableSnapshots();

		/// <summary>
		/// Returns InstanceTaskStates, which is sent by member name.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof (ServerRuntimeException))]
		InstanceTaskStates GetTaskState();

		[OperationContract]
		[FaultContract(typeof (ServerRuntimeException))]
		bool StartCollect(SitConfiguration configuration);

		[OperationContract]
		[FaultContract(typeof (ServerRuntimeException))]
		bool CancelCollect();
	}
}

/*
 * Base WCF contract with a single no-argument Ping operation, which several service contracts
 * inherit.
 */
using System.ServiceModel;

namespace Ellavan.Spa.Services.Interfaces
{
	[ServiceContract]
	public interface IPingService
	{
		[OperationContract]
		[FaultContract(typeof (ServerRuntimeException))]
		void Ping();
	}
}

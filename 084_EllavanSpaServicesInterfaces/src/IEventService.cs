/*
 * WCF contract that pushes a batch of events in one AddEvents call. Besides
 * ServerRuntimeException, it declares EventProcessingException as a fault.
 */
using System.Collections.Generic;
using System.ServiceModel;
using Ellavan.SharePoint.Audit.Services.Interfaces;

namespace Ellavan.Spa.Services.Interfaces
{
	[ServiceContract]
	public interface IEventService
	{
		[OperationContract]
		[FaultContract(typeof (ServerRuntimeException))]
		[FaultContract(typeof (EventProcessingException))]
		void AddEvents(ICollection<Event> events);
	}
}

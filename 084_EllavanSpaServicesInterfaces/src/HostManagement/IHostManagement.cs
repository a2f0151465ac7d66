/*
 * WCF service contract whose single operation, ForceCollectSit, takes a container id and an item
 * string.
 */
using System.ServiceModel;

namespace Ellavan.Spa.Services.Interfaces.HostManagement
{
	[ServiceContract]
	public interface IHostManagement
	{
		[OperationContract]
		void ForceCollectSit(string containerId, string item);
	}
}

/*
 * Holds the command provider that HostManagement retrieves for an operation context, so forwarded
 * requests reach that provider's subscribers.
 */
using System.ServiceModel;

namespace Ellavan.Spa.Services.SpaServiceHost.HostManagement
{
	internal class HostManagementParams
	{
		private readonly HostManagementCommandProvider cmdProvider;

		public HostManagementParams(HostManagementCommandProvider cmdProvider)
		{
			this.cmdProvider = cmdProvider;
		}

		public HostManagementCommandProvider CommandProvider
		{
			get { return cmdProvider; }
		}
	}
}

/*
 * Turns a force-collect request into an OnForceCollectSit event, packing the container id and item
 * into ForceCollectSitEventArgs with this provider as sender.
 */
using System;

namespace Ellavan.Spa.Services.SpaServiceHost.HostManagement
{
	internal class HostManagementCommandProvider : IHostManagementCommandProvider
	{
		public void ForceCollectSid(string containerId, string item)
		{
			var handler = this.OnForceCollectSit;
			handler(this, new ForceCollectSitEventArgs { ContainerId = containerId, Item = item });
		}

		public event EventHandler<ForceCollectSitEventArgs> OnForceCollectSit;
	}
}

/*
 * Mutable event data for a forced collect request, carrying the container id and item as strings.
 */
using System;

namespace Ellavan.Spa.Services.SpaServiceHost.HostManagement
{
	internal class ForceCollectSitEventArgs: EventArgs
	{
		private string containerId;

		private string item;

		public string ContainerId
		{
			get { return containerId; }
			set { containerId = value; }
		}

		public string Item
		{
			get { return item; }
			set { item = value; }
		}
	}
}

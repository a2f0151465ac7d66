/*
 * Immutable event data carrying a single container Guid, set at construction.
 */
using System;

namespace Ellavan.Spa.Services.SpaServiceHost
{
	public class ContainerIdEventArgs: EventArgs
	{
		private readonly Guid containerId;

		public ContainerIdEventArgs(Guid containerId)
		{
			this.containerId = containerId;
		}

		public Guid ContainerId
		{
			get { return containerId; }
		}
	}
}

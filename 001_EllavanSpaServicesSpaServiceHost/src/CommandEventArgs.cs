/*
 * Event data carrying one IACNode; the constructor rejects null, so Node never returns null.
 */
using System;

using Ellavan.AuditCore;

namespace Ellavan.Spa.Services.SpaServiceHost
{
	internal class CommandEventArgs : EventArgs
	{
		private readonly IACNode node;
		public CommandEventArgs(IACNode node)
		{
			if (null == node)
				throw new ArgumentNullException("node");

			this.node = node;
		}

		public IACNode Node
		{
			get { return this.node; }
		}
	}
}

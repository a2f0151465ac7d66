/*
 * Wraps an event-processing configuration node. On construction it fixes the node's name and adds
 * two integer attributes when they are missing, with defaults of 1000 and 10000. Both properties
 * then read and write those attributes on the node. GetNode hands out a clone, and Dispose
 * disposes the held node.
 */
using Ellavan.AuditCore;
using Ellavan.SQLA.Helper.CS.Configuration;
using System;

namespace Ellavan.SQLA.Library.ServerSessions.Version2
{
	public class EventProcessingConfig : IACNodeCompatible, IDisposable
	{
		private IACNode m_node;

		#region constructors
		public EventProcessingConfig(IACNode node)
		{
			this.m_node = node;
			// Defaults are written into the node that was passed in, so building this object
			// changes the caller's node.
			this.EnsureDefaults();
		}
		#endregion constructors
		#region private methods
		private void EnsureDefaults()
		{
			// A node with a different name is renamed to the expected name instead of being
			// rejected.
			if (!this.m_node.Name.Equals(ResourceStrings2.GetString(-49763557)))
				this.m_node.Name = (ResourceStrings2.GetString(-49763557));

			if (this.m_node.CheckAttribute(ResourceStrings2.GetString(-49763329)) == null)
				this.m_node.SetAttribute(ResourceStrings2.GetString(-49763329), 1000);

			if (this.m_node.CheckAttribute(ResourceStrings2.GetString(-49763385)) == null)
				this.m_node.SetAttribute(ResourceStrings2.GetString(-49763385), 10000);
		}
		#endregion private methods
		#region public properties
		public int NodesBufferLength
		{
			// Reads from the node on every call, so values from the setter or EnsureDefaults show
			// up immediately.
			get { return this.m_node.GetAttributeInt32(ResourceStrings2.GetString(-49763329)); }
			set { this.m_node.SetAttribute(ResourceStrings2.GetString(-49763329), value); }
		}

		public int StorageThreshold
		{
			get { return this.m_node.GetAttributeInt32(ResourceStrings2.GetString(-49763385)); }
			set { this.m_node.SetAttribute(ResourceStrings2.GetString(-49763385), value); }
		}
		#endregion public properties
		#region IACNodeCompatible Members
		public IACNode GetNode()
		{
			return this.m_node.CloneNode(true);
		}
		#endregion IACNodeCompatible Members
		#region IDisposable Members

		public void Dispose()
		{
			if (this.m_node != null)
				((IDisposable)this.m_node).Dispose();
		}

		#endregion IDisposable Members
	}
}

/*
 * Wraps a configuration node whose children are DML rules. Add attaches a rule's node as a child,
 * Clear empties the children, and enumeration builds a DMLRule over each child in turn. GetNode
 * hands out a copy of the node, and Dispose disposes the held node.
 */
using Ellavan.AuditCore;
using Ellavan.SQLA.Helper.CS.Configuration;
using Ellavan.SQLA.Helper.CS.NodeHelpers;
using System;
using System.Collections.Generic;


namespace Ellavan.SQLA.Library.ServerSessions.Version2
{
	public class DMLRuleList : IEnumerable<DMLRule>, IACNodeCompatible, IDisposable
	{
		private IACNode m_node;

		#region constructors
		public DMLRuleList(IACNode node)
		{
			this.m_node = node;
		}
		#endregion constructors
		#region public methods
		public void Add(DMLRule rule)
		{
			this.m_node.AddChild(rule.GetNode());
		}

		public void Clear()
		{
			var cnt = this.m_node.GetChildCount();
			// Removes children from the last index down so the remaining indices stay valid as the
			// count shrinks. With 3 children it removes index 2, then 1, then 0; with none, the
			// loop does not run.
			for (var ind = cnt; ind > 0; --ind)
				this.m_node.RemoveChildByIndex(ind - 1);
		}
		#endregion public methods
		

		#region IACNodeCompatible members
		public IACNode GetNode()
		{
			// Returns CloneNode(true) rather than the held node, so callers get their own node
			// object.
			return this.m_node.CloneNode(true);
		}
		#endregion IACNodeCompatible members
		#region IEnumerable<DMLRule> members
		public IEnumerator<DMLRule> GetEnumerator()
		{
			// Each child from ChildrenDict.Values is wrapped in a new DMLRule as enumeration
			// reaches it, in the order of the dictionary's values.
			return new NodeEnumerator<DMLRule>(this.m_node.ChildrenDict.Values.GetEnumerator(), c => new DMLRule(c));
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}
		#endregion IEnumerable<DMLRule> members

		#region IDisposable members
		public void Dispose()
		{
			if (this.m_node != null)
				((IDisposable)this.m_node).Dispose();
		}
		#endregion IDisposable members
	}
}

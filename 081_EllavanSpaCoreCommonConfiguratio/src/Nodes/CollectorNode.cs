/*
 * Binds a collector node to a managed object id under the SpaCollectorNode name. It adds lookups
 * for the membership, scope item and SharePoint event retention nodes, using paths built from
 * CollectorPath plus the child node names.
 */
using System.Collections.Generic;
using Ellavan.AuditCore;
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Common.Core.Configurations.Nodes;
using Ellavan.Spa.Core.Configurations.Interfaces.Nodes.AuditedSystems;

namespace Ellavan.Spa.Core.Common.Configurations.Nodes
{
	public sealed class CollectorNode : Spa.Common.Core.Configurations.Nodes.CollectorNode, ICollectorNode
	{
		public CollectorNode(IConfigServer server, string managedObjectId)
			: base(server, managedObjectId, SpaCollectorNode.Name)
		{
		}

		public IACNode GetMembershipNode()
		{
			return Server.RetrieveByPathIfExists(new[] { CollectorPath, SpaCollectorNode.Membership.Name }.BuildPath());
		}

		/// <summary>
		/// Scope items are matched by itemValue and restricted to the SpaCollectorNode item node
		/// type.
		/// </summary>
		protected override ICollection<IACNode> GetItemNodesCore(string itemValue)
		{
			return NodeUtils.GetItemNodes(this, itemValue, SpaCollectorNode.ScopeItems.Item.NodeType);
		}

		public IACNode GetSharePointEventRetentionNode(bool createIfNotExists = false)
		{
			// The path is collector, then Retention, then SharePointEvent. The lookup result and
			// createIfNotExists go to ValidateResult, which produces the returned node.
			return ValidateResult(Server.RetrieveByPathIfExists(new []{CollectorPath, SpaCollectorNode.ScopeItems.Item.Retention.Name, SpaCollectorNode.ScopeItems.Item.Retention.SharePointEvent.Name}.BuildPath()), createIfNotExists);
		}
	}
}

/*
 * Adapts the common collector node to this library's ICollectorNode: it reads the membership child
 * from the wrapped source node and hands item lookup to the shared node utilities.
 */
using System.Collections.Generic;
using Ellavan.AuditCore;
using Ellavan.Spa.Core.Configurations.Interfaces.Nodes;
using Ellavan.Spa.Core.Configurations.Interfaces.Nodes.AuditedSystems;

namespace Ellavan.Spa.Core.Common.Configurations.Nodes
{
    public sealed class CollectorNode2 : Ellavan.Spa.Common.Core.Configurations.Nodes.CollectorNode2, ICollectorNode
    {
        public CollectorNode2(IACNode source, bool ownsNode)
            : base(source, ownsNode)
        {
        }

        public IACNode GetMembershipNode() => Source.CheckChildByName(SpaCollectorNode.Membership.Name);

        /// <summary>
        /// The explicit cast selects the common-library ICollectorNode view of this node for the
        /// shared helper, which also receives itemValue and the scope item node type.
        /// </summary>
        protected override ICollection<IACNode> GetItemNodesCore(string itemValue) =>
            Ellavan.Spa.Common.Core.Configurations.Nodes.NodeUtils.GetItemNodes(
                (Ellavan.Spa.Common.Core.Configurations.Nodes.ICollectorNode)this,
                itemValue,
                SpaCollectorNode.ScopeItems.Item.NodeType);
    }
}

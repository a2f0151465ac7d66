using System;
using System.Collections.Generic;
using Ellavan.AuditCore;
using Ellavan.Spa.Common.Core.Configurations.Interfaces.Nodes;

namespace Ellavan.Spa.Common.Core.Configurations.Nodes
{
    /// <summary>
    /// A collector over its node already read; with ownsNode the node is disposed with it.
    /// </summary>
    public class CollectorNode2 : ICollectorNode
    {
        private readonly bool ownsNode;

        public CollectorNode2(IACNode source, bool ownsNode)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));

            Source = source;
            this.ownsNode = ownsNode;
        }

        protected IACNode Source { get; }

        public IACNode GetNode()
        {
            return Source.ShallowCopy();
        }

        public IACNode GetWorkstationNode(bool createIfNotExists)
        {
            string name = InstanceSettingsTemplate<Workstation>.GetDefault().Name;
            IACNode node = Source.CheckChildByName(name);
            return node == null && createIfNotExists ? Source.AddChild(name) : node;
        }

        public ICollection<IACNode> GetItemNodes(string itemValue)
        {
            return GetItemNodesCore(itemValue);
        }

        /// <summary>
        /// Scope items of any node type; a collector that knows its item type narrows this.
        /// </summary>
        /// <summary>
        /// The collector's scope item nodes of the given type.
        /// </summary>
        public ICollection<IACNode> GetItemNodesByType(string nodeType)
        {
            using (IACNode items = Source.CheckChildByName(ManagedObjects.Item.AuditedSystems.Item.ScopeItems.Name))
            {
                return items == null ? new List<IACNode>() : new List<IACNode>(System.Linq.Enumerable.Where(items.GetChildrenDict().Values, x => x.NodeType == nodeType));
            }
        }

        protected virtual ICollection<IACNode> GetItemNodesCore(string itemValue)
        {
            return NodeUtils.GetItemNodes(this, itemValue, null);
        }

        public void Dispose()
        {
            if (ownsNode)
                Source.Dispose();
        }
    }
}

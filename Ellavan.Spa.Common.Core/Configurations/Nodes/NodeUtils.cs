using System;
using System.Collections.Generic;
using Ellavan.AuditCore;
using ScopeItems = Ellavan.Spa.Common.Core.Configurations.Interfaces.Nodes.ManagedObjects.Item.AuditedSystems.Item.ScopeItems;

namespace Ellavan.Spa.Common.Core.Configurations.Nodes
{
    public static class NodeUtils
    {
        /// <summary>
        /// The collector's scope items of the node type given whose audited item is itemValue
        /// (compared ignoring case), of any type when nodeType is null; none when the collector has no scope items.
        /// </summary>
        public static ICollection<IACNode> GetItemNodes(ICollectorNode collector, string itemValue, string nodeType)
        {
            var result = new List<IACNode>();
            using (IACNode node = collector.GetNode())
            using (IACNode items = node.CheckChildByName(ScopeItems.Name))
            {
                if (items == null)
                    return result;
                foreach (IACNode item in items.GetChildrenDict().Values)
                {
                    if ((nodeType == null || item.NodeType == nodeType) && string.Equals(item.GetAttributeString(ScopeItems.Item.Value, null), itemValue, StringComparison.OrdinalIgnoreCase))
                        result.Add(item);
                    else
                        item.Dispose();
                }
            }
            return result;
        }
    }
}

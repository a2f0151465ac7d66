/*
 * Gives the partial collector item node a private sequence of retention scope item names, holding
 * one SharePoint event name.
 */
using System.Collections.Generic;
using Ellavan.Spa.Core.Configurations.Interfaces.Nodes;
using Ellavan.Spa.Core.Configurations.Interfaces.Nodes.AuditedSystems;

namespace Ellavan.Spa.Core.Common.Configurations.Nodes
{
    public partial class CollectorItemNode2 : Ellavan.Spa.Common.Core.Configurations.Nodes.CollectorItemNode2, ICollectorItemNode
    {
        private IEnumerable<string> GetRetentionScopeItemNames()
        {
            // The iterator body runs lazily, so this name is read when the sequence is enumerated,
            // not when the method is called.
            yield return SpaCollectorNode.ScopeItems.Item.Retention.SharePointEvent.Name;
        }
    }
}

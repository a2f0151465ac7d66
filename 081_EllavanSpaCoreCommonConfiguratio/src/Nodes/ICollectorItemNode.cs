/*
 * Extends the common collector item node contract with getters for five configuration sub-nodes. A
 * partial class supplies the path segments used to locate the SharePoint event retention node.
 */
using System.Collections.Generic;

using Ellavan.AuditCore;
using Ellavan.Spa.Common;
using Ellavan.Spa.Core.Configurations.Interfaces.Nodes;
using Ellavan.Spa.Core.Configurations.Interfaces.Nodes.AuditedSystems;
using Ellavan.Spa.Common.Core.Configurations.Nodes;

namespace Ellavan.Spa.Core.Common.Configurations.Nodes
{
    public interface ICollectorItemNode : Spa.Common.Core.Configurations.Nodes.ICollectorItemNode
    {
        Ellavan.AuditCore.IACNode GetViewConfigurationNode();
        Ellavan.AuditCore.IACNode GetSelectedAuditItemsNode();
        Ellavan.AuditCore.IACNode GetDeployNode();
        Ellavan.AuditCore.IACNode GetSharePointEventRetentionNode();
        Ellavan.AuditCore.IACNode GetSpaConfigurationNode();
    }

    #region Collector item node implementation

    public partial class CollectorItemNode2 : Spa.Common.Core.Configurations.Nodes.CollectorItemNode2, ICollectorItemNode
    {
        /// <summary>
        /// Lazily yields one segment, taken from the SpaCollectorNode scope item retention layout,
        /// so callers that enumerate it get exactly one name.
        /// </summary>
        private IEnumerable<string> GetSharePointEventRetentionNodesPath()
        {
            yield return SpaCollectorNode.ScopeItems.Item.Retention.SharePointEvent.Name;
        }
    }

    #endregion
}

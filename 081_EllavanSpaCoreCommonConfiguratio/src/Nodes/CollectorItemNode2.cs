/*
 * Exposes a wrapped collector item node's child nodes by name: selected audit items, view
 * configuration, deployment, SharePoint event retention and configuration. Each getter looks the
 * child up on Source, the node handed to the base class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.AuditCore;
using Ellavan.Spa.Core.Configurations.Interfaces.Nodes.AuditedSystems;
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Common.Core.Configurations.Nodes;

namespace Ellavan.Spa.Core.Common.Configurations.Nodes
{
    public partial class CollectorItemNode2 : Ellavan.Spa.Common.Core.Configurations.Nodes.CollectorItemNode2, ICollectorItemNode
    {
        public CollectorItemNode2(IACNode source, Boolean ownsNode)
            : base(source, ownsNode)
        {
        }

        public IACNode GetSelectedAuditItemsNode()
        {
            return Source.CheckChildByName(SpaCollectorNode.ScopeItems.Item.SelectedAuditItems.Name);
        }

        public IACNode GetViewConfigurationNode()
        {
            return Source.CheckChildByName(SpaCollectorNode.ScopeItems.Item.ViewConfiguration.Name);
        }

        public IACNode GetDeployNode()
        {
            return Source.CheckChildByName(SpaCollectorNode.ScopeItems.Item.Deploy.Name);
        }

        /// <summary>
        /// Order matters: callers take the first name that resolves, so Retention wins over
        /// RetentionTraditional.
        /// </summary>
        static IEnumerable<String> GetRetentionNodeNames()
        {
            yield return SpaCollectorNode.ScopeItems.Item.Retention.Name;
            yield return SpaCollectorNode.ScopeItems.Item.RetentionTraditional.Name;

            yield break;
        }

        public IACNode GetSharePointEventRetentionNode()
        {
            // Select is lazy, so FirstOrDefault stops at the first name found under the retention
            // path and never searches later names; the result is null when no name matches.
            return GetRetentionNodeNames().Select(name => Source.FindChildByName(name, GetSharePointEventRetentionNodesPath())).FirstOrDefault(node => node != null);
        }

        public IACNode GetSpaConfigurationNode()
        {
            return Source.CheckChildByName(SpaCollectorNode.ScopeItems.Item.SPAConfiguration.Name);
        }

    }
}

/*
 * Adapts the common managed-object node to this library's IManagedObjectNode. It reaches the
 * collector node under the wrapped source's audited-systems child, in a strict form and a try
 * form, and it reaches the membership settings child.
 */
using System.Collections.Generic;
using Ellavan.AuditCore;
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Core.Configurations.Interfaces.Nodes;
using Ellavan.Spa.Core.Configurations.Interfaces.Nodes.AuditedSystems;
using ManagedObjects = Ellavan.Spa.Common.Core.Configurations.Interfaces.Nodes.ManagedObjects;

namespace Ellavan.Spa.Core.Common.Configurations.Nodes
{
    public sealed class ManagedObjectNode2 : Ellavan.Spa.Common.Core.Configurations.Nodes.ManagedObjectNode2, IManagedObjectNode
    {
        public ManagedObjectNode2(IACNode source, string managedObjectName, bool ownsNode)
            : base(source, managedObjectName, ownsNode)
        {
        }

        public ManagedObjectNode2(IACNode source, bool ownsNode) : base(source, ownsNode)
        {
        }

        /// <summary>
        /// One-element path below the audited-systems child, built once and shared by both
        /// collector lookups.
        /// </summary>
        private static readonly IEnumerable<string> spaCollectorNodePath = new List<string>
        {
           SpaCollectorNode.Name 
        };

        /// <summary>
        /// Passes false as the last argument; TryGetSpaCollectorNode walks the same path through
        /// FindChildByName instead.
        /// </summary>
        public IACNode GetSpaCollectorNode() =>
            Source.GetChildByName(ManagedObjects.Item.AuditedSystems.Name, spaCollectorNodePath, false);
        public IACNode TryGetSpaCollectorNode() =>
            Source.FindChildByName(ManagedObjects.Item.AuditedSystems.Name, spaCollectorNodePath);

        /// <summary>
        /// The child name comes from the default Membership instance settings template rather than
        /// from a fixed string.
        /// </summary>
        public IACNode GetMembershipNode() => Source.GetChildByName(Ellavan.Spa.Common.Core.Configurations.Interfaces.Nodes.InstanceSettingsTemplate<Membership>.GetDefault().Name);
    }
}

/*
 * Locates SPA collector configuration nodes beneath a managed object in the configuration server.
 * The constructor resolves the collector path once into dc. Every getter builds its lookup from
 * that stored path, so all of them address the same collector node.
 */
using System;

using Ellavan.AuditCore;
using Ellavan.Spa.Common;
using Ellavan.Spa.Core.Configurations.Interfaces.Nodes.AuditedSystems;
using Ellavan.Spa.Core.Configurations.Interfaces.Nodes;
using Ellavan.Spa.Common.Core;



namespace Ellavan.Spa.Core.Common.Configurations.Nodes
{
    #region ManagedItem node implementation
    
    public sealed class ManagedObjectNode : Spa.Common.Core.Configurations.Nodes.ManagedObjectNode, IManagedObjectNode
    {
        private readonly string dc;

        public ManagedObjectNode(
            Func<Ellavan.AuditCore.IConfigServer> serverFactory,
            string managedObjectName,
            ILockPolicy lockPolicy)
            : base(serverFactory, managedObjectName, lockPolicy)
        {
            this.dc = this.GetCollectorPath(SpaCollectorNode.Name);
        }

        #region IManagedItemNode interface impementaion

        public Ellavan.AuditCore.IACNode GetSpaCollectorNode()
        {
            var node = this.GetServer()
                .RetrieveByPath(this.dc);
            return node;
        }

        /// <summary>
        /// Differs from GetSpaCollectorNode only in using RetrieveByPathIfExists for the same path.
        /// </summary>
        public Ellavan.AuditCore.IACNode TryGetSpaCollectorNode()
        {
            var node = this.GetServer()
                .RetrieveByPathIfExists(this.dc);
            return node;
        }

		public Ellavan.AuditCore.IACNode GetMembershipNode()
		{
            Membership membershipNodeType = new Membership();
            // The membership node is looked up as a child of the collector path, joined with the
            // name from a fresh Membership instance.
            var node = this.GetServer()
                .RetrieveByPath(NodeExtensions.BuildPath(this.dc, membershipNodeType.Name));

            return node;
		}

        #endregion
    }
    
    #endregion
}

using System;
using System.Collections.Generic;
using Ellavan.AuditCore;
using Ellavan.Spa.Common.Core.Configurations.Interfaces.Nodes;

namespace Ellavan.Spa.Common.Core.Configurations.Nodes
{
    /// <summary>
    /// A collector of a managed object, read by path from the configuration server.
    /// </summary>
    public abstract class CollectorNode : ICollectorNode
    {
        protected CollectorNode(IConfigServer server, string managedObjectId, string collectorName)
        {
            if (server == null) throw new ArgumentNullException(nameof(server));

            Server = server;
            CollectorPath = NodeExtensions.BuildPath(ManagedObjects.Root, ManagedObjects.Name, managedObjectId, ManagedObjects.Item.AuditedSystems.Name, collectorName);
        }

        protected IConfigServer Server { get; }

        protected string CollectorPath { get; }

        public IACNode GetNode()
        {
            return Server.RetrieveByPath(CollectorPath);
        }

        public IACNode GetWorkstationNode(bool createIfNotExists)
        {
            return ValidateResult(Server.RetrieveByPathIfExists(NodeExtensions.BuildPath(CollectorPath, InstanceSettingsTemplate<Workstation>.GetDefault().Name)), createIfNotExists);
        }

        public ICollection<IACNode> GetItemNodes(string itemValue)
        {
            return GetItemNodesCore(itemValue);
        }

        protected abstract ICollection<IACNode> GetItemNodesCore(string itemValue);

        /// <summary>
        /// A node read by path is detached from the store, so one that must exist and does not
        /// throws the not-found error rather than being made here.
        /// </summary>
        protected static IACNode ValidateResult(IACNode node, bool createIfNotExists)
        {
            if (node == null && createIfNotExists)
                node.Validate();
            return node;
        }

        public void Dispose()
        {
        }
    }
}

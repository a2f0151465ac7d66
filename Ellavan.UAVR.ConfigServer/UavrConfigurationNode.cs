using System;
using Ellavan.AuditCore;
using Ellavan.UAVR.ConfigurationModel;

namespace Ellavan.UAVR.ConfigServer
{
    /// <summary>
    /// One managed object's UAVR audited system node, named by the managed object's guid.
    /// </summary>
    public sealed class UavrConfigurationNode : IDisposable
    {
        private readonly IACNode managedObjectNode;
        private readonly IACNode auditedSystemNode;

        public UavrConfigurationNode(IACNode managedObjectNode, IACNode auditedSystemNode)
        {
            this.managedObjectNode = managedObjectNode;
            this.auditedSystemNode = auditedSystemNode;
        }

        public string Guid => managedObjectNode.Name;

        public string DisplayName => managedObjectNode.GetAttributeString(ConfigSettingsConstants.ManagedObjectNameAttribute, managedObjectNode.Name);

        /// <summary>
        /// The stored ServerConfiguration XML; a node without it throws.
        /// </summary>
        public string RawConfiguration => auditedSystemNode.GetAttributeString(ConfigSettingsConstants.RawConfigurationAttribute);

        public void Dispose()
        {
            auditedSystemNode.Dispose();
            managedObjectNode.Dispose();
        }
    }
}

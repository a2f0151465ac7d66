/*
 * Reads audited-system entries from the meta-information collectors child of the root config node.
 * Each collector node becomes a data object built from the node's name parsed as a Guid and a
 * collector code read from its reporting-settings child. Listing all entries is lazy, and each
 * item is built by looking its node up again by its internal-name attribute.
 */
using System.Collections.Generic;
using System.Linq;
using Ellavan.AuditCore;

namespace EllaVan.ChangeReporterConfigurator
{
    internal sealed class AuditedSystemMetaStoreDataReader : IAuditedSystemMetaDataReader
    {
        private IACNode rootConfigServerNode;

        public AuditedSystemMetaStoreDataReader(IACNode rootConfigServerMetaInformationCollectorNode)
        {
            this.rootConfigServerNode = rootConfigServerMetaInformationCollectorNode;
        }
        public IEnumerable<AuditedSystemMetaStoreData> ReadAuditedSystemsMetaStore()
        {
            // Select is deferred, so nodes are read only when the caller enumerates. If two
            // collectors share an internal name, both items are built from the first match.
            return this.rootConfigServerNode
                .GetChildByName(ConfigStorePaths.MetaInformationCollectorsName)
                .ChildrenDict
                .Values
                .Select(node => AuditedSystemMetaStoreDataOf(node));
        }

        public AuditedSystemMetaStoreData GetAuditedSystemMetaStoreDataByInternalName(string internalName)
        {
            var metaInformationCollectorNode = GetAuditedSystemMetaStoreNodeByInternalName(internalName);
            // The collector code is read from the reporting-settings child, not from the collector
            // node itself.
            var collectorCode = metaInformationCollectorNode.ChildrenDict[ConfigStorePaths.MetaInformationCollectorReportingSettingsNode].GetAttributeInt32(ConfigStorePaths.MetaInformationCollectorCollectorCode);

            // The Guid constructor throws FormatException if the node name is not in Guid form.
            return new AuditedSystemMetaStoreData(
                new System.Guid(metaInformationCollectorNode.Name),
                collectorCode);
        }
    
        private IACNode GetAuditedSystemMetaStoreNodeByInternalName(string internalName)
        {
            // First throws InvalidOperationException when no collector has the requested internal
            // name.
            return this.rootConfigServerNode.GetChildByName(ConfigStorePaths.MetaInformationCollectorsName)
                .ChildrenDict
                .Values
                .First(n => n.GetAttributeString(ConfigStorePaths.MetaInformationCollectorInternalNameAttribute) == internalName);
        }

        private AuditedSystemMetaStoreData AuditedSystemMetaStoreDataOf(IACNode node)
        {
            return GetAuditedSystemMetaStoreDataByInternalName(
                node.GetAttributeString(ConfigStorePaths.MetaInformationCollectorInternalNameAttribute));
        }
    }
}

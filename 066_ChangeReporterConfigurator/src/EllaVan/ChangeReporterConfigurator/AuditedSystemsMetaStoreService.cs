using System.Collections.Generic;
using Ellavan.AuditCore;

namespace EllaVan.ChangeReporterConfigurator
{
    /// <summary>
    /// Reads the audited systems of the meta store from the MetaInformation node through
    /// AuditedSystemMetaStoreDataReader.
    /// </summary>
    internal sealed class AuditedSystemsMetaStoreService
    {
        private readonly AuditedSystemMetaStoreDataReader reader;

        public AuditedSystemsMetaStoreService(IACNode metaInformationNode)
        {
            this.reader = new AuditedSystemMetaStoreDataReader(metaInformationNode);
        }

        public IEnumerable<AuditedSystemMetaStoreData> ReadAuditedSystemsMetaStore()
        {
            return this.reader.ReadAuditedSystemsMetaStore();
        }
    }
}

/*
 * Contract for reading the audited systems' metadata from the store.
 */
using System.Collections.Generic;

namespace EllaVan.ChangeReporterConfigurator
{
    public interface IAuditedSystemMetaDataReader
    {
        IEnumerable<AuditedSystemMetaStoreData> ReadAuditedSystemsMetaStore();
    }
}

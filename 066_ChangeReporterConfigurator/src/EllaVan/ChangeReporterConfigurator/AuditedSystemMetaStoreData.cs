using System;

namespace EllaVan.ChangeReporterConfigurator
{
    public class AuditedSystemMetaStoreData
    {
        /// <summary>
        /// The internal name is the node's Guid name, and the system id comes from its collector
        /// code.
        /// </summary>
        public AuditedSystemMetaStoreData(Guid internalName, int auditedSystemId)
        {
            this.InternalName = internalName;
            this.AuditedSystemId = auditedSystemId;
        }

        public Guid InternalName { get; set; }

        public int AuditedSystemId { get; set; }
    }
}

using System;

namespace EllaVan.ChangeReporterConfigurator
{
    /// <summary>
    /// The constructor of the same form is in AuditedSystemMetaStoreData.2.cs; it sets Id and
    /// DatabaseCollectorCode, which are the node's Guid name and its collector code.
    /// </summary>
    public partial class AuditedSystemMetaStoreData
    {

        public Guid InternalName { get; set; }

        public int AuditedSystemId { get; set; }
    }
}

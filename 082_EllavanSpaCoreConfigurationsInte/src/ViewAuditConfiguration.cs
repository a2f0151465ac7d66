using System;

namespace Ellavan.Spa.Core.Configurations.Interfaces
{
    public class ViewAuditConfiguration
    {
        public ViewAuditConfiguration()
        {
        }

        public ViewAuditConfiguration(ViewAuditConfiguration other)
        {
            if (other == null) throw new ArgumentNullException(nameof(other));

            Enabled = other.Enabled;
            AuditChildWebSites = other.AuditChildWebSites;
        }

        public bool Enabled { get; set; }

        public bool AuditChildWebSites { get; set; }
    }
}

using System;
using Ellavan.AuditCore;
using Ellavan.Common.AuditCore.ConfigurationServer;

namespace Ellavan.AuditCoreHelpers.LicenseHelper
{
    /// <summary>
    /// The licence of one product (its audited-system GUID) as the configuration server's licences
    /// node holds it; with none stored it reads Unavailable.
    /// </summary>
    public class LicenseManager
    {
        private readonly ILicenseInfo licenseInfo;

        public LicenseManager(Guid productGuid)
        {
            // No licences node at all reads as no licence stored.
            using (IACNode licensesNode = ConfigServerFactory.GetInstance().RetrieveByPathIfExists(Constants.LicensesNodePath) ?? ACNodeFactory.CreateNode("LicenseCounters"))
            {
                licenseInfo = licensesNode.GetLicenseInfo(productGuid.ToString());
            }
        }

        public bool Expired
        {
            get { return licenseInfo.IsExpired(); }
        }

        public bool Unavailable
        {
            get { return licenseInfo.IsUnavailable(); }
        }

        public bool Freeware
        {
            get { return licenseInfo.IsFreeware(); }
        }
    }
}

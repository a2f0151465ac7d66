using System;
using System.Diagnostics;

namespace Ellavan.AuditCoreHelpers.LicenseHelper
{
    /// <summary>
    /// Tells whether a product may run: its licence is stored, not expired and no freeware one.
    /// </summary>
    public class LicenseVerifier
    {
        public bool CheckLicense(Guid productGuid)
        {
            var licenseManager = new LicenseManager(productGuid);
            bool licensed = !(licenseManager.Expired || licenseManager.Unavailable || licenseManager.Freeware);
            Trace.TraceInformation("Licence of {0}: {1}", productGuid, licensed ? "valid" : "not valid");
            return licensed;
        }
    }
}

/*
 * Copies the evaluation flag, days left and compliance state from a license manager into a new
 * email report License model; other fields keep their defaults.
 */
using Lorvera = Ellavan.Common.Reports.Email.Models;

namespace ELMLib.License
{
    public static class LicenseHelper
    {
        public static Lorvera.License GetEmailModelLicense(ILicenseManager licenseManager)
        {
            var license = new Lorvera.License();
            license.IsEvaluation = licenseManager.IsEvaluation;
            license.DaysLeft = licenseManager.DaysLeft;
            license.IsOutOfCompliance = licenseManager.IsOutOfCompliance;
            return license;
        }

    }
}

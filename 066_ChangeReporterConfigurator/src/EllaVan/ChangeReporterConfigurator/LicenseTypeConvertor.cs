/*
 * Converts between the license type names in the resource strings and LicenseInfo.LicenseType
 * values using one fixed table. One direction looks the value up by key, and the other searches by
 * value.
 */
using System.Collections.Generic;
using System.Linq;
using EllaVan.ChangeReporterConfigurator.Resources;

namespace EllaVan.ChangeReporterConfigurator
{
    public static class LicenseTypeConvertor
    {
        /// <summary>
        /// Maps four of the five enum values. MNCAs has no entry, so neither method converts it.
        /// </summary>
        private static readonly Dictionary<string, LicenseInfo.LicenseType> s_licenseTypes = 
            new Dictionary<string, LicenseInfo.LicenseType>()
                {
                    {ConfiguratorResource.LicenseTypeTrial,LicenseInfo.LicenseType.Trial},
                    {ConfiguratorResource.LicenseTypeEnterprise,LicenseInfo.LicenseType.Enterprise},
                    {ConfiguratorResource.LicenseTypeFreeware,LicenseInfo.LicenseType.Freeware},
                    {ConfiguratorResource.LicenseTypeUnavailable,LicenseInfo.LicenseType.Unavailable}
                };

        private static Dictionary<string, LicenseInfo.LicenseType> GetKnownTypes()
        {
            return s_licenseTypes;
        }
    
        /// <summary>
        /// Uses the indexer, so an unknown name throws KeyNotFoundException and null throws
        /// ArgumentNullException. Matching is case-sensitive under the default comparer.
        /// </summary>
        public static LicenseInfo.LicenseType ConvertTo(string licenseType)
        {
            var licenseTypes = GetKnownTypes();

            return licenseTypes[licenseType];
        }

        public static string ConvertTo(LicenseInfo.LicenseType licenseType)
        {
            var licenseTypes = GetKnownTypes();

            // Searches linearly for the first pair with this value. If the value is not in the
            // table, First throws InvalidOperationException.
            return licenseTypes.First(kvp => kvp.Value == licenseType).Key;
        }
    }
}

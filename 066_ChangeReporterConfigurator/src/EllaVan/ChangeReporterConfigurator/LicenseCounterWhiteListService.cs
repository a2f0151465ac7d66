namespace EllaVan.ChangeReporterConfigurator
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Control trial License Counter, which is shown in the Controller
    /// </summary>
    public static class LicenseCounterWhiteListService
    {
        /// <summary>
        /// LicenseCounterGuid KeyValue
        /// Mapping the License Counter name to its specified Guid in whitelist
        /// </summary>
        public static readonly Dictionary<Guid, string> LicenseCounterGuid = new Dictionary<Guid, string>
                                                        {
                                                            { new Guid("15D74181-EE37-448A-AE6B-30B954E2B8A2"), "Exchange Online" },
                                                            { new Guid("16BA127E-74FA-4981-971E-AE45A88C929E"), "Microsoft Teams" },
                                                            { new Guid("5E0BCE36-6086-4FD0-9608-2F73F3283C5B"), "OneDrive" },
                                                            { new Guid("5EA87417-8FDE-4285-BBC4-792658E21551"), "SharePoint Online" },
                                                            { new Guid("A0630E06-6086-4BE0-9608-2F73F3283360"), "Azure AD" }
                                                        };

        /// <summary>
        /// Check audit system Guid in whitelist, and LicenseCounter's name
        /// </summary>
        /// <param name="auditSystem">Audit system GUID</param>
        /// <param name="name">License Counter's name in license token</param>
        /// <returns>True-exists, False-not exists</returns>
        public static bool IsWhiteListContainLicenseCounter(Guid auditSystem, string name)
        {
            // The lookup must come first, because the dictionary indexer below throws
            // KeyNotFoundException for an audit system that is not on the whitelist.
            if (IsMappingExist(auditSystem))
            {
                // The comparison is ordinal and ignores case, so "onedrive" matches "OneDrive"
                // whatever the culture. A null or different name gives false.
                return string.Equals(LicenseCounterGuid[auditSystem], name, StringComparison.OrdinalIgnoreCase);
            }

            // An audit system that is not on the whitelist never matches any counter name.
            return false;
        }

        /// <summary>
        /// Is mapping exist in LicenseCounterGuid dictionary
        /// </summary>
        /// <param name="auditSystem">Audit system GUID</param>
        /// <returns>True-exists, False-not exists</returns>
        public static bool IsMappingExist(Guid auditSystem)
        {
           // Only GUIDs listed in LicenseCounterGuid return true, so Guid.Empty gives false.
           return LicenseCounterGuid.ContainsKey(auditSystem);
        }
    }
}

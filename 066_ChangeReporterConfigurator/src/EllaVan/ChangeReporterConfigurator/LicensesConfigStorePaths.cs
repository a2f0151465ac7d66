/*
 * String constants for license store nodes and attributes, the license type values, and the value
 * that marks an unlimited count.
 */
namespace EllaVan.ChangeReporterConfigurator
{
    public static class LicensesConfigStorePaths
    {
        /// <summary>
        /// Only these two names begin with a backslash, so they read as path segments. LicenseInfo
        /// and TotalLicenseCount carry no backslash.
        /// </summary>
        public const string LicenseCountersNodeName = @"\LicenseCounters";
        public const string LicenseUsageNodeName = @"\LicenseUsage";

        public const string LicenseInfoNodeName = "LicenseInfo";

        /// <summary>
        /// Attribute names that describe a license, its expiry dates, its counts and where it was
        /// issued.
        /// </summary>
        public const string DataSourceAttribute = "DataSource";
        public const string CompanyNameAttribute = "CompanyName";
        public const string TypeAttribute = "Type";
        public const string ExpirationDateAttribute = "ExpirationDate";
        public const string MaintenanceExpirationDateAttribute = "MaintenanceExpirationDate";
        public const string LicenseCountAttribute = "LicenseCount";
        public const string ExcludeCountAttribute = "ExcludeCount";
        public const string CounterNameAttribute = "CounterName";
        public const string VersionAttribute = "Version";
        public const string IssuedAtAttribute = "IssuedAt";
        public const string LastTrialExpirationDateAttribute = "LastTrialExpirationDate";

        /// <summary>
        /// These four are license type values rather than attribute names, alongside Unlimited
        /// further down.
        /// </summary>
        public const string TrialLicenseTypeValue = "Trial";
        public const string EnterpriseLicenseTypeValue = "Enterprise";
        public const string FreewareLicenseTypeValue = "Freeware";
        public const string UnavailableLicenseTypeValue = "Unavailable";

        public const string TotalLicenseCountNodeName = "TotalLicenseCount";
        /// <summary>
        /// Unlimited is a value, not a node or attribute name.
        /// </summary>
        public const string UnlimitedValue = "Unlimited";
    }
}

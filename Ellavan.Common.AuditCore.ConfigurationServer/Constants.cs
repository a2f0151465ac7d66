namespace Ellavan.Common.AuditCore.ConfigurationServer
{
    /// <summary>
    /// Configuration server paths of the licence store: one child per audited system, its
    /// LicenseInfo node holding the licence; usage counters under LicenseUsage.
    /// </summary>
    public static class Constants
    {
        public const string LicensesNodePath = @"\LicenseCounters";
        public const string LicenseUsagePath = @"\LicenseUsage";
        public const string ProductLicenseStatePath = @"\ProductLicenseState";
    }
}

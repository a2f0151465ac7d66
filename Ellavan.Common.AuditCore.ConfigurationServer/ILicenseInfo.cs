namespace Ellavan.Common.AuditCore.ConfigurationServer
{
    /// <summary>
    /// The licence of one audited system as read from the licence store.
    /// </summary>
    public interface ILicenseInfo
    {
        /// <summary> Trial, Enterprise, Freeware or Unavailable. </summary>
        string Type { get; }

        /// <summary> Items the licence covers; null when unlimited. </summary>
        int? LicenseCount { get; }

        /// <summary> End of the maintenance (support) period; null when it never ends. </summary>
        System.DateTime? MaintenanceExpirationDate { get; }
    }
}

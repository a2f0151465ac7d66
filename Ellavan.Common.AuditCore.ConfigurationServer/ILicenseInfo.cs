namespace Ellavan.Common.AuditCore.ConfigurationServer
{
    /// <summary>
    /// The licence of one audited system as read from the licence store.
    /// </summary>
    public interface ILicenseInfo
    {
        /// <summary> Trial, Enterprise, Freeware or Unavailable. </summary>
        string Type { get; }
    }
}

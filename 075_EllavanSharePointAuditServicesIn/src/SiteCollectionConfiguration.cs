using System.Runtime.Serialization;

namespace Ellavan.SharePoint.Audit.Services.Interfaces
{
    /// <summary>
    /// Top-level web site and security scope at the same time.
    /// </summary>
    [DataContract]
    public class SiteCollectionConfiguration : Site
    {
        // Anonymous access is not listed here because it is a web rather than security scope version of it.
        // Even if it is listed in the interface, the corresponding method should be called with a receiver as a <see cref="WebSite"/> object.

        public SiteCollectionConfiguration()
        {
            // Starts with no audited operations and view auditing off; these are defaults only and
            // are not read from the server.
            SecurityOperations = SecurityOperations.None;
            AuditView = false;
        }

        #region Auditing

        // Any of the following properties are not actually modifiable if platform auditing is selected.

        [DataMember]
        public SecurityOperations SecurityOperations { get; set; }

        /// <summary>
        /// A null retention in AuditLogTrimmingRetention means no value was supplied, which is
        /// distinct from zero days.
        /// </summary>
        [DataMember]
        public bool AuditView { get; set; }

        /// <summary>
        /// Number of days of storing audit log.
        /// </summary>
        [DataMember]
        public int? AuditLogTrimmingRetention { get; set; }

        #endregion Auditing
    }
}

/*
 * Serializable site collection record keyed by a Guid, holding its URL, quota, content database
 * and lock status.
 */
using System;
using System.Runtime.Serialization;

namespace Ellavan.SharePoint.Audit.Services.Interfaces
{
    [DataContract]
    public class SiteData : ObjectIdentifier
    {
        [DataMember(IsRequired = true)]
        public string Url { get; set; }

        [DataMember(IsRequired = true)]
        public SiteQuota Quota { get; set; }

        [DataMember(IsRequired = true)]
        public DatabaseInfo ContentDatabase { get; set; }

        [DataMember(IsRequired = true)]
        public SiteLockStatus LockStatus { get; set; }

        /// <summary>
        /// Quota and ContentDatabase get fresh instances and LockStatus starts as Unknown, so only
        /// Url may be null.
        /// </summary>
        public SiteData(Guid id, string url)
            : base(id)
        {
            Url = url;
            Quota = new SiteQuota();
            ContentDatabase = new DatabaseInfo();
            LockStatus = SiteLockStatus.Unknown;
        }
        /// <summary>
        /// Passes a null Url to the main constructor.
        /// </summary>
        public SiteData(Guid id)
            : this(id, null)
        {
            
        }
    }
}

/*
 * Site collection snapshot keyed by SiteKey. It holds the lock status, two sharing and access
 * flags, the administrators, and the key of its root web. RootSite refers to that web only by key
 * and does not nest it. The constructor and the post-deserialization hook both keep Administrators
 * non-null.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using Ellavan.SharePoint.Audit.Services.Interfaces.StateInTime.Common;
using Ellavan.SharePoint.Audit.Services.Interfaces.StateInTime.Objects.Principals;

namespace Ellavan.SharePoint.Audit.Services.Interfaces.StateInTime.Objects
{
    [DataContract]
    public class STSiteCollection : SitObject<SiteKey>
    {
        [DataMember(IsRequired = true)]
        public Ellavan.SharePoint.Audit.Services.Interfaces.StateInTime.Common.LockStatus LockStatus { get; set; }

        [DataMember]
        public bool ShareByLinkEnabled { get; set; }

        [DataMember]
        public bool RestrictLimitedAccessPermissions { get; set; }

        /// <summary>
        /// Entries are typed as Principal, so through Principal's KnownType list they may be of any
        /// principal subtype.
        /// </summary>
        [DataMember(IsRequired = true)]
        public ICollection<Principal> Administrators { get; set; }


        /// <summary>
        /// Root web site of this site collection 
        /// </summary>
        [DataMember(IsRequired = true)]
        public WebSiteKey RootSite { get; set; }

        public STSiteCollection()
        {
            this.Administrators = new Collection<Principal>();
        }

        /// <summary>
        /// Ensures that the collections are valid after deserialization
        /// </summary>
        /// <param name="ctx"></param>
        [OnDeserialized]
        private void OnDeserialized(StreamingContext ctx)
        {
            if (this.Administrators == null)
            {
                this.Administrators = new Collection<Principal>();
            }
        }

        /// <summary>
        /// Passes itself to the visitor typed as STSiteCollection; a null visitor yields
        /// default(TResult).
        /// </summary>
        public override TResult Accept<TContext, TResult>(TContext context, ISitObjectVisitor<TContext, TResult> visitor)
        {
            return visitor == null ? default(TResult) : visitor.Visit(context, this);
        }

        public override SharePointObjectType GetObjectType()
        {
            return SharePointObjectType.SiteCollection;
        }
    }
}

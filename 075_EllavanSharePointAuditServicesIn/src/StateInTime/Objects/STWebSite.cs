/*
 * Web site snapshot that extends site content with anonymous access settings and three per-site
 * collections: all principals, the SharePoint groups and the permission levels. These collections
 * have private setters. The constructor creates them and they are created again after
 * deserialization if missing, so code that fills a site adds to them in place.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using Ellavan.SharePoint.Audit.Services.Interfaces.StateInTime.Common;

namespace Ellavan.SharePoint.Audit.Services.Interfaces.StateInTime.Objects
{
    [DataContract]
    public class STWebSite : SiteContentObject
    {
        [DataMember(IsRequired = true)]
        public RolePermissions AnonymousMask { get; set; }

        [DataMember(IsRequired = true)]
        public AnonymousState AnonymousState { get; set; }

        /// <summary>
        /// Entries are typed as Principal, so any subtype deserializes through Principal's
        /// KnownType list. SharePointGroups is narrower and holds only groups.
        /// </summary>
        [DataMember(IsRequired = true)]
        public ICollection<Principals.Principal> Principals { get; private set; }

        [DataMember(IsRequired = true)]
        public ICollection<Principals.SharePointGroup> SharePointGroups { get; private set; }

        [DataMember(IsRequired = true)]
        public ICollection<Common.Level> Levels { get; private set; }

        public STWebSite()
        {
            this.Principals = new Collection<Principals.Principal>();
            this.SharePointGroups = new Collection<Principals.SharePointGroup>();
            this.Levels = new Collection<Level>();
        }

        /// <summary>
        /// Ensures that collections are valid after deserialization
        /// </summary>
        /// <param name="ctx"></param>
        [OnDeserialized]
        private void OnDeserialized(StreamingContext ctx)
        {
            if (this.Principals == null)
            {
                this.Principals = new Collection<Principals.Principal>();
            }
            if (this.SharePointGroups == null)
            {
                this.SharePointGroups = new Collection<Principals.SharePointGroup>();
            }
            if (this.Levels == null)
            {
                this.Levels = new Collection<Level>();
            }
        }

        /// <summary>
        /// Passes itself to the visitor typed as STWebSite; with a null visitor the result is
        /// default(TResult).
        /// </summary>
        public override TResult Accept<TContext, TResult>(TContext context, ISitObjectVisitor<TContext, TResult> visitor)
        {
            return visitor == null ? default(TResult) : visitor.Visit(context, this);
        }

        public override SharePointObjectType GetObjectType()
        {
            return SharePointObjectType.Web;
        }
    }
}

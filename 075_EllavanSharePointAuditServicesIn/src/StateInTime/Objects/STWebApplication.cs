/*
 * Web application snapshot keyed by Guid. It records whether the application is Central
 * Administration, its alternate and public URLs, permission policies, a permission mask, per-zone
 * policies with the set of active zones, and its managed account. Each collection has a private
 * setter and is created in the constructor, then created again after deserialization if missing,
 * so callers fill the collections in place and never see null.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;

namespace Ellavan.SharePoint.Audit.Services.Interfaces.StateInTime.Objects
{
    [DataContract]
    public class STWebApplication : SitObject<Guid>
    {
        [DataMember(IsRequired = true)]
        public bool IsCentralAdministration { get; set; }

        [DataMember(IsRequired = true)]
        public ICollection<AlternateUrl> AlternateUrls { get; private set; }

        [DataMember(IsRequired = true)]
        public ICollection<AlternateUrl> PublicUrls { get; private set; }

        [DataMember(IsRequired = true)]
        public ICollection<PermissionPolicyData> PermissionPolicies { get; private set; }

        [DataMember(IsRequired = true)]
        public RolePermissions Permissions { get; set; }

        /// <summary>
        /// Holds one ZonePolicy per UrlZone. ActiveZones is a separate member, and nothing in this
        /// class keeps the two in step.
        /// </summary>
        [DataMember(IsRequired = true)]
        public IDictionary<UrlZone, ZonePolicy> ZonePolicies { get; private set; }

        /// <summary>
        /// This is a HashSet, so adding a zone twice keeps a single entry.
        /// </summary>
        [DataMember(IsRequired = true)]
        public HashSet<UrlZone> ActiveZones { get; private set; }

        /// <summary>
        /// Unlike the required collections above, this member is optional and is never initialized
        /// here, so it stays null when absent from the data.
        /// </summary>
        [DataMember]
        public Principals.AdUser ManagedAccount { get; set; }
        
        public STWebApplication()
        {
            this.AlternateUrls = new Collection<AlternateUrl>();
            this.PublicUrls = new Collection<AlternateUrl>();
            this.PermissionPolicies = new Collection<PermissionPolicyData>();
            this.ZonePolicies = new Dictionary<UrlZone, ZonePolicy>();
            this.ActiveZones = new HashSet<UrlZone>();
        }

        /// <summary>
        /// Ensures that the collections are valid after deserialization
        /// </summary>
        /// <param name="ctx"></param>
        [OnDeserialized]
        private void OnDeserialized(StreamingContext ctx)
        {
            if (this.AlternateUrls == null)
            {
                this.AlternateUrls = new Collection<AlternateUrl>();
            }
            if (this.PublicUrls == null)
            {
                this.PublicUrls = new Collection<AlternateUrl>();
            }
            if (this.PermissionPolicies == null)
            {
                this.PermissionPolicies = new Collection<PermissionPolicyData>();
            }
            if (this.ZonePolicies == null)
            {
                this.ZonePolicies = new Dictionary<UrlZone, ZonePolicy>();
            }
            if (this.ActiveZones == null)
            {
                this.ActiveZones = new HashSet<UrlZone>();
            }
        }

        /// <summary>
        /// Passes itself to the visitor typed as STWebApplication; a null visitor yields
        /// default(TResult).
        /// </summary>
        public override TResult Accept<TContext, TResult>(TContext context, ISitObjectVisitor<TContext, TResult> visitor)
        {
            return visitor == null ? default(TResult) : visitor.Visit(context, this);
        }

        public override Common.SharePointObjectType GetObjectType()
        {
            return Common.SharePointObjectType.WebApplication;
        }
    }
}

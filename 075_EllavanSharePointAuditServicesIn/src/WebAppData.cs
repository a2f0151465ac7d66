/*
 * Web application description exchanged as a data contract. It holds the name, URL, port,
 * permission mask, per-zone policies, alternate URLs, content databases, blocked file extensions,
 * permission policies and the Guids of its site collections. Each collection is created by its
 * Reset method, both from the constructor and after deserialization when missing, so every
 * collection is non-null once an instance exists. The ShouldSerialize methods report whether a
 * collection has entries, following the naming convention that serializers such as XmlSerializer
 * look for.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Ellavan.SharePoint.Audit.Services.Interfaces
{
    [DataContractAttribute]
    public class WebAppData : ObjectIdentifier
    {
        [DataMember(IsRequired = true)]
        public string Name { get; set; }
        [DataMember(IsRequired = true)]
        public string Url { get; set; }
        [DataMember(IsRequired = true)]
        public int Port { get; set; }
        [DataMember(IsRequired = true)]
        public RolePermissions Permissions { get; set; }
        [DataMember(IsRequired = true)]
        public IDictionary<UrlZone, ZonePolicy> ZonePolicies { get; private set; }
        [DataMember(IsRequired = true)]
        public HashSet<AlternateUrl> AlternateUrls { get; private set; }
        [DataMember(IsRequired = true)]
        public HashSet<DatabaseInfo> ContentDatabases { get; private set; }
        [DataMember(IsRequired = true)]
        public HashSet<String> BlockedFileExtensions { get; private set; }
        [DataMember(IsRequired = true)]
        public ICollection<PermissionPolicyData> PermissionPolicies { get; private set; }
        /// <summary>
        /// Holds site collection Guids only; a duplicate Guid is stored once.
        /// </summary>
        [DataMember(IsRequired = true)]
        public HashSet<Guid> SiteCollections { get; private set; }

        /// <summary>
        /// Only the id and name come from the caller. Url starts empty, Port at 0, and every
        /// collection empty.
        /// </summary>
        public WebAppData(Guid id, String name)
            : base(id)
        {
            this.Name = name;
            this.Url = string.Empty;
            this.Port = 0;
            this.ResetAlternateUrls();
            this.ResetContentDatabases();
            this.ResetBlockedFileExtensions();
            this.ResetZonePolicies();
            this.ResetPermissionPolicies();
            this.ResetSiteCollections();
        }

        /// <summary>
        /// Reads Count directly, relying on the constructor and the deserialization hook to keep
        /// ZonePolicies non-null.
        /// </summary>
        public bool ShouldSerializeZonePolicies()
        {
            return ZonePolicies.Count > 0;
        }

        /// <summary>
        /// Unlike the other Reset methods this one is private, so outside code cannot swap out
        /// ZonePolicies.
        /// </summary>
        private void ResetZonePolicies()
        {
            this.ZonePolicies = new Dictionary<UrlZone, ZonePolicy>();
        }

        public bool ShouldSerializeAlternateUrls()
        {
            return AlternateUrls.Count > 0;
        }

        /// <summary>
        /// Replaces the set with a new empty one rather than clearing it, so a reference taken
        /// earlier keeps the old contents.
        /// </summary>
        public void ResetAlternateUrls()
        {
            this.AlternateUrls = new HashSet<AlternateUrl>();
        }

        public bool ShouldSerializeContentDatabases()
        {
            return ContentDatabases.Count > 0;
        }

        public void ResetContentDatabases()
        {
            this.ContentDatabases = new HashSet<DatabaseInfo>();
        }

        public bool ShouldSerializeBlockedFileExtensions()
        {
            return BlockedFileExtensions.Count > 0;
        }

        public void ResetBlockedFileExtensions()
        {
            this.BlockedFileExtensions = new HashSet<String>();
        }

        public bool ShouldSerializePermissionPolicies()
        {
            return PermissionPolicies.Count > 0;
        }

        public void ResetPermissionPolicies()
        {
            // Unlike the sets, a List keeps duplicate policies and their order.
            this.PermissionPolicies = new List<PermissionPolicyData>();
        }

        public void ResetSiteCollections()
        {
            this.SiteCollections = new HashSet<Guid>();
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
                this.ResetAlternateUrls();
            }
            if (this.ContentDatabases == null)
            {
                this.ResetContentDatabases();
            }
            if (this.BlockedFileExtensions == null)
            {
                this.ResetBlockedFileExtensions();
            }
            if (this.ZonePolicies == null)
            {
                this.ResetZonePolicies();
            }
            if (this.PermissionPolicies == null)
            {
                this.ResetPermissionPolicies();
            }
            if (this.SiteCollections == null)
            {
                this.ResetSiteCollections();
            }
        }
    }
}

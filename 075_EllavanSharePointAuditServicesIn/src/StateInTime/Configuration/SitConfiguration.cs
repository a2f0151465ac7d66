/*
 * Holds the scope and options for a state-in-time collection run as a data contract: include and
 * exclude sets for site collections and web applications, an all-farm switch, URLs to omit, and
 * list-item, row-limit and sharing-link options. The constructor and the deserializing callback
 * both make every collection non-null, so readers can enumerate them without checks. A shared
 * Default instance supplies preset values.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;

namespace Ellavan.SharePoint.Audit.Services.Interfaces.StateInTime.Configuration
{
    [DataContractAttribute]
    public class SitConfiguration
    {
        [DataMember]
        public HashSet<string> ExcludeSiteCollections { get; set; }

        [DataMember]
        public HashSet<string> IncludeSiteCollections { get; set; }
        
        [DataMember]
        public HashSet<string> ExcludeWebApplications { get; set; }

        [DataMember]
        public HashSet<string> IncludeWebApplications { get; set; }
        
        [DataMember]
        public bool AllFarm { get; set; }

        [DataMember]
        public Collection<string> OmitUrls { get; set; }

        [DataMember]
        public bool CollectListItems { get; set; }

        [DataMember]
        public uint RowLimit { get; set; }

        [DataMember]
        public bool CollectSharingByLink { get; set; }
        
        public SitConfiguration()
        {
            this.ExcludeSiteCollections = new HashSet<string>();
            this.IncludeSiteCollections = new HashSet<string>();
            this.ExcludeWebApplications = new HashSet<string>();
            this.IncludeWebApplications = new HashSet<string>();
            this.OmitUrls = new Collection<string>();
        }

        /// <summary>
        /// The data-contract serializer runs no constructor, so this callback fires before any
        /// member is read and starts each collection empty. Members present in the data then
        /// replace these sets.
        /// </summary>
        [OnDeserializing]
        private void OnDeserializing(StreamingContext ctx)
        {
            if (this.ExcludeSiteCollections == null)
            {
                this.ExcludeSiteCollections = new HashSet<string>();
            }
            if (this.IncludeSiteCollections == null)
            {
                this.IncludeSiteCollections = new HashSet<string>();
            }
            if (this.ExcludeWebApplications == null)
            {
                this.ExcludeWebApplications = new HashSet<string>();
            }
            if (this.IncludeWebApplications == null)
            {
                this.IncludeWebApplications = new HashSet<string>();
            }
            if (this.OmitUrls == null)
            {
                this.OmitUrls = new Collection<string>();
            }
        }

        /// <summary>
        /// The constructor runs first, so the sets start empty; the initializer then sets the
        /// preset flags and a RowLimit of 50.
        /// </summary>
        private static SitConfiguration @default = new SitConfiguration
        {
            AllFarm = true,
            CollectListItems = true,
            RowLimit = 50,
            CollectSharingByLink = true
        };

        /// <summary>
        /// Every call returns the same static instance, so a change made through it is seen by
        /// every later caller.
        /// </summary>
        public static SitConfiguration Default
        {
            get { return @default; }
        }

    }
}

/*
 * Abstract base for content inside a site collection, keyed by SiteContentKey. It adds a
 * unique-role-assignment flag and the role assignments themselves. The KnownType list lets members
 * typed as SiteContentObject deserialize into any of the five listed subclasses.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using Ellavan.SharePoint.Audit.Services.Interfaces.StateInTime.Common;

namespace Ellavan.SharePoint.Audit.Services.Interfaces.StateInTime.Objects
{
    [KnownType(typeof(STWebSite))]
    [KnownType(typeof(STList))]
    [KnownType(typeof(STListItem))]
    [KnownType(typeof(STFolder))]
    [KnownType(typeof(STFile))]
    [DataContract]
    public abstract class SiteContentObject : SitObject<SiteContentKey>
    {
        [DataMember(IsRequired = true)]
        public bool HasUniqueRoleAssignments { get; set; }

        [DataMember(IsRequired = true)]
        public ICollection<RoleAssignment> RoleAssignments { get; set; }

        /// <summary>
        /// This runs only for new instances, because the data-contract serializer skips
        /// constructors; that is why the hook below repeats the allocation.
        /// </summary>
        public SiteContentObject()
        {
            this.RoleAssignments = new Collection<RoleAssignment>();
        }

        /// <summary>
        /// Ensures that RoleAssignments is valid after deserialization
        /// </summary>
        /// <param name="ctx"></param>
        [OnDeserialized]
        private void OnDeserialized(StreamingContext ctx)
        {
            if (this.RoleAssignments == null)
            {
                this.RoleAssignments = new Collection<RoleAssignment>();
            }
        }
    }
}

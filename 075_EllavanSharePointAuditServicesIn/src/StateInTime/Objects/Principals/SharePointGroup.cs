/*
 * Principal subtype for a SharePoint group that keeps its members as a collection of Principal, so
 * through the base KnownType list they may be users or groups. Members has a private setter and is
 * assigned only by the constructor and after deserialization, so callers always see a collection
 * and fill it in place.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using Ellavan.SharePoint.Audit.Services.Interfaces.StateInTime.Common;

namespace Ellavan.SharePoint.Audit.Services.Interfaces.StateInTime.Objects.Principals
{
    [DataContract]
    public class SharePointGroup: Principal
    {
        [DataMember(IsRequired = true)]
        public ICollection<Principal> Members { get; private set; }

        public SharePointGroup()
        {
           this.Members = new Collection<Principal>();
        }

        /// <summary>
        /// Ensures that Members is valid after deserialization
        /// </summary>
        /// <param name="ctx"></param>
        [OnDeserialized]
        private void OnDeserialized(StreamingContext ctx)
        {
            if (this.Members == null)
            {
                this.Members = new Collection<Principal>();
            }
        }

        public override PrincipalType GetPrincipalType()
        {
            return PrincipalType.SpGroup;
        }
    }
}

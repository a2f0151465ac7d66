/*
 * Policy for one URL zone: an anonymous policy, a set of user policies and an optional
 * anonymous-allowed state. UserPolicies is created by the constructor through ResetUserPolicies
 * and created again after deserialization if missing, so ShouldSerializeUserPolicies can read
 * Count without a null check.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Ellavan.SharePoint.Audit.Services.Interfaces
{
    [DataContractAttribute]
    public class ZonePolicy
    {
        [DataMember(IsRequired = true)]
        public AnonymousPolicy AnonymousPolicy { get; set; }

        /// <summary>
        /// As a HashSet, it judges duplicates by UserPolicy's own Equals and GetHashCode.
        /// </summary>
        [DataMember(IsRequired = true)]
        public HashSet<UserPolicy> UserPolicies { get; private set; }

        [DataMember(IsRequired = false)]
        public AnonymousAllowedState IsAnonymousAllowed { get; set; }

        public ZonePolicy()
        {
            ResetUserPolicies();
        }

        public bool ShouldSerializeUserPolicies()
        {
            return UserPolicies.Count > 0;
        }

        private void ResetUserPolicies()
        {
            UserPolicies = new HashSet<UserPolicy>();
        }


        /// <summary>
        /// Ensures that collections are valid after deserialization
        /// </summary>
        /// <param name="ctx"></param>
        [OnDeserialized]
        private void OnDeserialized(StreamingContext ctx)
        {
            if (this.UserPolicies == null)
            {
                ResetUserPolicies();
            }
        }
    }
}

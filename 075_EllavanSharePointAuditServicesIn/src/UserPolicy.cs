/*
 * Records a user together with a set of permission-policy GUIDs as a serializable data contract.
 * Identity rests on UserName alone, so equality and hashing ignore the display name, the system
 * flag and the policies, and two records for the same user collapse in a set. The policy set
 * starts empty from the constructor and is re-created after deserialization if no value arrived. A
 * static selector exposes UserName for keyed lookups.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Ellavan.SharePoint.Audit.Services.Interfaces
{
	[DataContract]
	public class UserPolicy : IEquatable<UserPolicy>
	{
		[DataMember]
		public string DisplayName { get; set; }

        [DataMember(IsRequired = true)]
		public string UserName { get; set; }

        [DataMember]
        public bool IsSystemUser { get; set; }

        [DataMember]
        public HashSet<Guid> PermissionPolicies { get; private set; }

		public UserPolicy(string displayName, string userName)
		{
			DisplayName = displayName;
			UserName = userName;

            ResetPermissionPolicies();
		}

		#region Equatable

		public bool Equals(UserPolicy other)
		{
			// The comparison is ordinal and case-sensitive, so user names differing only in case
			// count as different users.
			return other != null && string.Equals(UserName, other.UserName);
		}

		public override bool Equals(object obj)
		{
			return Equals(obj as UserPolicy);
		}

		public override int GetHashCode()
		{
			unchecked
			{
				int hash = 19;
				// A null UserName leaves the hash at 19, which matches the case where Equals
				// treats two null names as equal.
				if (UserName != null)
					hash = hash * 31 + UserName.GetHashCode();

				return hash;
			}
		}

        #endregion

        #region Serialization

        public bool ShouldSerializePermissionPolicies()
        {
            // Serializers that honor the ShouldSerialize naming pattern leave an empty policy set
            // out of the output.
            return PermissionPolicies.Count > 0;
        }

        public void ResetPermissionPolicies()
        {
            PermissionPolicies = new HashSet<Guid>();
        }

        [OnDeserialized]
        private void OnDeserialized(StreamingContext ctx)
        {
            // DataContractSerializer does not run constructors, so the set stays null when the
            // member was absent from the input.
            if (PermissionPolicies == null)
                ResetPermissionPolicies();
        }

        #endregion

        #region Accessors

        public static Func<UserPolicy, string> UserNameSelector
        {
            get { return userNameSelector; }
        }

        #endregion

        #region Fields

        /// <summary>
        /// The lambda is created once and shared, so each caller of the selector gets the same
        /// delegate instance.
        /// </summary>
        static readonly Func<UserPolicy, string> userNameSelector = i => i.UserName;

        #endregion
    }
}

/*
 * Serializable role identified by a required long Id with an optional Name, derived from
 * CustomComparer parameterized with SharePointRoleComparerById.
 */
using System;
using System.Runtime.Serialization;

namespace Ellavan.SharePoint.Audit.Services.Interfaces
{
    [DataContract(Name = "Role")]
    public class SharePointRole : CustomComparer<SharePointRoleComparerById>
    {
        public static Func<SharePointRole, long> IdSelector
        {
            get
            {
                return idSelector;
            }
        }

        /// <summary>
        /// One shared delegate that returns a role's Id, usable as a key selector.
        /// </summary>
        private static readonly Func<SharePointRole, long> idSelector = (i => i.Id);

        public SharePointRole(long id)
        {
            Id = id;
        }

        /// <summary>
        /// Copies Id and Name, and a null argument throws ArgumentNullException.
        /// </summary>
        public SharePointRole(SharePointRole other)
        {
            if (other == null)
            {
                throw new ArgumentNullException("other");
            }
            Id = other.Id;
            Name = other.Name;
        }

        [DataMember(IsRequired = true)]
        public long Id { get; set; }

        [DataMember]
        public string Name { get; set; }
    }
}

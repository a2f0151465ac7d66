/*
 * Key of a piece of site content, compared by value over its id, parent id and website key, and
 * serialized as a data contract in which all three members are required.
 */
using System;
using System.Runtime.Serialization;

namespace Ellavan.SharePoint.Audit.Services.Interfaces.StateInTime.Common
{
    /// <summary>
    /// Ключ уникально идентифицирует затрагиваемую активность (объект, сущность)
    /// в множестве сущностей конкретного сайта
    /// </summary>
    [DataContract]
    public class SiteContentKey : IEquatable<SiteContentKey>
    {
        /// <summary>
        /// Every property has a public setter, so changing one after the key is stored in a hash
        /// set or dictionary changes its hash and leaves it unfindable there.
        /// </summary>
        [DataMember(IsRequired = true)]
        public Guid Id { get; set; }

        [DataMember(IsRequired = true)]
        public Guid ParentId { get; set; }

        [DataMember(IsRequired = true)]
        public WebSiteKey WebSiteKey { get; set; }

        public SiteContentKey(Guid id, Guid parentId, WebSiteKey webSiteKey)
        {
            Id = id;
            ParentId = parentId;
            WebSiteKey = webSiteKey;
        }

        #region Equals

        public bool Equals(SiteContentKey other)
        {
            if (other == null)
            {
                return false;
            }
            if (Id != other.Id)
            {
                return false;
            }
            if (ParentId != other.ParentId)
            {
                return false;
            }
            // Defers to the website key's own Equals when this side has one; two null website keys
            // count as equal.
            if (WebSiteKey != null && WebSiteKey.Equals(other.WebSiteKey) == false)
            {
                return false;
            }
            if (WebSiteKey == null && other.WebSiteKey != null)
            {
                return false;
            }
            return true;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as SiteContentKey);
        }

        public override int GetHashCode()
        {
            // XOR ignores order, so swapping Id and ParentId gives the same hash, and when Id
            // equals ParentId their hashes cancel to 0, leaving only the website key's share; such
            // collisions still fall back to Equals.
            int hash = 0;
            if (WebSiteKey != null)
            {
                hash ^= WebSiteKey.GetHashCode();
            }
            hash ^= Id.GetHashCode();
            hash ^= ParentId.GetHashCode();
            return hash;
        }

        #endregion Equals
    }
}

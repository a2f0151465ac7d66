/*
 * Pairs a URL string with a UrlZone as a serializable data contract, compared by value so that
 * equal pairs match in hashed collections.
 */
using System;
using System.Runtime.Serialization;

namespace Ellavan.SharePoint.Audit.Services.Interfaces
{
    [DataContract]
    public class AlternateUrl : IEquatable<AlternateUrl>
    {
        [DataMember(IsRequired = true)]
        public string Url { get; set; }

        [DataMember(IsRequired = true)]
        public UrlZone Zone { get; set; }


        public AlternateUrl(string url, UrlZone zone)
        {
            Url = url;
            Zone = zone;
        }

        #region Equatable

        public bool Equals(AlternateUrl other)
        {
            if (other == null)
                return false;

            // The static string.Equals does an ordinal, case-sensitive comparison and treats two
            // null URLs as equal.
            return string.Equals(Url, other.Url) && Zone.Equals(other.Zone);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as AlternateUrl);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // The hash combines Zone then Url: (19 * 31 + zoneHash) * 31 + urlHash, with
                // overflow wrapping inside unchecked.
                int hash = 19;
                hash = hash * 31 + Zone.GetHashCode();
                hash = hash * 31 + Url.GetHashCode();
                return hash;
            }
        }

        #endregion
    }
}

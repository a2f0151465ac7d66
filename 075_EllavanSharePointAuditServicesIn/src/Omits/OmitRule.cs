/*
 * Data-contract omit rule pairing a who pattern and a URL pattern with an action, whose equality
 * ignores case in both strings under the invariant culture. Equals and GetHashCode agree, so two
 * rules differing only in letter case collapse to one in a hash set or dictionary.
 */
using System;
using System.Runtime.Serialization;

namespace Ellavan.SharePoint.Audit.Services.Interfaces.Omits
{
    [DataContract]
    public class OmitRule
    {
        [DataMember]
        public string UrlOmit { get; private set; }
        [DataMember]
        public string WhoOmit { get; private set; }
        [DataMember]
        public OmitAction Action { get; private set; }

        /// <summary>
        /// Rejects None (no action) and null strings but accepts empty ones. Deserialization does not run
        /// these checks.
        /// </summary>
        public OmitRule(OmitAction omitAction, string whoOmit, string urlOmit)
        {
            // The checks run in this order, so a rule with None and a null who reports omitAction
            // first; a failed check throws before the object is returned, so no partly filled rule
            // escapes.
            if (omitAction == OmitAction.None)
            {
                throw new ArgumentException("omitAction");
            }
            Action = omitAction;

            if (whoOmit == null)
            {
                throw new ArgumentException("whoOmit");
            }
            WhoOmit = whoOmit;

            if (urlOmit == null)
            {
                throw new ArgumentException("urlOmit");
            }
            UrlOmit = urlOmit;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as OmitRule);
        }

        protected bool Equals(OmitRule other)
        {
            // For example, a rule with who "Admin" and URL "/Sites/A" equals one with "ADMIN" and
            // "/sites/a" and the same action, while differing actions never match.
            return other != null
                && string.Equals(UrlOmit, other.UrlOmit, StringComparison.InvariantCultureIgnoreCase)
                && string.Equals(WhoOmit, other.WhoOmit, StringComparison.InvariantCultureIgnoreCase)
                && Action == other.Action;
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Uses the same invariant case-insensitive comparer as Equals, so the "Admin" and
                // "ADMIN" rules hash alike; null strings, possible only after deserialization,
                // count as 0.
                int hashCode = (UrlOmit != null ? StringComparer.InvariantCultureIgnoreCase.GetHashCode(UrlOmit) : 0);
                // Multiplying by 397 before XOR keeps the position of each part, so swapping the
                // who and URL strings usually gives a different hash; unchecked lets the product
                // wrap instead of throwing.
                hashCode = (hashCode*397) ^ (WhoOmit != null ? StringComparer.InvariantCultureIgnoreCase.GetHashCode(WhoOmit) : 0);
                hashCode = (hashCode*397) ^ (int) Action;
                return hashCode;
            }
        }
    }
}

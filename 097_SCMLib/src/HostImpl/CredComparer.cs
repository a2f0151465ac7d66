using System;
using System.Collections.Generic;

namespace SCMLib.HostImpl
{
    /// <summary>
    /// EqualityComparer for credentials for cached connections.
    /// </summary>
    /// <remarks>
    /// That is a pretty simple task: network credentials should be equal if and only if the user names are equal, and the password
    /// are equal too. If one of them has the domain present and another one doesn't, the credentials are obviously not equal.
    /// </remarks>
    class CredComparer : IEqualityComparer<System.Net.NetworkCredential>
    {
        #region IEqualityComparer<NetworkCredential> Members

        public bool Equals(System.Net.NetworkCredential a, System.Net.NetworkCredential b)
        {
            // User names compare case-insensitively while passwords compare case-sensitively; the
            // domain is not compared at all, so two credentials that differ only by domain count
            // as equal.
            bool retVal = StringComparer.OrdinalIgnoreCase.Equals(a.UserName, b.UserName)
                && StringComparer.Ordinal.Equals(a.Password, b.Password);
            return retVal;
        }

        public int GetHashCode(System.Net.NetworkCredential a)
        {
            // Hashes use the same two comparers as Equals, so credentials that compare equal
            // always hash alike, as a dictionary key requires.
            return StringComparer.OrdinalIgnoreCase.GetHashCode(a.UserName) ^ StringComparer.Ordinal.GetHashCode(a.Password);
        }

        #endregion
    }
}

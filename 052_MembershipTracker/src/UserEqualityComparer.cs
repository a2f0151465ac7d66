/*
 * Compares users by domain, then by user name, ignoring case under the invariant culture, so
 * hashed collections treat DOMAIN\Bob and domain\bob as one user.
 */
using MembershipTracker.Interfaces.Data;

using System;
using System.Collections.Generic;

/// <summary>
/// A utility comparer that does case-insensitive SAM name comparison.
/// </summary>
internal sealed class UserEqualityComparer : IEqualityComparer<IUser>
{
    public bool Equals(IUser x, IUser y)
    {
        var cmp = StringComparer.InvariantCultureIgnoreCase;

        if (cmp.Compare(x.DomainName, y.DomainName) != 0)
            return false;

        return cmp.Compare(x.UserName, y.UserName) == 0;
    }

    public int GetHashCode(IUser obj)
    {
        var cmp = StringComparer.InvariantCultureIgnoreCase;

        // Null or empty parts hash to 0. XOR is symmetric, so swapping the name and domain values
        // gives the same hash.
        int nameHashCode = (string.IsNullOrEmpty(obj.UserName)) ? 0 : cmp.GetHashCode(obj.UserName);
        int domainHashCode = (string.IsNullOrEmpty(obj.DomainName)) ? 0 : cmp.GetHashCode(obj.DomainName);
        return nameHashCode ^ domainHashCode;
    }
}

/*
 * Accepts users whose domain name is outside a one-entry exclusion set, compared with invariant
 * culture and ignoring case.
 */
using System;
using System.Collections.Generic;
using MembershipTracker.Interfaces.Data;

internal sealed class ExcludedDomainFilter : IUserFilter
{
	private readonly HashSet<string> wellKnownDomainNames;

	public ExcludedDomainFilter()
	{
		wellKnownDomainNames = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase);
		wellKnownDomainNames.Add(StringResolver.GetString(1705631703));
	}

	public bool Matches(IUser user)
	{
		return !wellKnownDomainNames.Contains(user.DomainName);
	}
}

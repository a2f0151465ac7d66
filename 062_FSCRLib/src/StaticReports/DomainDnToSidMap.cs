/*
 * Maps domain DNs to domain SIDs and resolves any DN to the SID stored under its longest matching
 * suffix.
 */
using System;
using System.Collections.Generic;
using System.Security.Principal;

namespace FSCRLib.StaticReports
{
	internal class DomainDnToSidMap
	{
		private Dictionary<string, SecurityIdentifier> domainSids = new Dictionary<string, SecurityIdentifier>();

		internal void AddDomain(string dn, SecurityIdentifier sid)
		{
			domainSids[dn] = sid;
		}

		internal bool TryGetDomainSidByDn(string dn, out SecurityIdentifier sid)
		{
			sid = null;
			string bestMatch = string.Empty;
			foreach (string current in domainSids.Keys)
			{
				// With keys "DC=corp" and "DC=child,DC=corp", the DN "CN=x,DC=child,DC=corp"
				// matches both and the longer key wins. Matching is a plain case-insensitive text
				// suffix, and an empty key never wins.
				if (dn.EndsWith(current, StringComparison.OrdinalIgnoreCase) && current.Length > bestMatch.Length)
				{
					bestMatch = current;
				}
			}
			if (bestMatch != string.Empty)
			{
				sid = domainSids[bestMatch];
				return true;
			}
			return false;
		}
	}
}

/*
 * Maps directory distinguished names to account records, keeping one stored instance per distinct
 * account so that several DNs can share a record. Lookups by DN ignore case, and lookups by SID go
 * through the account set.
 */
using FSCRLib.Streams.Util;
using System;
using System.Collections.Generic;
using System.Security.Principal;

namespace FSCRLib.StaticReports
{
	internal class DnToAccountMapper
	{
		private IDictionary<string, AccountData> accountsByDn = new Dictionary<string, AccountData>(StringComparer.OrdinalIgnoreCase);

		private HashSet20<AccountData> accounts = new HashSet20<AccountData>();

		internal IEnumerable<string> DnCollection
		{
			get
			{
				return accountsByDn.Keys;
			}
		}

		public AccountData GetAccountByDn(string dn)
		{
			if (accountsByDn.TryGetValue(dn, out var account))
			{
				return account;
			}
			return null;
		}

		/// <summary>
		/// A SID with no account domain part returns false. Any other SID is looked up with a probe
		/// record built from the SID and its domain SID.
		/// </summary>
		public bool TryGetAccountBySid(SecurityIdentifier sid, out AccountData account)
		{
			account = null;
			if (sid.AccountDomainSid == null)
			{
				return false;
			}
			account = accounts.Get(new AccountData(sid, sid.AccountDomainSid));
			return account != null;
		}

		public void Add(string dn, AccountData account, bool overwrite)
		{
			// An account equal to a stored one is swapped for the stored instance. Overwrite
			// copies only Type and DownLevelLogonName onto it, and the DN is remapped either way.
			AccountData existing = account;
			if (accounts.Contains(account))
			{
				existing = accounts.Get(account);
				if (overwrite)
				{
					existing.Type = account.Type;
					existing.DownLevelLogonName = account.DownLevelLogonName;
				}
			}
			else
			{
				accounts.Put(account);
			}
			accountsByDn[dn] = existing;
		}
	}
}

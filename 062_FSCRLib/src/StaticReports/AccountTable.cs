/*
 * Turns the HashSet20 set of AccountData into an identity cache keyed by AccountData equality (SID
 * plus any stored domain SID), so code holding an equal but separate instance can swap it for the
 * shared one. GetBySid probes with a temporary instance and FilterByType copies matching entries
 * into a new table. The two Update overloads add unknown accounts or hand back the cached
 * instance.
 */
using System.Collections.Generic;
using System.Security.Principal;
using FSCRLib.Streams.Util;

namespace FSCRLib.StaticReports
{
    //Cache of AccountData instances
    //1. given object is unknown, it is added and returned
    //2. given object is known, returns the shared instance from the cache or updates the given reference to it
    public partial class AccountTable : HashSet20<AccountData>
    {
        public AccountTable(IEnumerable<AccountData> ieAd)
        {
            this.Put(ieAd);
        }
        /// <summary>
        /// Returns null for a null sid or when nothing matches; a null domainSid with a non-null
        /// sid throws from the AccountData constructor.
        /// </summary>
        public AccountData GetBySid( SecurityIdentifier sid, SecurityIdentifier domainSid)
        {
            AccountData ad = null;
            if (sid != null)
                Table.TryGetValue(new AccountData(sid, domainSid), out ad);
            return ad;
        }

        public AccountTable FilterByType( AccountType at)
        {
            AccountData curr = null;
            AccountTable result = new AccountTable();
            foreach (AccountData tmp in Table.Keys)
            {
                curr = tmp;
                if (curr.Type != at)
                    continue;
                // The result holds the same instances as this table, not copies.
                result.Replace(curr);
            }
            return result;
        }
        public AccountData Update(AccountData ad)
        {
            AccountData cache_instance = this.Get(ad);
            if (cache_instance == null)
            {
                this.Put(ad);
                cache_instance = ad;
            }
            return cache_instance;
        }
        /// <summary>
        /// Returns true when ad was added; otherwise rewrites ad to the cached instance and returns
        /// false.
        /// </summary>
        internal bool Update(ref AccountData ad)
        {
            AccountData cache_instance = this.Get(ad);
            if (cache_instance == null)
            {
                this.Put(ad);
                cache_instance = ad;
                return true;
            }
            ad = cache_instance;
            return false;
        }
    }
}

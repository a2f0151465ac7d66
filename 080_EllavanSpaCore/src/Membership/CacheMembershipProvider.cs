/*
 * Wraps another membership provider with two in-memory caches, one keyed by user name and one
 * keyed by membership Guid. GetMemberships, which CollectMemberships simply calls, first asks the
 * wrapped service only about names not yet cached. It stores what comes back in both caches, then
 * answers from the name cache. Names the service does not return are therefore absent from the
 * result. GetMembership works only through the Guid cache. The short constructor starts with an
 * empty case-insensitive name cache, while a supplied dictionary also seeds the Guid cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.Spa.Common;
using MembershipTracker.Interfaces.Data;

namespace Ellavan.Spa.Core.Membership
{
    internal class CacheMembershipProvider : IMembershipProvider
    {
        /// <summary>
        /// Ordinal case-insensitive keys make "abc" and "ABC" share one cached entry.
        /// </summary>
        public CacheMembershipProvider(ResourceWrapper<IMembershipProvider> service)
            : this(service, new Dictionary<string, IUserMembership>(StringComparer.OrdinalIgnoreCase))
        {
        }

        #region Fields

        private readonly ResourceWrapper<IMembershipProvider> _service;
        /// <summary>
        /// When supplied by the caller, this dictionary's own comparer decides how names match.
        /// </summary>
        private readonly IDictionary<string, IUserMembership> _storedMemberships;
        private readonly IDictionary<Guid, IUserMembership> _userMembershipGuidToMemberships;

        #endregion Fields

        public CacheMembershipProvider(ResourceWrapper<IMembershipProvider> service, IDictionary<string, IUserMembership> storedMemberships)
        {
            _service = service;
            _storedMemberships = storedMemberships;
            _userMembershipGuidToMemberships = new Dictionary<Guid, IUserMembership>();
            // Indexes by Guid every membership already present in the supplied name cache.
            UpdateMemberships(_storedMemberships.Select(val => val.Value));
        }

        #region IMembershipProvider Members

        public IDictionary<string, IUserMembership> CollectMemberships(
            HashSet<string> setUserNames)
        {
            return GetMemberships(setUserNames);
        }

        public IDictionary<string, IUserMembership> GetMemberships(
            HashSet<string> setUserNames)
        {
            CollectInformation(setUserNames);
            return GetUserMembershiptsFromFilledInfo(setUserNames);
        }

        public IUserMembership GetMembership(Guid userMembershipGuid)
        {
            // Only the Guid cache is involved. A membership fetched here is not added to
            // _storedMemberships.
            return _userMembershipGuidToMemberships.GetValueWithCreate(userMembershipGuid,
                                                            () => _service.Get().GetMembership(userMembershipGuid));
        }

        public void ClearMembershipHistory()
        {
            // Clears only the name cache, so GetMembership can still answer from the Guid cache
            // afterwards.
            _storedMemberships.Clear();
            _service.Get().ClearMembershipHistory();
        }

        public void Dispose()
        {
            _service.Dispose();
        }

        #endregion IMembershipProvider Members

        #region Methods

        private void CollectInformation(IEnumerable<string> setUserIdentities)
        {
            var sidsWithNoMemberships = GetSidsWithoutMembership(setUserIdentities);
            // Null means every requested name was already cached, and no service call was made.
            if (sidsWithNoMemberships != null)
            {
                sidsWithNoMemberships.ForEach(info =>
                {
                    // Each returned entry goes into both caches, so later lookups by name or by
                    // Guid find it.
                    _storedMemberships.AddOrUpdate(info.Key, info.Value);
                    _userMembershipGuidToMemberships.AddOrUpdate(info.Value.UserMembershipGuid, info.Value);
                });
            }
        }

        private IDictionary<string, IUserMembership> GetUserMembershiptsFromFilledInfo(
            HashSet<string> setUserNames)
        {
            // Picks the shorter loop. If the request has at least as many names as the cache has
            // entries, it scans the cache. Otherwise it looks up each requested name, so 3 names
            // against 100 cached entries take the per-name path. The scan matches with the request
            // set's comparer and keeps cache keys. The per-name path matches with the cache's
            // comparer and keeps requested names.
            if (setUserNames.Count >= _storedMemberships.Count)
            {
                return _storedMemberships
                    .Where(sm => setUserNames.Contains(sm.Key))
                    .ToDictionary(m => m.Key, m => m.Value);
            }
            var result = new Dictionary<string, IUserMembership>();
            setUserNames.ForEach(name =>
            {
                // A null result means the name is not cached, and that name is left out of the
                // result.
                var membership = _storedMemberships.TryGetValue(name);
                if (membership != null)
                {
                    result.Add(name, membership);
                }
            });
            return result;
        }

        private IEnumerable<KeyValuePair<string, IUserMembership>>
            GetSidsWithoutMembership(IEnumerable<string> setUserNames)
        {
            // Sends only uncached names to the service; the HashSet also drops repeated names.
            var userNames = new HashSet<string>(setUserNames.Where(name => !_storedMemberships.ContainsKey(name)));
            if (!userNames.Any())
            {
                return null;
            }
            var names = _service.Get().CollectMemberships(userNames);
            return names;
        }

        private void UpdateMemberships(IEnumerable<IUserMembership> userdMemberships)
        {
            userdMemberships.ForEach(userdMembership =>
                _userMembershipGuidToMemberships.AddOrUpdate(userdMembership.UserMembershipGuid, userdMembership));
        }

        #endregion Methods
    }
}

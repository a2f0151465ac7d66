/*
 * Caches values by key, each wrapped in a CacheItem carrying its own expiration policy, taken from
 * the default policy factory unless a caller passes one. An optional second policy paces sweeps:
 * RemoveExpiredItems drops every expired item only when that sweep policy reports expired, then
 * replaces it with a fresh one, and without that factory every call sweeps. With auto-removal on,
 * AddOrUpdate, ContainsKey and TryGetValue sweep before touching the store. The threading model
 * type supplies the lock objects for the store and the sweep policy.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ellavan.UAVR.ServerLib
{
    public class DictionaryCache<TKey, TValue, TThreadingModel> : IDictionaryCache<TKey, TValue>
        where TThreadingModel : IThreadingModel, new()
    {
        private readonly ConcurrentDictionary<TKey, CacheItem<TValue>> cache;

        private readonly ICreationPolicy<IExpirationPolicy> cachePolicyFactory;

        private readonly bool deleteExpired;

        private readonly ICreationPolicy<IExpirationPolicy> deleteExpiredPolicyFactory;

        /// <summary>
        /// Volatile because RefreshExpirationPolicy replaces it under policyLockObject while
        /// IsTimeToCheckForExpiredItems null-checks it outside that lock.
        /// </summary>
        private volatile IExpirationPolicy expirationPolicy;

        private readonly ILockPolicy policyLockObject;

        public DictionaryCache(ICreationPolicy<IExpirationPolicy> policyFactory, bool autoRemoveExpiredItems,
            ICreationPolicy<IExpirationPolicy> removeExpiredItemsPolicyFactory, IEqualityComparer<TKey> comparer)
        {
            // Only the per-item factory is required; a null sweep factory is allowed and means
            // sweeping on every call.
            var policyFactory1 = policyFactory ?? throw new ArgumentNullException(nameof(policyFactory));
            deleteExpired = autoRemoveExpiredItems;
            deleteExpiredPolicyFactory = removeExpiredItemsPolicyFactory;

            var threadModel = new TThreadingModel();

            var lockPolicy = threadModel.CreateLockObject();
            cache = new ConcurrentDictionary<TKey, CacheItem<TValue>>(lockPolicy, comparer);

            cachePolicyFactory = policyFactory1;
            if (deleteExpiredPolicyFactory != null)
            {
                policyLockObject = threadModel.CreateLockObject();
                expirationPolicy = deleteExpiredPolicyFactory.Create();
            }
            else
            {
                policyLockObject = null;
                expirationPolicy = null;
            }
        }

        public bool AddOrUpdate(TKey key, TValue value)
        {
            var returnValue = AddOrUpdate(key, value, cachePolicyFactory.Create());
            return returnValue;
        }

        public bool AddOrUpdate(TKey key, TValue value, IExpirationPolicy policy)
        {
            if (policy == null)
            {
                throw new ArgumentNullException(nameof(policy));
            }

            // When a sweep is due it runs before the write, so an expired item under the same key
            // is removed before the new item is stored.
            AutoRemoveExpiredItems();
            var returnValue = cache.AddOrUpdate(key, CreateCacheItem(value, policy));
            return returnValue;
        }

        public int Count
        {
            get
            {
                // Does not sweep, so expired items not yet removed are still counted.
                var returnValue = cache.Count;
                return returnValue;
            }
        }

        public bool ContainsKey(TKey key)
        {
            AutoRemoveExpiredItems();
            return cache.ContainsKey(key);
        }

        private static CacheItem<TValue> CreateCacheItem(TValue value, IExpirationPolicy policy)
        {
            var returnValue = new CacheItem<TValue>(value, policy);
            return returnValue;
        }

        private static ICreationPolicy<IExpirationPolicy> CreateIntervalPolicyFactory(TimeSpan value)
        {
            var returnValue = new AbsoluteExpirationPolicyFactory(value);
            return returnValue;
        }

        public void RemoveExpiredItems()
        {
            // Public and usable even with auto-removal off; a new sweep policy is created only
            // after the removal pass completes.
            if (IsTimeToCheckForExpiredItems())
            {
                RemoveAllExpiredItems();
                RefreshExpirationPolicy();
            }
        }

        private void RemoveAllExpiredItems()
        {
            // Keys are gathered into a set before any removal, so the store is not changed while
            // it is being scanned.
            var expiredItems = cache.Where(x => x.Value.IsExpired).Select(x => x.Key).ToHashSet();
            expiredItems.ForEach(RemoveExpiredItem);
        }

        private bool IsTimeToCheckForExpiredItems()
        {
            // Without a sweep policy the answer is always yes, so every auto-removing call scans
            // the whole cache.
            if ((policyLockObject == null) || (expirationPolicy == null))
            {
                return true;
            }

            var expired = Utils.ExecuteWithLock(policyLockObject, () => expirationPolicy.IsExpired);

            return expired;
        }

        private void RefreshExpirationPolicy()
        {
            if ((policyLockObject != null) && (deleteExpiredPolicyFactory != null))
            {
                // Taking the same lock as the read in IsTimeToCheckForExpiredItems makes creating
                // and publishing the replacement policy one step for that reader.
                Utils.ExecuteWithLock<IExpirationPolicy>(policyLockObject, CreateExpirationPolicy);
            }
        }

        public bool TryGetValue(TKey key, out TValue value)
        {
            AutoRemoveExpiredItems();
            // The selector unwraps the stored CacheItem; expiry is not checked here, so if no
            // sweep was due an expired item still stored is returned.
            var returnValue = cache.TryGetValue(key, out value, x => x.Value);

            return returnValue;
        }

        private void AutoRemoveExpiredItems()
        {
            if (deleteExpired)
            {
                RemoveExpiredItems();
            }
        }

        private void RemoveExpiredItem(TKey key)
        {
            var result = cache.TryRemove(key);
        }

        private IExpirationPolicy CreateExpirationPolicy()
        {
            IExpirationPolicy returnValue = null;
            var policy = deleteExpiredPolicyFactory.Create();
            expirationPolicy = policy;
            returnValue = policy;
            return returnValue;
        }
    }
}

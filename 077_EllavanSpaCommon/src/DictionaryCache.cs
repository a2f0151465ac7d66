/*
 * Keeps values in a keyed store where every entry carries its own expiration policy, and removes
 * expired entries lazily. Writes, lookups and key checks first call TryRemoveExpiredItems. When
 * automatic removal is on, that call sweeps either on every access or only once a separate sweep
 * policy reports expiry, after which that policy is recreated. The threading model type parameter
 * supplies the lock objects for the store and for the sweep policy, so one class serves different
 * locking strategies. Count does not sweep, so it can include entries that have expired but not
 * yet been removed.
 */
namespace Ellavan.Spa.Common
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;

    using global::Common.Logging;

    using Ellavan.Spa.Common;

    /// <summary>
    /// Provides an implementation threads safe cache object.
    /// </summary>
    public class DictionaryCache<TKey, TValue, TThreadingModel> : IDictionaryCache<TKey, TValue>
        where TThreadingModel : IThreadingModel, new()
    {
        #region Static Fields

        private static readonly ILog logger = LogManager.GetCurrentClassLogger();

        #endregion

        #region Fields

        /// <summary>
        /// Each entry wraps its value with the policy that decides its expiry. The store is built
        /// with a lock object from the threading model and the optional key comparer.
        /// </summary>
        private readonly ConcurrentDictionary<TKey, CacheItem<TValue>> cache;

        /// <summary>
        /// Makes a fresh expiration policy for each entry added through the two-argument
        /// AddOrUpdate.
        /// </summary>
        private readonly ICreationPolicy<IExpirationPolicy> policyFactory;

        /// <summary>
        /// When false, no member sweeps on its own; only explicit RemoveExpiredItems calls remove
        /// expired entries.
        /// </summary>
        private readonly bool autoRemoveExpiredItems;

        /// <summary>
        /// Creates the policy that throttles sweeps. Null means every sweep request is carried out.
        /// </summary>
        private readonly ICreationPolicy<IExpirationPolicy> removeExpiredItemsPolicyFactory;

        /// <summary>
        /// Current throttling policy. It is replaced after each sweep and is read and written under
        /// removeExpiredItemsPolicyLock.
        /// </summary>
        private volatile IExpirationPolicy removeExpiredItemsPolicy;

        private readonly ILockPolicy removeExpiredItemsPolicyLock;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Turns the interval into an absolute-expiration factory for sweeps. With an interval of
        /// five minutes, a sweep runs only after the current five-minute policy has expired, and it
        /// is triggered by the next access.
        /// </summary>
        public DictionaryCache(ICreationPolicy<IExpirationPolicy> policyFactory, TimeSpan removeExpiredItemsInterval)
            : this(policyFactory, true, DictionaryCache<TKey, TValue, TThreadingModel>.GetDefaultExpirationPolicyFactory(removeExpiredItemsInterval), null)
        {
        }

        public DictionaryCache(
            ICreationPolicy<IExpirationPolicy> policyFactory,
            TimeSpan removeExpiredItemsInterval,
            IEqualityComparer<TKey> comparer)
            : this(policyFactory, true, DictionaryCache<TKey, TValue, TThreadingModel>.GetDefaultExpirationPolicyFactory(removeExpiredItemsInterval), comparer)
        {
        }

        /// <summary>
        /// With no sweep policy factory, each access runs a full sweep when autoRemoveExpiredItems
        /// is true.
        /// </summary>
        public DictionaryCache(ICreationPolicy<IExpirationPolicy> policyFactory, bool autoRemoveExpiredItems)
            : this(policyFactory, autoRemoveExpiredItems, null, null)
        {
        }

        public DictionaryCache(
            ICreationPolicy<IExpirationPolicy> policyFactory,
            bool autoRemoveExpiredItems,
            IEqualityComparer<TKey> comparer)
            : this(policyFactory, autoRemoveExpiredItems, null, comparer)
        {
        }

        public DictionaryCache(
            ICreationPolicy<IExpirationPolicy> policyFactory,
            bool autoRemoveExpiredItems,
            ICreationPolicy<IExpirationPolicy> removeExpiredItemsPolicyFactory,
            IEqualityComparer<TKey> comparer)
        {
            if (policyFactory == null)
            {
                throw new ArgumentNullException("policyFactory");
            }

            this.autoRemoveExpiredItems = autoRemoveExpiredItems;
            this.removeExpiredItemsPolicyFactory = removeExpiredItemsPolicyFactory;

            // One threading model instance supplies both lock objects, so the store lock and the
            // sweep policy lock come from the same strategy.
            var threadingModel = new TThreadingModel();
            var lockObj = threadingModel.CreateLockObject();
            this.cache = new ConcurrentDictionary<TKey, CacheItem<TValue>>(lockObj, comparer);
            this.policyFactory = policyFactory;

            // The first sweep policy is created here, so its clock starts at construction rather
            // than at the first access.
            if (this.removeExpiredItemsPolicyFactory != null) 
            {
                this.removeExpiredItemsPolicyLock = threadingModel.CreateLockObject();
                this.removeExpiredItemsPolicy = this.removeExpiredItemsPolicyFactory.Create();
            }
            else
            {
                // Leaving both null makes IsCleanExpiredItemsRequired return true on every call.
                this.removeExpiredItemsPolicyLock = null;
                this.removeExpiredItemsPolicy = null;
            }
        }

        #endregion

        #region IDictionaryCache Members

        public bool AddOrUpdate(TKey key, TValue value)
        {
            // A new policy is made per call, so entries added at different times expire
            // independently.
            return this.AddOrUpdate(key, value, this.policyFactory.Create());
        }

        public bool AddOrUpdate(TKey key, TValue value, IExpirationPolicy policy)
        {
            if (policy == null)
            {
                throw new ArgumentNullException("policy");
            }

            // The sweep runs before the write, so the entry written by this call is not removed by
            // this call's own sweep.
            this.TryRemoveExpiredItems();

            return this.cache.AddOrUpdate(key, DictionaryCache<TKey, TValue, TThreadingModel>.GetCacheItem(value, policy));
        }

        #endregion

        #region ICacheCollection Members

        public int Count
        {
            get
            {
                return this.cache.Count;
            }
        }
        
        #endregion

        #region ICache<TKey,TValue> Members

        public bool ContainsKey(TKey key)
        {
            this.TryRemoveExpiredItems();

            // With automatic removal off, an expired entry that has not been swept still counts as
            // present here.
            return this.cache.ContainsKey(key);
        }

        private static CacheItem<TValue> GetCacheItem(TValue value, IExpirationPolicy cachePolicy)
        {
            return new CacheItem<TValue>(value, cachePolicy);
        }

        private static ICreationPolicy<IExpirationPolicy> GetDefaultExpirationPolicyFactory(TimeSpan expirationPeriod)
        {
            return new AbsoluteExpirationPolicyFactory(expirationPeriod);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Sweeping follows the throttling policy just like the automatic path, so a call made
        /// before the sweep policy expires removes nothing.
        /// </summary>
        public void RemoveExpiredItems()
        {
            if (this.IsCleanExpiredItemsRequired()) 
            {
                this.RemoveExiredItemsCore();
                // The policy is recreated only after the sweep, so the next interval is measured
                // from the end of this sweep.
                this.UpdateRemoveExpiredItemsPolicy();
            }
        }

        private void RemoveExiredItemsCore()
        {
            // Expired keys are first collected into a set and removed in a second pass after the
            // enumeration of the store has finished.
            var expiredItemKeys = this.cache.Where(i => i.Value.IsExpired).Select(i => i.Key).ConvertToHashSet();
            
            // The joined key list is built only when there is something to report and trace
            // logging is on.
            if (expiredItemKeys.Any() && DictionaryCache<TKey, TValue, TThreadingModel>.logger.IsTraceEnabled)
            {
                var expiredItemKeysValue =
                    string.Join(",", expiredItemKeys.Select(i => i.ToString()).ToArray());
                DictionaryCache<TKey, TValue, TThreadingModel>.logger.TraceFormat(
                    CultureInfo.InvariantCulture,
                    "Try remove expired items: {0}",
                    expiredItemKeysValue);
            }

            // The results of TryRemove are ignored.
            expiredItemKeys.ForEach(i => this.cache.TryRemove(i));
        }

        private bool IsCleanExpiredItemsRequired()
        {
            // True when no throttling lock or policy exists; otherwise the policy's IsExpired is
            // read under its lock.
            return this.removeExpiredItemsPolicyLock == null || this.removeExpiredItemsPolicy == null ||
                   Utils.ExecuteWithLock(this.removeExpiredItemsPolicyLock, () => this.removeExpiredItemsPolicy.IsExpired);
        }

        private void UpdateRemoveExpiredItemsPolicy()
        {
            // Does nothing when no sweep policy factory was given, which keeps the
            // sweep-on-every-access mode.
            if (this.removeExpiredItemsPolicyLock != null && this.removeExpiredItemsPolicyFactory != null) 
            {
                Utils.ExecuteWithLock(
                    this.removeExpiredItemsPolicyLock,
                    () => this.removeExpiredItemsPolicy = this.removeExpiredItemsPolicyFactory.Create());
            }
        }

        public bool TryGetValue(TKey key, out TValue value)
        {
            this.TryRemoveExpiredItems();

            // The selector unwraps the CacheItem, so callers receive the stored value rather than
            // the wrapper.
            return this.cache.TryGetValue(key, out value, i => i.Value);
        }

        private void TryRemoveExpiredItems()
        {
            if (this.autoRemoveExpiredItems) 
            {
                this.RemoveExpiredItems();
            }
        }

        #endregion
    }
}

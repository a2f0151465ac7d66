using System;
using System.Collections.Generic;

namespace Ellavan.Spa.Common
{
    /// <summary>
    /// Represents the cache container which automatically removes expired items. An item is considered to be expired when its
    /// <see cref="IExpirationPolicy"/> created by the factory reports so.
    /// </summary>
    /// <typeparam name="T">The type of the value.</typeparam>
    public class SetCache<T, TThreadingModel> : ISetCache<T> where TThreadingModel : IThreadingModel, new()
    {
        private readonly DictionaryCache<T, T, TThreadingModel> cache;

        /// <summary>
        /// Instantiates cache container.
        /// </summary>
        /// <param name="policyFactory">Factory for creating policy instances on fly.</param>
        /// <param name="cleanInterval">The interval to monitor a collection for expired items.</param>
        public SetCache(ICreationPolicy<IExpirationPolicy> policyFactory, TimeSpan cleanInterval)
        {
            // Checked here so the error names this constructor's parameter rather than surfacing
            // from the inner cache.
            if (policyFactory == null) throw new ArgumentNullException("policyFactory");
            cache = new DictionaryCache<T, T, TThreadingModel>(policyFactory, cleanInterval);
        }

        /// <summary>
        /// The comparer decides both equality for Contains and which entry an Add replaces.
        /// </summary>
        public SetCache(ICreationPolicy<IExpirationPolicy> policyFactory, TimeSpan cleanInterval, IEqualityComparer<T> comparer)
        {
            if (policyFactory == null) throw new ArgumentNullException("policyFactory");
            cache = new DictionaryCache<T, T, TThreadingModel>(policyFactory, cleanInterval, comparer);
        }
        /// <summary>
        /// With automatic removal turned off, expired entries stay stored until the inner cache
        /// removes them by other means.
        /// </summary>
        public SetCache(ICreationPolicy<IExpirationPolicy> policyFactory, bool autoRemoveExpiredItems)
        {
            if (policyFactory == null) throw new ArgumentNullException("policyFactory");
            cache = new DictionaryCache<T, T, TThreadingModel>(policyFactory, autoRemoveExpiredItems);
        }

        public SetCache(ICreationPolicy<IExpirationPolicy> policyFactory, bool autoRemoveExpiredItems, IEqualityComparer<T> comparer)
        {
            if (policyFactory == null) throw new ArgumentNullException("policyFactory");
            cache = new DictionaryCache<T, T, TThreadingModel>(policyFactory, autoRemoveExpiredItems, comparer);
        }

        /// <summary>
        /// Adds a value to the cache using creation policy specified in the constructor.
        /// </summary>
        /// <param name="value">The cached value.</param>
        /// <returns><c>True</c> if item added otherwise <c>False</c>.</returns>
        public bool Add(T value)
        {
            // Adding an existing value goes through update, so its expiry comes from a new policy
            // produced by the factory.
            return cache.AddOrUpdate(value, value);
        }

        /// <summary>
        /// Adds a value to the cache using specified expiration policy.
        /// </summary>
        /// <param name="value">The cached value.</param>
        /// <param name="policy">Expiration policy for cached value.</param>
        /// <returns><c>True</c> if item added otherwise <c>False</c>.</returns>
        public bool Add(T value, IExpirationPolicy policy)
        {
            // The supplied policy is used instead of one from the factory, letting single values
            // expire on their own schedule.
            return cache.AddOrUpdate(value, value, policy);
        }

        /// <summary>
        /// Determines whether the specified value is cached.
        /// </summary>
        /// <param name="value">The cached value.</param>
        /// <returns><c>True</c> if item is in cache otherwise <c>False</c>.</returns>
        public bool Contains(T value)
        {
            // Whether an expired but not yet removed value counts as present depends on the inner
            // cache's ContainsKey.
            return cache.ContainsKey(value);
        }
    }
}

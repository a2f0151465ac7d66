using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Ellavan.Spa.Common.Core.Logging;
using Ellavan.Spa.Common.Data;

namespace Ellavan.Spa.Common.Core
{
    /// <summary>
    /// The events already stored at the boundary of the last collected range, so that reading
    /// the range again from that boundary skips them.
    /// </summary>
    public interface IEventCache<T>
    {
        /// <summary>
        /// False for an event the cache already holds (it is then taken out of the cache).
        /// </summary>
        bool PreprocessEvent(T target);

        void AppendRecord(T record);

        void Remove(Func<T, bool> predicate);

        void Save();
    }

    /// <summary>
    /// The event caches of each key (a site), kept under one lock.
    /// </summary>
    public interface IKeyedEventCacheManager<TKey, TEvent, TCustomEvent> : ILockPolicy, IDisposable
    {
        IEventCache<TEvent> GetEventCache(TKey key);

        IEventCache<TCustomEvent> GetNotParsedEventCache(TKey key);

        void DeleteCache(TKey key);
    }

    /// <summary>
    /// Makes the event caches: each counts the events by their description in a persistent
    /// dictionary file.
    /// </summary>
    public class EventCountCacheFactory
    {
        public IEventCache<T> Create<T>(IPersistentKeyedCollection<string, uint> tokens, IEqualityComparer<T> comparer, ILogEventFactory logEventFactory)
        {
            return new EventCountCache<T>(tokens);
        }

        private sealed class EventCountCache<T> : IEventCache<T>
        {
            private readonly IPersistentKeyedCollection<string, uint> tokens;
            private readonly List<T> items = new List<T>();

            public EventCountCache(IPersistentKeyedCollection<string, uint> tokens)
            {
                this.tokens = tokens;
            }

            public bool PreprocessEvent(T target)
            {
                var key = LogUtils.GetEventInfo(target);
                uint count;
                if (!tokens.TryGetValue(key, out count) || count == 0)
                {
                    return true;
                }
                tokens.Remove(key);
                if (count > 1)
                {
                    tokens.Add(key, count - 1);
                }
                return false;
            }

            public void AppendRecord(T record)
            {
                items.Add(record);
                Count(LogUtils.GetEventInfo(record), 1);
            }

            public void Remove(Func<T, bool> predicate)
            {
                items.RemoveAll(x => predicate(x));
                tokens.Clear();
                foreach (var item in items)
                {
                    Count(LogUtils.GetEventInfo(item), 1);
                }
            }

            public void Save()
            {
                tokens.Save();
            }

            private void Count(string key, uint add)
            {
                uint count;
                tokens.TryGetValue(key, out count);
                tokens.Remove(key);
                tokens.Add(key, count + add);
            }
        }
    }

    /// <summary>
    /// Keeps each key's event caches in files of the key's own sub-folder under the root folder,
    /// opened on first use and loaded from disk.
    /// </summary>
    public abstract class FileEventCacheManager<TKey, TEvent, TCustomEvent> : IKeyedEventCacheManager<TKey, TEvent, TCustomEvent>
        where TEvent : class
        where TCustomEvent : class
    {
        private readonly string rootPath;
        private readonly string tokensFile;
        private readonly string customTokensFile;
        private readonly DataSetAccessorFactory dataSetFactory;
        private readonly EventCountCacheFactory cacheFactory;
        private readonly ILogEventFactory logEventFactory;
        private readonly ILockPolicy lockPolicy;
        private readonly IDictionary<TKey, IPersistentKeyedCollection<string, uint>> tokens = new Dictionary<TKey, IPersistentKeyedCollection<string, uint>>();
        private readonly IDictionary<TKey, IPersistentKeyedCollection<string, uint>> customTokens = new Dictionary<TKey, IPersistentKeyedCollection<string, uint>>();
        private readonly IDictionary<TKey, IEventCache<TEvent>> caches = new Dictionary<TKey, IEventCache<TEvent>>();
        private readonly IDictionary<TKey, IEventCache<TCustomEvent>> customCaches = new Dictionary<TKey, IEventCache<TCustomEvent>>();

        protected FileEventCacheManager(string rootPath, string tokensFile, string customTokensFile, DataSetAccessorFactory dataSetFactory, EventCountCacheFactory cacheFactory, ILogEventFactory logEventFactory, ILockPolicy lockPolicy)
        {
            if (rootPath == null) throw new ArgumentNullException("rootPath");
            if (tokensFile == null) throw new ArgumentNullException("tokensFile");
            if (customTokensFile == null) throw new ArgumentNullException("customTokensFile");
            if (dataSetFactory == null) throw new ArgumentNullException("dataSetFactory");
            if (lockPolicy == null) throw new ArgumentNullException("lockPolicy");
            this.rootPath = rootPath;
            this.tokensFile = tokensFile;
            this.customTokensFile = customTokensFile;
            this.dataSetFactory = dataSetFactory;
            this.cacheFactory = cacheFactory;
            this.logEventFactory = logEventFactory;
            this.lockPolicy = lockPolicy;
        }

        public IEqualityComparer<TEvent> EventComparer { get; set; }

        public IEqualityComparer<TCustomEvent> CustomEventComparer { get; set; }

        public void Lock()
        {
            lockPolicy.Lock();
        }

        public void Unlock()
        {
            lockPolicy.Unlock();
        }

        public IEventCache<TEvent> GetEventCache(TKey key)
        {
            return GetCache(key, caches, tokens, tokensFile, EventComparer);
        }

        public IEventCache<TCustomEvent> GetNotParsedEventCache(TKey key)
        {
            return GetCache(key, customCaches, customTokens, customTokensFile, CustomEventComparer);
        }

        public void DeleteCache(TKey key)
        {
            DeleteCacheCore(key);
        }

        protected abstract string GetCacheSubFolder(TKey key);

        protected string GetCacheFolder(TKey key)
        {
            return Path.Combine(rootPath, GetCacheSubFolder(key));
        }

        protected DataSetAccessorFactory GetDataFactory()
        {
            return dataSetFactory;
        }

        /// <summary>
        /// Drops the key's caches and deletes its folder.
        /// </summary>
        protected virtual void DeleteCacheCore(TKey key)
        {
            caches.Remove(key);
            customCaches.Remove(key);
            RemoveCacheItem(key, tokens);
            RemoveCacheItem(key, customTokens);
            var folder = GetCacheFolder(key);
            if (Directory.Exists(folder))
            {
                Directory.Delete(folder, true);
            }
        }

        protected static void RemoveCacheItem<TValue>(TKey key, IDictionary<TKey, TValue> items) where TValue : IDisposable
        {
            TValue item;
            if (items.TryGetValue(key, out item))
            {
                items.Remove(key);
                item.Dispose();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                foreach (var x in tokens.Values.Concat(customTokens.Values))
                {
                    x.Dispose();
                }
                tokens.Clear();
                customTokens.Clear();
            }
        }

        private IEventCache<T> GetCache<T>(TKey key, IDictionary<TKey, IEventCache<T>> cacheItems, IDictionary<TKey, IPersistentKeyedCollection<string, uint>> tokenItems, string fileName, IEqualityComparer<T> comparer)
        {
            IEventCache<T> cache;
            if (cacheItems.TryGetValue(key, out cache))
            {
                return cache;
            }
            var file = Path.Combine(GetCacheFolder(key), fileName);
            var dictionary = new PersistentDictionary<string, uint>(new NoLockPolicy(), dataSetFactory.GetDataSet<SerializableKeyValuePair<string, uint>>(file, false), false);
            tokenItems.Add(key, dictionary);
            if (dictionary.IsExists())
            {
                PersistentCollectionHelper.TryLoad(dictionary, null, logEventFactory, fileName);
            }
            cache = cacheFactory.Create(dictionary, comparer, logEventFactory);
            cacheItems.Add(key, cache);
            return cache;
        }
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Security;

using Ellavan.SharePoint.Audit.Services.Interfaces;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Common.Core.Logging;
using Ellavan.Spa.Common.Data;
using Ellavan.Spa.Core.Logging;

namespace Ellavan.Spa.Core.Audit
{
    /// <summary>
    /// Represents cache manager for event tokens.
    /// </summary>
    internal sealed class EventCacheManager<TEvent, TCustomEvent> : FileEventCacheManager<SiteKey, TEvent, TCustomEvent>, IEventCacheManager<TEvent, TCustomEvent>, IKeyedEventCacheManager<SiteKey, TEvent, TCustomEvent>
        where TEvent : class
        where TCustomEvent : class

    {
        #region Initialization

        /// <summary>
        /// Null means the default DateTime equality is used by the range token dictionaries.
        /// </summary>
        private IEqualityComparer<DateTime> _dateTimeComparer;
        private readonly string _rangeTokensFile;
        /// <summary>
        /// One range token collection per site, opened lazily and disposed with this manager.
        /// </summary>
        private readonly IDictionary<SiteKey, IPersistentKeyedCollection<DateTime, uint>> _rangeTokens;
        
        /// <summary>
        /// Initializes a new instance of the <see cref="EventCacheManager"/> class.
        /// </summary>
        /// <param name="rootPath">The path to the root directory for cache.</param>
        /// <param name="tokensFile">File name for event token.</param>
        /// <param name="customTokensFile">File name for custom event token.</param>
        /// <param name="rangeTokensFile">File name for event time range cache.</param>
        /// <param name="dataSetFactory">The file factory instance.</param>
        /// <param name="lockPolicy">The cache lock policy.</param>
        /// <exception cref="ArgumentNullException"><paramref name="rootPath"/> is <see langword="null"/> <para>-or-</para> <paramref name="tokensFile"/> is <see langword="null"/> <para>-or-</para> <paramref name="customTokensFile"/> is <see langword="null"/> <para>-or-</para> <paramref name="rangeTokensFile"/> is <see langword="null"/> <para>-or-</para> <paramref name="dataSetFactory"/> is <see langword="null"/> <para>-or-</para> <paramref name="lockPolicy"/> is <see langword="null"/>.</exception>
        public EventCacheManager(string rootPath, string tokensFile, string customTokensFile, string rangeTokensFile, DataSetAccessorFactory dataSetFactory, ILockPolicy lockPolicy)
            : base(rootPath, tokensFile, customTokensFile, dataSetFactory, new EventCountCacheFactory(), new LogEventFactory(), lockPolicy)
        {
            _rangeTokensFile = rangeTokensFile;

            _rangeTokens = new Dictionary<SiteKey, IPersistentKeyedCollection<DateTime, uint>>();

            // Null comparers fall back to default equality; set before the first
            // GetEventRangeTokens call, since an open collection keeps the comparer it was created
            // with.
            EventComparer = null;
            CustomEventComparer = null;
            DateTimeComparer = null;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the event time comparer to use to compare cached tokens and time ranges.
        /// </summary>
        /// <value>The event time comparer to use to compare cached tokens and time ranges; <see langword="null"/> to use defaults.</value>
        public IEqualityComparer<DateTime> DateTimeComparer
        {
            get { return _dateTimeComparer; }
            set { _dateTimeComparer = value; }
        }

        #endregion

        #region Methods


        protected override string GetCacheSubFolder(SiteKey key)
        {
            if (key == null)
            {
                throw new ArgumentNullException(nameof(key));
            }

            // Each site's cache sits in a subfolder named by its id, so sites never share token
            // files.
            return key.Id.ToString();
        }


        

        protected override void DeleteCacheCore(SiteKey key)
        {
            // The in-memory range collection is dropped before the base class removes the site's
            // cache files.
            RemoveCacheItem(key, _rangeTokens);
            base.DeleteCacheCore(key);
        }

        /// <summary>
        /// Returns the cached collection for the site, creating and loading it from disk on first
        /// use; later calls return that same instance.
        /// </summary>
        public IPersistentKeyedCollection<DateTime, uint> GetEventRangeTokens(SiteKey key)
        {
            IPersistentKeyedCollection<DateTime, uint> dictionary = _rangeTokens.TryGetValue(key, null);
            if (dictionary == null)
            {
                string filePathCore = GetRangeTokensFilePath(key);
                dictionary = CreatePersistentDictionary<DateTime, uint>(GetDataFactory(), filePathCore, DateTimeComparer, false);
                // Added to the dictionary before loading, so the collection is kept and later
                // disposed even when loading fails.
                _rangeTokens.Add(key, dictionary);
                // IO, access and serialization errors are tolerated here, leaving an empty
                // collection instead of failing the caller.
                PersistentCollectionExtensions.TryLoadCollection2(dictionary, filePathCore, null, typeof(IOException), typeof(UnauthorizedAccessException), typeof(SerializationException));
            }

            // NOTE: We return the whole collection here to trim off cached values outside requested time range.
            return dictionary;
        }

        #endregion

        #region IDisposable impl

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Only managed collections are disposed, and only when disposing from code rather
                // than from a finalizer.
                _rangeTokens.ForEach(pair => Utils.SafeDisposeManagedResource(pair.Value, true));
            }
            
            base.Dispose(disposing);
        }

        #endregion

        #region Private methods

        private string GetRangeTokensFilePath(SiteKey key)
        {
            string path = GetCacheFolder(key);
            string filePath = Path.Combine(path, _rangeTokensFile);
            return filePath;
        }

        private static IPersistentKeyedCollection<TKey, TValue> CreatePersistentDictionary<TKey, TValue>(DataSetAccessorFactory factory, string filePath, IEqualityComparer<TKey> comparer, bool readOnly)
        {
            // we save the serialized collection itself; hence the inner type
            IFileDataSetAccessor<SerializableKeyValuePair<TKey, TValue>> dataSet = factory.GetDataSet<SerializableKeyValuePair<TKey, TValue>>(filePath, false);
            // NoLockPolicy is used for this dictionary, so concurrent access must be serialized by
            // the caller or the manager's own lock policy.
            PersistentDictionary<TKey, TValue> dictionary = new PersistentDictionary<TKey, TValue>(new NoLockPolicy(), dataSet, readOnly, comparer);
            return dictionary;
        }

        #endregion
    }
}

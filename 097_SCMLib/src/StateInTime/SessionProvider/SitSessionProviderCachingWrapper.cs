/*
 * Wraps another ISitSessionProvider and caches what is read from it, so repeated reads of name,
 * container id, creation time, state and the server session list go to the target only when that
 * cache is empty. Setters and mutating calls go to the target first and then reset or patch the
 * matching cache. Delete clears every cache and, when a shared map was supplied, removes this
 * session's entry from it, keyed by container id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SCMLib.StateInTime.Library.Common.Helper;
using SCMLib.StateInTime.Library.Common.Threading;

namespace SCMLib.StateInTime.SessionProvider
{
    public class SitSessionProviderCachingWrapper : ISitSessionProvider
    {
        private readonly ISitSessionProvider _target;
        /// <summary>
        /// Optional map shared with other code and keyed by container id; when it is null, Delete
        /// has no map entry to remove.
        /// </summary>
        private readonly ThreadSafeMap<String, ISitSessionProvider> _cacheMap;

        private readonly Cache<String> _nameCache;
        private readonly Cache<String> _idCache;
        private readonly Cache<DateTime> _creationTimeCache;
        private readonly Cache<StateInTimeSessionState> _stateCache;
        private readonly Cache<IList<IServerSessionProvider>> _serverSessionProvidersCache;

        public SitSessionProviderCachingWrapper(ISitSessionProvider target,
                                                ThreadSafeMap<String, ISitSessionProvider> cacheMap = null) : this()
        {
            if (target == null)
            {
                throw new ArgumentNullException("target");
            }

            _target = target;
            _cacheMap = cacheMap;
        }

        public SitSessionProviderCachingWrapper()
        {
            _nameCache = new Cache<string>();
            _stateCache = new Cache<StateInTimeSessionState>();
            _idCache = new Cache<string>();
            _creationTimeCache = new Cache<DateTime>();
            _serverSessionProvidersCache = new Cache<IList<IServerSessionProvider>>();
        }

        #region Implementation of ISitSessionProvider

        public String Name
        {
            get { return _nameCache.CacheValueIfNeededAndGet(() => _target.Name); }
        }

        public String ContainerId
        {
            get { return _idCache.CacheValueIfNeededAndGet(() => _target.ContainerId); }
        }

        public DateTime CreationTime
        {
            get { return _creationTimeCache.CacheValueIfNeededAndGet(() => _target.CreationTime); }
            set
            {
                _target.CreationTime = value;
                // The reset comes after the target accepts the value, so the next read fetches it
                // again rather than returning the value cached before the write; if the target
                // setter throws, the cache is left as it was.
                _creationTimeCache.Reset();
            }
        }

        public StateInTimeSessionState State
        {
            get { return _stateCache.CacheValueIfNeededAndGet(() => _target.State); }
            set
            {
                _target.State = value;
                _stateCache.Reset();
            }
        }

        public void Delete()
        {
            // The id is read before the target is deleted and the caches are reset, because
            // afterwards ContainerId would have to go back to the already deleted target.
            var id = ContainerId;

            _target.Delete();

            ResetCaches();

            if (_cacheMap != null)
            {
                _cacheMap.DeleteValue(id);
            }
        }

        public void DeleteServerSession(IServerSessionProvider serverSessionProvider)
        {
            // The list is made sure to be in the cache first, so the Remove below always has a
            // cached list to act on.
            var serverSessionProviders = GetOrCacheServerSessionProviders();

            _target.DeleteServerSession(serverSessionProvider);

            serverSessionProviders.Remove(serverSessionProvider); //remove from cache
        }

        public IServerSessionProvider AddServerSession(IServerSessionProvider serverSessionProvider)
        {
            var serverSessionProviders = GetOrCacheServerSessionProviders();
            var newSession = _target.AddServerSession(serverSessionProvider);

            // The instance returned by the target, not the argument, is what goes into the cached
            // list.
            serverSessionProviders.Add(newSession);

            return newSession;
        }

        public IEnumerable<IServerSessionProvider> GetServerSessionProviders()
        {
            // Returns the cached list itself, so additions and removals made later through this
            // wrapper show up in it.
            return GetOrCacheServerSessionProviders();
        }

        #endregion

        #region Overrides of Object

        public override String ToString()
        {
            return _target.ToString();
        }

        #endregion

        private IList<IServerSessionProvider> GetOrCacheServerSessionProviders()
        {
            // ToList copies the target's sequence once into a mutable list, which AddServerSession
            // and DeleteServerSession then patch in place.
            return _serverSessionProvidersCache.CacheValueIfNeededAndGet(() => _target.GetServerSessionProviders().ToList());
        }

        private void ResetCaches()
        {
            _nameCache.Reset();
            _stateCache.Reset();
            _idCache.Reset();
            _creationTimeCache.Reset();
            _serverSessionProvidersCache.Reset();
        }
    }
}

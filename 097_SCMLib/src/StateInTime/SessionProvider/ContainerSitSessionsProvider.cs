/*
 * Builds the session providers for one container, whose storage Name serves as the container id
 * and whose sub-storages each hold one session. A session is routed by its storage name. The two
 * well-known session names are obtained through the shared SessionHelper caches, keyed by
 * container name, and are wrapped with a caching layer and their own CriticalSectionLock. Any
 * other session gets a new provider on every call, synchronized through the injected context lock
 * keyed by the session storage path. Delete removes the whole container storage.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using SCMLib.StateInTime.Library.Common.Storage;
using SCMLib.StateInTime.Library.Common.ContextLock;
using SCMLib.StateInTime.Library.Common.Threading;
using SCMLib.StateInTime.Library.Common.Lock;

namespace SCMLib.StateInTime.SessionProvider
{
    public class ContainerSitSessionsProvider : IContainerSitSessionsProvider
    {
        /// <summary>
        /// Shared by every non-cached session provider built here; each provider scopes it to its
        /// own session storage Path through ContextLockWrapper.
        /// </summary>
        private readonly IContextLock<string> _contextLock;
        private readonly IStorage _containerSitSessionsStorage; 


        /// <summary>
        /// Both dependencies are required: a null for either throws ArgumentNullException before
        /// any field is assigned.
        /// </summary>
        public ContainerSitSessionsProvider(IStorage containerSitSessionsStorage, IContextLock<string> contextLock)
        {
            if(contextLock == null)
            {
                throw new ArgumentNullException("contextLock");
            }

            if(containerSitSessionsStorage == null)
            {
                throw new ArgumentNullException("containerSitSessionsStorage");
            }

            _contextLock = contextLock;
            _containerSitSessionsStorage = containerSitSessionsStorage; 
        }


        #region IContainerSitSessionsProvider implementation

        public string ContainerId
        { get { return _containerSitSessionsStorage.Name; } }

        public void Delete()
        { _containerSitSessionsStorage.Delete(); }

        /// <summary>
        /// The sub-storage is fetched by name and sent through the routing overload, so asking for
        /// a well-known session name yields the cached variant.
        /// </summary>
        public ISitSessionProvider GetSitSessionProvider(string sessionName)
        {
            var targetContainerId = ContainerId;
            return GetSitSessionProvider(targetContainerId, _containerSitSessionsStorage.GetSubStorage(sessionName)); 
        }

        /// <summary>
        /// Enumerates existing sub-storages lazily, and each is routed the same way as a single
        /// named request.
        /// </summary>
        public IEnumerable<ISitSessionProvider> GetSitSessionProviders()
        {
            return _containerSitSessionsStorage.GetExistingSubStorages().Select(GetSitSessionProvider).Cast<ISitSessionProvider>();
        }

        #endregion  // IContainerSitSessionsProvider implementation

        public override string ToString()
        { return "Container: " + ContainerId; }


        #region private methods

        /// <summary>
        /// Names are compared with ==, which is ordinal and case-sensitive, so a storage named in
        /// different casing from WellKnownSessions.Zero falls through to the non-cached provider
        /// with isIrp false.
        /// </summary>
        private ISitSessionProvider GetSitSessionProvider(string containerName, IStorage sessionStorage)
        {
            if(sessionStorage.Name == WellKnownSessions.Zero)
            {
                return GetZeroSessionSitSessionProvider(containerName, sessionStorage);
            }

            if(sessionStorage.Name == WellKnownSessions.Database)
            {
                return GetDBSessionSitSessionProvider(containerName, sessionStorage);
            }

            return GetSitSessionProvider(containerName, sessionStorage, false);
        }

        private ISitSessionProvider GetZeroSessionSitSessionProvider(string containerName, IStorage sessionStorage)
        {
            // The factory lambda hands the same ZeroSessionCache to the caching wrapper it builds.
            return SessionHelper.ZeroSessionCache.AddValueIfNeededAndGet(containerName, () => GetSitSessionProvider(containerName, sessionStorage, true, SessionHelper.ZeroSessionCache));
        }

        private ISitSessionProvider GetDBSessionSitSessionProvider(string containerName, IStorage sessionStorage)
        {
            // Same pattern as the zero session, but against DatabaseSessionCache.
            return SessionHelper.DatabaseSessionCache.AddValueIfNeededAndGet(containerName, () => GetSitSessionProvider(containerName, sessionStorage, true, SessionHelper.DatabaseSessionCache));
        }

        /// <summary>
        /// Layers from the inside out: the core provider with isIrp true, then the caching wrapper
        /// bound to the given cache, then synchronization on a new CriticalSectionLock created for
        /// this provider.
        /// </summary>
        private ISitSessionProvider GetSitSessionProvider(string containerName, IStorage sessionStorage, bool isIrp, ThreadSafeMap<string, ISitSessionProvider> cache)
        {
            return new SitSessionProviderSynchronizationWrapper(new SitSessionProviderCachingWrapper(new SitSessionProvider(containerName, sessionStorage, isIrp), cache), new CriticalSectionLock());
        }

        /// <summary>
        /// Synchronization here uses the shared context lock keyed by sessionStorage.Path, so it
        /// depends on the path and not on this wrapper instance.
        /// </summary>
        private ISitSessionProvider GetSitSessionProvider(string containerName, IStorage sessionStorage, bool isIrp)
        {
            return new SitSessionProviderSynchronizationWrapper(new SitSessionProvider(containerName, sessionStorage, isIrp), new ContextLockWrapper<string>(sessionStorage.Path, _contextLock));
        }

        /// <summary>
        /// Single-argument form so that it can be passed to Select as a method group. It always
        /// uses this container's id.
        /// </summary>
        private ISitSessionProvider GetSitSessionProvider(IStorage storage)
        {
            return GetSitSessionProvider(ContainerId, storage);
        }

        #endregion  // private methods
    }
}

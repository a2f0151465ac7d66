/*
 * Builds per-container session providers over a storage tree, where each container id maps to a
 * sub-storage of the audited system storage. Every ContainerSitSessionsProvider created here
 * shares the one context lock that was passed in. Nothing is cached, so each call creates fresh
 * provider objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SCMLib.StateInTime.Library.Common.ContextLock;
using SCMLib.StateInTime.Library.Common.Storage;


namespace SCMLib.StateInTime.SessionProvider
{
    public class AuditedSystemSitSessionsProvider : IAuditedSystemSitSessionsProvider
    {
        private readonly SCMLib.StateInTime.Library.Common.Storage.IStorage storage;

        private readonly SCMLib.StateInTime.Library.Common.ContextLock.IContextLock<string> contextLock;

        /// <summary>
        /// Goes by the id it is given, not by the sub-storages that already exist, so the provider
        /// wraps whatever GetSubStorage returns for that id.
        /// </summary>
        public SCMLib.StateInTime.SessionProvider.IContainerSitSessionsProvider GetContainerSitSessionProvider(string containerId)
        {
            return new SCMLib.StateInTime.SessionProvider.ContainerSitSessionsProvider(storage.GetSubStorage(containerId), contextLock);
        }

        /// <summary>
        /// Select is lazy, so each enumeration asks the storage for its existing sub-storages again
        /// and builds new providers. Cast only converts each item to the interface type.
        /// </summary>
        public System.Collections.Generic.IEnumerable<SCMLib.StateInTime.SessionProvider.IContainerSitSessionsProvider> GetContainerSitSessionProviders()
        {
            return System.Linq.Enumerable.Cast<SCMLib.StateInTime.SessionProvider.IContainerSitSessionsProvider>(System.Linq.Enumerable.Select<SCMLib.StateInTime.Library.Common.Storage.IStorage, SCMLib.StateInTime.SessionProvider.ContainerSitSessionsProvider>(storage.GetExistingSubStorages(), (SCMLib.StateInTime.Library.Common.Storage.IStorage subStorage) => new SCMLib.StateInTime.SessionProvider.ContainerSitSessionsProvider(subStorage, contextLock)));
        }

        /// <summary>
        /// Both arguments must be non-null; contextLock is checked first, so when both are null the
        /// exception comes from that check.
        /// </summary>
        public AuditedSystemSitSessionsProvider(SCMLib.StateInTime.Library.Common.Storage.IStorage auditedSystemSitSessionStorage, SCMLib.StateInTime.Library.Common.ContextLock.IContextLock<string> contextLock)
        {
            if (contextLock == null)
            {
                throw new System.ArgumentNullException(af.xh(-1182936923));
            }
            if (auditedSystemSitSessionStorage == null)
            {
                throw new System.ArgumentNullException(af.xh(-1182936912));
            }
            this.contextLock = contextLock;
            storage = auditedSystemSitSessionStorage;
        }
    }
}

/*
 * Records, for each container id, the server session providers that are in use, guarded by one
 * lock. SetUsingFiles registers a container once and throws InvalidOperationException if it is
 * already present. ClearUsingFiles removes the container and throws if it is absent, so calls to
 * the two must be paired. GetUsingFiles returns an empty sequence for a container that is unknown.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SCMLib.StateInTime.SessionProvider;


namespace SCMLib.StateInTime.ProviderManager
{
    public class UsingServerSessions
    {
        private readonly object syncRoot;

        private readonly System.Collections.Generic.IDictionary<string, System.Collections.Generic.IEnumerable<SCMLib.StateInTime.SessionProvider.IServerSessionProvider>> usingFilesByContainer;

        public UsingServerSessions()
        {
            syncRoot = new object();
            usingFilesByContainer = new System.Collections.Generic.Dictionary<string, System.Collections.Generic.IEnumerable<SCMLib.StateInTime.SessionProvider.IServerSessionProvider>>();
        }

        /// <summary>
        /// Returns the stored sequence itself, so the caller enumerates it after the lock has been
        /// released.
        /// </summary>
        public System.Collections.Generic.IEnumerable<SCMLib.StateInTime.SessionProvider.IServerSessionProvider> GetUsingFiles(string containerId)
        {
            lock (syncRoot)
            {
                if (!usingFilesByContainer.ContainsKey(containerId))
                {
                    return System.Linq.Enumerable.Empty<SCMLib.StateInTime.SessionProvider.IServerSessionProvider>();
                }
                return usingFilesByContainer[containerId];
            }
        }

        /// <summary>
        /// Registering a second time without clearing first throws instead of overwriting the
        /// existing entry.
        /// </summary>
        public void SetUsingFiles(string containerId, System.Collections.Generic.IEnumerable<SCMLib.StateInTime.SessionProvider.IServerSessionProvider> usingFiles)
        {
            lock (syncRoot)
            {
                if (usingFilesByContainer.ContainsKey(containerId))
                {
                    throw new System.InvalidOperationException();
                }
                usingFilesByContainer.Add(containerId, usingFiles);
            }
        }

        public void ClearUsingFiles(string containerId)
        {
            lock (syncRoot)
            {
                if (!usingFilesByContainer.ContainsKey(containerId))
                {
                    throw new System.InvalidOperationException();
                }
                usingFilesByContainer.Remove(containerId);
            }
        }
    }
}

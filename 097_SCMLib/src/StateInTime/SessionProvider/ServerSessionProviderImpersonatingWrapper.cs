/*
 * Wraps another server session provider and forwards properties, Delete, ToString and snapshot
 * streams unchanged. It changes only the snapshot readers: each one gets a FileOpenWrapper that
 * runs the reader's file-open action inside an impersonation context. The base provider's streams
 * are returned exactly as it produces them.
 */
using System;
using System.Collections.Generic;
using SCMLib.Impersonation;

namespace SCMLib.StateInTime.SessionProvider
{
    internal class ServerSessionProviderImpersonatingWrapper : IServerSessionProvider
    {
        private readonly IServerSessionProvider _baseProvider;

        private readonly IImpersonationContextProvider _impersonationContextProvider;

        /// <summary>
        /// Both dependencies are required; a null for either throws ArgumentNullException.
        /// </summary>
        public ServerSessionProviderImpersonatingWrapper(IServerSessionProvider baseProvider, IImpersonationContextProvider impersonationContextProvider)
        {
            if (baseProvider == null)
            {
                throw new ArgumentNullException(@"baseProvider");
            }

            if (impersonationContextProvider == null)
            {
                throw new ArgumentNullException(@"impersonationContextProvider");
            }

            _baseProvider = baseProvider;

            _impersonationContextProvider = impersonationContextProvider;
        }

        public string ItemName => _baseProvider.ItemName;
        public string ItemType => _baseProvider.ItemType;
        public string ServerName => _baseProvider.ServerName;
        public string ContainerId => _baseProvider.ContainerId;

        public DateTime SessionEndTime => _baseProvider.SessionEndTime;

        public void Delete() => _baseProvider.Delete();

        public override string ToString() => _baseProvider.ToString();

        public System.Collections.Generic.IEnumerable<SystemSnapshotFileStream> GetSystemSnapshotFileStreams()
        {
            return _baseProvider.GetSystemSnapshotFileStreams();
        }

        public System.Collections.Generic.IEnumerable<ItemServerSnapshotReader> GetSystemSnapshotReaders()
        {
            // Lazy: the base enumeration does not start until the first MoveNext. Each reader gets
            // its own delegate, and every delegate captures the same context provider.
            foreach (var systemSnapshotReader in _baseProvider.GetSystemSnapshotReaders())
            {
                systemSnapshotReader.FileOpenWrapper = GenerateFileOpenAction(_impersonationContextProvider);

                yield return systemSnapshotReader;
            }
        }

        /// <summary>
        /// The returned delegate rejects a null action, obtains a context, runs the action, and
        /// disposes the context through using even if the action throws.
        /// </summary>
        private static Action<Action> GenerateFileOpenAction(IImpersonationContextProvider impersonationContextProvider)
        {
            return (action) =>
            {
                if (action == null)
                {
                    throw new ArgumentNullException(@"action");
                }

                using (impersonationContextProvider.GetImpersonationContext())
                {
                    action();
                }
            };
        }
    }
}

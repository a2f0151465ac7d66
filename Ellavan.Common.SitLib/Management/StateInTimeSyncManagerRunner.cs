using System;
using System.Diagnostics;
using System.Threading;
using Ellavan.AuditCore;
using Ellavan.Common.SitLib.Management.Snapshot;
using Ellavan.Common.SitLib.Management.Utils;

namespace Ellavan.Common.SitLib.Management
{
    /// <summary>
    /// Copies the sessions that SIT runs left in storage into each collection's database, oldest
    /// first; a copied session leaves the storage. A collection that fails is reported to the
    /// health log and the others go on.
    /// </summary>
    public sealed class StateInTimeSyncManagerRunner
    {
        private readonly IConfigServer configServer;
        private readonly string collectorGuid;
        private readonly IStorageSessionHandler storageSnapshotHandler;
        private readonly Func<SitCollection, IDatabaseSessionHandler> databaseSessionHandlerFactory;
        private readonly CancellationToken cancellationToken;

        public StateInTimeSyncManagerRunner(IConfigServer configServer, string collectorGuid, IStorageSessionHandler storageSnapshotHandler,
            Func<SitCollection, IDatabaseSessionHandler> databaseSessionHandlerFactory, CancellationToken cancellationToken)
        {
            this.configServer = configServer;
            this.collectorGuid = collectorGuid;
            this.storageSnapshotHandler = storageSnapshotHandler;
            this.databaseSessionHandlerFactory = databaseSessionHandlerFactory;
            this.cancellationToken = cancellationToken;
        }

        public void Start()
        {
            foreach (SitCollection collection in SitCollections.Get(configServer, collectorGuid))
            {
                cancellationToken.ThrowIfCancellationRequested();
                try
                {
                    IDatabaseSessionHandler database = null;
                    foreach (SitSession session in storageSnapshotHandler.GetSessions(collection))
                    {
                        cancellationToken.ThrowIfCancellationRequested();
                        database = database ?? databaseSessionHandlerFactory(collection);
                        database.SaveSession(session);
                        storageSnapshotHandler.RemoveSession(session);
                        VerboseTracer.Log($"Session {session.Name} of {collection.Name} synchronized");
                    }
                }
                catch (OperationCanceledException)
                {
                    throw;
                }
                catch (Exception e)
                {
                    Trace.TraceError($"Synchronizing the sessions of {collection.Name} ({collection.Id}) failed: {e}");
                    HealthLogTracer.Trace(collection.Id.ToString(), collection.Name, HealthLogTracer.ErrorCode.SyncFailed, e.Message);
                }
            }
        }
    }
}

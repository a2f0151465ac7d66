using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Ellavan.AuditCore;
using Ellavan.Common.SitLib.Management.Database;
using Ellavan.Common.SitLib.Management.Snapshot;
using Ellavan.Common.SitLib.Management.Utils;

namespace Ellavan.Common.SitLib.Management
{
    /// <summary>
    /// Makes the requested State/ZeroState sessions of one collection or of all, each under the
    /// locks the caller names for it, and stores them through the collection's database handler.
    /// Status holds per collection (the id as given, else the collection's id) each session kind
    /// and whether it failed.
    /// </summary>
    public sealed class StateInTimeSessionManager
    {
        private readonly IConfigServer configServer;
        private readonly string collectorGuid;
        private readonly IStorageSessionHandler storage;
        private readonly Func<SitCollection, IDatabaseSessionHandler> databaseSessionHandlerFactory;
        private readonly Func<SitCollection, SessionType, IEnumerable<string>> lockNamesFactory;
        private readonly CancellationToken cancellationToken;

        public StateInTimeSessionManager(IConfigServer configServer, string collectorGuid, IStorageSessionHandler storage,
            Func<SitCollection, IDatabaseSessionHandler> databaseSessionHandlerFactory,
            Func<SitCollection, SessionType, IEnumerable<string>> lockNamesFactory, CancellationToken cancellationToken)
        {
            this.configServer = configServer;
            this.collectorGuid = collectorGuid;
            this.storage = storage;
            this.databaseSessionHandlerFactory = databaseSessionHandlerFactory;
            this.lockNamesFactory = lockNamesFactory;
            this.cancellationToken = cancellationToken;
        }

        public Dictionary<string, Dictionary<string, bool>> Status { get; } = new Dictionary<string, Dictionary<string, bool>>(StringComparer.OrdinalIgnoreCase);

        public void Start(SessionType sessionType, string id)
        {
            Guid? target = id == null ? (Guid?)null : Guid.Parse(id);
            foreach (SitCollection collection in SitCollections.Get(configServer, collectorGuid).Where(c => target == null || c.Id == target))
            {
                var statuses = new Dictionary<string, bool>();
                Status[id ?? collection.Id.ToString()] = statuses;
                foreach (SessionType type in new[] { SessionType.State, SessionType.ZeroState }.Where(t => (sessionType & t) != 0))
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    var locks = new List<SitMutex>();
                    try
                    {
                        foreach (string name in lockNamesFactory(collection, type))
                            locks.Add(SitMutex.Lock(name, cancellationToken));
                        SitSession session = storage.GetStateSession(collection, type);
                        databaseSessionHandlerFactory(collection).SaveSession(session);
                        statuses[type.ToString()] = false;
                        VerboseTracer.Log($"{type} session of {collection.Name} made");
                    }
                    catch (OperationCanceledException)
                    {
                        throw;
                    }
                    catch (Exception e)
                    {
                        statuses[type.ToString()] = true;
                        Trace.TraceError($"The {type} session of {collection.Name} ({collection.Id}) failed: {e}");
                        HealthLogTracer.Trace(collection.Id.ToString(), collection.Name, HealthLogTracer.ErrorCode.SessionFailed, e.Message);
                    }
                    finally
                    {
                        locks.ForEach(l => l.Dispose());
                    }
                }
            }
        }
    }
}

using System;
using System.Collections.Generic;
using System.ServiceModel;
using Ellavan.SQLA.Common.ErrorReporting.Common;
using Ellavan.SQLA.Common.Services.DataClassification;
using Ellavan.SQLA.Common.Services.Interfaces;
using Ellavan.SQLA.Common.Services.Interfaces;

namespace Ellavan.SQLA.DataClassification
{
    /// <summary>
    /// Keeps, per managed object, the servers and settings the collectors hand over for data
    /// classification and the problems found for them; an event tells of each collect started.
    /// The classification itself (reading the servers' columns and patching the receiver the
    /// settings name) was not shipped: the requests are kept, and no problem is found.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public sealed class DataClassificationProcessor : IDataClassificationService
    {
        private readonly IEventListener eventListener;
        private readonly Dictionary<string, List<ServerInfo>> servers = new Dictionary<string, List<ServerInfo>>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, List<StatusInfo>> statuses = new Dictionary<string, List<StatusInfo>>(StringComparer.OrdinalIgnoreCase);
        private volatile bool stopped;

        public DataClassificationProcessor(IEventListener eventListener)
        {
            this.eventListener = eventListener;
        }

        public void StartCollect(string moId, List<ServerInfo> moServers, DataClassificationConfiguration configuration)
        {
            if (stopped)
                throw new InvalidOperationException("Data classification is stopped.");
            lock (servers)
            {
                servers[moId] = moServers ?? new List<ServerInfo>();
                if (!statuses.ContainsKey(moId))
                    statuses[moId] = new List<StatusInfo>();
            }
            eventListener?.WriteEvent(new Event
            {
                Type = 0,
                LorveraEventId = LorveraEventId.DataClassification,
                ManagedObject = moId,
                Parameters = new[] { (moServers?.Count ?? 0).ToString() }
            });
        }

        public List<StatusInfo> GetStatus(string moId, TimeSpan delay)
        {
            lock (servers)
                return statuses.TryGetValue(moId, out var found) ? new List<StatusInfo>(found) : new List<StatusInfo>();
        }

        public void RemoveMo(string moId)
        {
            lock (servers)
            {
                servers.Remove(moId);
                statuses.Remove(moId);
            }
        }

        public IList<ServerInfo> GetServers(string moId)
        {
            lock (servers)
                return servers.TryGetValue(moId, out var found) ? found : new List<ServerInfo>();
        }

        public void Stop(TimeSpan timeout)
        {
            stopped = true;
        }
    }
}

/*
 * Counts bulk clients per BulkStateContext, under one lock object. The first client added for a
 * context runs that client's bulk start, and removing the last client runs the end step through
 * that client. The dictionary and its lists are read and changed only inside the lock.
 */
using System;
using System.Collections.Generic;

using SCMLib.StateInTime.Library.Common.Configuration;
using SCMLib.StateInTime.Library.EllavanLogging;

namespace SCMLib.StaticReports
{
    public class BulkStateManagerProvider : IBulkStateManagerProvider
    {
        private readonly object _syncObjectAccess;
        private readonly ITraceLogger _logger;
        private readonly IDictionary<BulkStateContext, IList<BulkInitiator>> _bulkStateClients;

        public BulkStateManagerProvider(ITraceLogger trace)
        {
            if (trace == null)
                throw new ArgumentNullException("trace");

            _logger = trace;
            _syncObjectAccess = new object();
            _bulkStateClients = new Dictionary<BulkStateContext, IList<BulkInitiator>>();
        }

        public IBulkInitiator GetBulkInitiator(IReportingSettings reportingSettings)
        {
            // Each call creates a new initiator, which is not registered until its
            // InitBulkOperation runs.
            var user = new BulkInitiator(reportingSettings, this, _logger);
            return user;
        }

        public void AddBulkStateClient(BulkInitiator client, BulkStateContext context)
        {
            lock (_syncObjectAccess)
            {
                // The start step runs before the key is added, so if it throws, no entry is
                // recorded and the next add tries again.
                if (!_bulkStateClients.ContainsKey(context))
                {
                    client.ExecuteInitBulkOperation();
                    _bulkStateClients.Add(context, new List<BulkInitiator>());
                }
                // Adding the same client twice is ignored, so one Dispose undoes any number of
                // InitBulkOperation calls on that client.
                if (!_bulkStateClients[context].Contains(client))
                    _bulkStateClients[context].Add(client);
            }
        }

        public void RemoveBulkStateClient(BulkInitiator client, BulkStateContext context)
        {
            lock (_syncObjectAccess)
            {
                // Unknown contexts and clients that are not registered are ignored.
                if (_bulkStateClients.ContainsKey(context))
                {
                    if (_bulkStateClients[context].Contains(client))
                    {
                        _bulkStateClients[context].Remove(client);
                        // The entry is removed before the end step runs, so even if
                        // ExecuteEndBulkOperation throws, the next add for this context starts a
                        // new bulk operation.
                        if (_bulkStateClients[context].Count <= 0)
                        {
                            _bulkStateClients.Remove(context);
                            client.ExecuteEndBulkOperation();
                        }
                    }
                }
            }
        }
    }
}

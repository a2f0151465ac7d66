/*
 * Serves per-item usage-statistics collection keyed by a Guid: start, poll for a finished result,
 * or cancel. Each operation fetches the item's collector from a lazy cache that, on first use of
 * an id, asks the serving host's parameters for a collector factory, so a first call for an id
 * must run inside a WCF operation. A ping that only writes traces is also offered.
 */
namespace Ellavan.Spa.Services
{
    using System;
   using System.Collections.Generic;
   using global::Common.Logging;
   using Interfaces;
   using Ellavan.Spa.Sit.CollectUsageStatistics;

    public class StatisticsCollectorService : IStatisticsCollectorService, IPingService
    {
        private static readonly ILog log = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// One collector per item id, created on first request and kept for this instance's
        /// lifetime; the shown code never removes entries, even after cancel.
        /// </summary>
        private readonly Dictionary<Guid, IStatisticsCollector> statisticsCollectors;

        public StatisticsCollectorService()
        {
            this.statisticsCollectors = new Dictionary<Guid, IStatisticsCollector>();
        }

        public void StartCollect(Guid itemId)
        {
            this.LogTrace("Starting collection of usage statistics for item ");

            IStatisticsCollector statisticsCollector = this.GetItemCollector(itemId);
            statisticsCollector.StartCollect();
        }

        /// <summary>
        /// Result is filled only when the collector reports finished; otherwise it stays null and
        /// false is returned, so callers poll until true. An id with no earlier StartCollect still
        /// gets a collector created here.
        /// </summary>
        public bool TryGetCollectedStatistics(Guid itemId, out SPAUsageStatistics result)
        {
            this.LogTrace("Getting collected statistics for item ");

            result = null;

            IStatisticsCollector statisticsCollector = this.GetItemCollector(itemId);

            if (statisticsCollector.IsCollectFinished())
            {
                result = statisticsCollector.GetCollectedStatistics();
                return true;
            }

            return false;
        }

        public void CancelCollect(Guid itemId)
        {
            this.LogTrace("Cancelling collecting usage statistics for item ");
            IStatisticsCollector statisticsCollector = this.GetItemCollector(itemId);
            statisticsCollector.CancelCollect();
        }

        private void LogTrace(string message)
        {
            log.Trace("[StatisticsCollector] " + message);
        }

        public void Ping()
        {
            this.LogTrace("Ping method called");
            this.LogTrace("Ping method finished");
        }

      private IStatisticsCollector GetItemCollector(Guid itemId)
        {
            if (this.statisticsCollectors.ContainsKey(itemId))
            {
                return this.statisticsCollectors[itemId];
            }
            // Reads OperationContext.Current, so creating a collector depends on being inside a
            // WCF call.
            IStatisticsCollector statisticsCollector = SpaService.CustomServiceHostBase.GetParameters(System.ServiceModel.OperationContext.Current, true).StatisticsCollectorFactory.Create(itemId);
            this.statisticsCollectors.Add(itemId, statisticsCollector);
            return statisticsCollector;
        }
    }
}

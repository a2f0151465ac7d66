using System;
using System.Linq;
using CancellationToken = System.Threading.CancellationToken;
using CancellationTokenSource = System.Threading.CancellationTokenSource;
using Task = System.Threading.Tasks.Task;
using System.Threading.Tasks;
using Common.Logging;
using Ellavan.SharePoint.Audit.Services.Interfaces;
using Ellavan.Spa.Common;
using Ellavan.Spa.Core.Configurations;
using ServiceHelper = Ellavan.Spa.Core.Services.ServiceHelper;

namespace Ellavan.Spa.Sit.CollectUsageStatistics
{
    /// <summary>
    /// Collects an item's usage statistics in the background from the agent's data service: the
    /// number of its site collections, their storage and the SharePoint build. A failed run
    /// finishes with the figures unknown.
    /// </summary>
    public class StatisticsCollector : IStatisticsCollector
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(StatisticsCollector));
        private readonly IManagedObjectConfiguration _configuration;
        private readonly Guid _itemId;
        private CancellationTokenSource _cancellation;
        private Task<SPAUsageStatistics> _collect;

        public StatisticsCollector(IManagedObjectConfiguration configuration, Guid itemId)
        {
            _configuration = configuration;
            _itemId = itemId;
        }

        public void StartCollect()
        {
            if (_collect != null && !_collect.IsCompleted)
            {
                return;
            }
            _cancellation = new CancellationTokenSource();
            CancellationToken token = _cancellation.Token;
            _collect = Task.Run(() => Collect(token));
        }

        public bool IsCollectFinished()
        {
            return _collect != null && _collect.IsCompleted;
        }

        public SPAUsageStatistics GetCollectedStatistics()
        {
            return _collect.IsCanceled ? new SPAUsageStatistics { ItemId = _itemId.ToString() } : _collect.Result;
        }

        public void CancelCollect()
        {
            _cancellation?.Cancel();
        }

        private SPAUsageStatistics Collect(CancellationToken token)
        {
            var statistics = new SPAUsageStatistics { ItemId = _itemId.ToString() };
            try
            {
                using (CustomResourceWrapper<ISharePointDataService> wrapper = ServiceHelper.GetSharePointServiceProvider(_configuration).GetDataService())
                {
                    ISharePointDataService service = wrapper.Get();
                    long count = 0, storage = 0;
                    foreach (var webApp in service.GetWebApplications(service.GetFarm().Id))
                    {
                        token.ThrowIfCancellationRequested();
                        foreach (var site in service.GetSites(webApp.Id))
                        {
                            count++;
                            storage += site.StorageUsage;
                        }
                    }
                    statistics.SiteCollectionsCount = count;
                    statistics.StorageUsage = storage;
                    statistics.SharePointVersion = service.GetSharePointBuildVersion()?.ToString();
                }
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Logger.Error("Cannot collect the usage statistics.", ex);
            }
            return statistics;
        }
    }
}

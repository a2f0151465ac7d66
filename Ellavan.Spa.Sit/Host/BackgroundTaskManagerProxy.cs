using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Common.Logging;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Common.Core.Configurations.Nodes;
using Ellavan.Spa.Common.Core.License;
using Ellavan.Spa.Common.Core.Logging;
using Ellavan.Spa.Common.Data;
using Ellavan.Spa.Core.Configurations;
using Ellavan.Spa.Services.Interfaces;
using Ellavan.Spa.Services.Interfaces.StateInTime;
using Ellavan.Vma.Common.Configurations.Host;
using AgentSitConfiguration = Ellavan.SharePoint.Audit.Services.Interfaces.StateInTime.Configuration.SitConfiguration;

// The SPA host's state-in-time side (001): it starts the state-in-time collection of the items
// through each item's IStateInTimeService. Written from the host's calls.

namespace Ellavan.Spa.Sit.Host
{
    /// <summary>
    /// What the host hands to its state-in-time side.
    /// </summary>
    public interface IInitializationData
    {
        string AuditedSystemId { get; }

        TimeSpan ThrottlingPeriod { get; }

        ILicenseManager LicenseManager { get; }

        IProductInfo ProductInfo { get; }

        IStateInTimeLogEventFactory StateInTimeLogEventFactory { get; }

        IDataSetWriter<LogEventInfo> LogWriter { get; set; }

        IConfigurationNodesHolder ConfigurationsNodeHolder { get; }

        IHostConfigurationManager<HostItemKey, SpaServiceConfiguration> HostConfigurationManager { get; }

        IContextCreationPolicy<CustomResourceWrapper<IStateInTimeService>, HostItemKey> StateInTimeServiceFactory { get; }

        IContextCreationPolicy<CustomResourceWrapper<IStatisticsCollectorService>, HostItemKey> StatisticsCollectorServiceFactory { get; }
    }

    /// <summary>
    /// The host's state-in-time tasks: a forced collection of one container's item (or all of
    /// them, or all containers), and the collection of the items whose last one failed.
    /// </summary>
    public sealed class BackgroundTaskManagerProxy : Ellavan.Spa.Common.Core.Tasks.IBackgroundTaskManager, IDisposable
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(BackgroundTaskManagerProxy));
        private readonly ICreationPolicy<IInitializationData> initializationData;
        private readonly CancellationToken cancellationToken;
        private readonly ConcurrentSet<HostItemKey> failedItems = new ConcurrentSet<HostItemKey>();
        private volatile bool started;

        public BackgroundTaskManagerProxy(ICreationPolicy<IInitializationData> initializationData, CancellationToken cancellationToken)
        {
            if (initializationData == null) throw new ArgumentNullException("initializationData");
            this.initializationData = initializationData;
            this.cancellationToken = cancellationToken;
        }

        public void Start()
        {
            started = true;
        }

        public void Stop(TimeSpan timeout)
        {
            started = false;
        }

        /// <summary>
        /// Starts the collection of the container's item (its value or id); a null item means
        /// every item of the container, a null container every item of the host.
        /// </summary>
        public void CollectSit(string containerId, string item)
        {
            IInitializationData data = initializationData.Create();
            IEnumerable<HostItemKey> keys = data.HostConfigurationManager.GetItems()
                .Select(x => x.Key)
                .Where(key => containerId == null || string.Equals(key.ContainerId, containerId, StringComparison.OrdinalIgnoreCase))
                .Where(key => item == null || string.Equals(key.ItemValue, item, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(key.ItemId, item, StringComparison.OrdinalIgnoreCase))
                .ToList();
            if (!keys.Any())
            {
                Logger.WarnFormat(CultureInfo.InvariantCulture, "No item to collect for container {0}, item {1}", containerId, item);
            }
            foreach (HostItemKey key in keys)
            {
                Collect(data, key);
            }
        }

        /// <summary>
        /// The items of the container whose last collection did not start are started again.
        /// </summary>
        public void CollectFailedItems(Guid containerId)
        {
            IInitializationData data = initializationData.Create();
            foreach (HostItemKey key in failedItems.Where(key => string.Equals(key.ContainerId, containerId.ToString(), StringComparison.OrdinalIgnoreCase)).ToList())
            {
                Collect(data, key);
            }
        }

        public void ClearCaches()
        {
            foreach (HostItemKey key in failedItems.ToList())
            {
                failedItems.Remove(key);
            }
        }

        public void Dispose()
        {
            started = false;
        }

        private void Collect(IInitializationData data, HostItemKey key)
        {
            cancellationToken.ThrowIfCancellationRequested();
            try
            {
                using (CustomResourceWrapper<IStateInTimeService> service = data.StateInTimeServiceFactory.Create(key))
                {
                    bool accepted = service.Get().StartCollect(GetConfiguration());
                    Logger.InfoFormat(CultureInfo.InvariantCulture, "State-in-time collection of {0} {1}", key, accepted ? "started" : "was refused");
                    if (accepted)
                        failedItems.Remove(key);
                    else
                        failedItems.Add(key);
                }
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                failedItems.Add(key);
                Logger.Error(string.Format(CultureInfo.InvariantCulture, "State-in-time collection of {0} failed", key), ex);
                if (data.LogWriter != null && data.StateInTimeLogEventFactory != null)
                {
                    data.LogWriter.AppendRecord(data.StateInTimeLogEventFactory.GetCommonError(ex.Message));
                }
            }
        }

        /// <summary>
        /// The agent's default state-in-time settings.
        /// </summary>
        private static SitConfiguration GetConfiguration()
        {
            AgentSitConfiguration defaults = AgentSitConfiguration.Default;
            return new SitConfiguration
            {
                AllFarm = defaults.AllFarm,
                CollectListItems = defaults.CollectListItems,
                CollectShareByLinkObjects = defaults.CollectSharingByLink,
                ListItemQueryRowLimit = (int)defaults.RowLimit,
                ThreadCount = 1
            };
        }
    }
}


namespace Ellavan.Spa.Sit.Config
{
    /// <summary>
    /// The holder of the configuration nodes the state-in-time side reads.
    /// </summary>
    public static class ConfigurationProviderFactory
    {
        public static IConfigurationNodesHolder GetConfigurationNodesHolder(ILog log, ILockPolicy lockPolicy)
        {
            return new Ellavan.Spa.Common.Sit.Config.Provider.ConfigurationNodesHolder(log, lockPolicy);
        }
    }
}

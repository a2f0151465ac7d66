using System;
using System.IO;
using System.Linq;
using Ellavan.Common.DataPathResolver;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core.Configurations.Nodes;
using Ellavan.Spa.Common.Core.Health;
using Ellavan.Spa.Common.Core.HostHealth;
using Ellavan.Spa.Core.Configurations;
using Ellavan.Spa.Core.Configurations.Interfaces.Nodes.AuditedSystems;
using Ellavan.Spa.Core.Logging;
using Ellavan.Spa.Services.SpaServiceHost.Tasks;
using Ellavan.Vma.Common.Configurations.Host;
using Security.Tests.SpaCoreCommonConfigurations;
using Xunit;

namespace Security.Tests.SpaServiceHost
{
    [Collection("AuditCore store")]
    public class SynchronizationTests : SpaStore
    {
        private readonly System.Collections.Generic.List<Ellavan.Spa.Common.Core.Logging.LogEventInfo> Events = new System.Collections.Generic.List<Ellavan.Spa.Common.Core.Logging.LogEventInfo>();
        private sealed class FolderResolver : IDataPathResolver
        {
            private readonly string folder;

            public FolderResolver(string folder) { this.folder = folder; }

            public string GetBaseDataPath() => folder;

            public string ResolveDataPath(string pathToResolve) => Path.Combine(folder, pathToResolve);
        }

        private HostConfigurationSynchronizer Synchronizer(IHostConfigurationManager<HostItemKey, SpaServiceConfiguration> hostConfiguration, ConfigurationManager configurations)
        {
            var health = new HostHealthDataProviderFactory(new MonitorResourceLock());
            var healthStorage = health.GetDefaultStorageAccessor(Path.Combine(Dir, "HostHealth.xml"));
            healthStorage.Set(new HostHealthData(HealthData.GetCurrentVersion()));
            return new HostConfigurationSynchronizer(
                hostConfiguration,
                configurations,
                new ConfigServerAccountCache(new AccountsCacheNode(Server), new MonitorResourceLock()),
                new ConfigurationRootNode2(new RootNode(Server).GetConfigurationNode(), true),
                new HostLogEventFactory(),
                key => health.CreateItem(healthStorage, new ResourceWrapper<Ellavan.Spa.Common.Data.IDataSetWriter<Ellavan.Spa.Common.Core.Logging.LogEventInfo>>(new Ellavan.Spa.Common.Core.Logging.LogEventsCollection(Events), false), key.ContainerId, key.ItemId),
                new FolderResolver(Path.Combine(Dir, "data")),
                new string[0],
                CancellationToken.None);
        }

        /// <summary>
        /// The store's scope item is to be added and the host's item the store no longer has is to be
        /// removed; both steps name or remove the item's Windows service through the SCM (advapi32),
        /// which Mono has not: each stops there, is logged to the item's health and counts as failed.
        /// </summary>
        [Fact]
        public void SynchronizationAddsTheStoresItemsAndRemovesTheOthersAsFarAsTheServiceManager()
        {
            Store();
            var hostConfiguration = HostConfigurationManagerFactory.Create(Path.Combine(Dir, "Ellavan.Host.map"), new MonitorResourceLock());
            hostConfiguration.Create();
            var gone = new SpaServiceConfiguration(new HostItemKey { ContainerId = "farm1", ItemId = "item0", ItemValue = "http://old.example" })
            {
                FolderName = "old",
                ServiceName = "SpaService_old.example"
            };
            hostConfiguration.TryAddItem(gone.Key, gone);

            var synchronizer = Synchronizer(hostConfiguration, new ConfigurationManager(Path.Combine(Dir, "config")));
            synchronizer.Synchronize();

            Assert.Equal(new[] { "item0", "item1" }, synchronizer.FailedItems.Select(key => key.ItemId).OrderBy(id => id));
            Assert.Equal(Url, synchronizer.FailedItems.Single(key => key.ItemId == "item1").ItemValue);
            Assert.Empty(synchronizer.AddedItems.Concat(synchronizer.RemovedItems));
            Assert.Equal(2, Events.Count(e => e.Parameters.Any(p => p.Contains("advapi32"))));
            Assert.Equal("item0", Assert.Single(hostConfiguration.GetItems()).Key.ItemId);
        }
    }
}

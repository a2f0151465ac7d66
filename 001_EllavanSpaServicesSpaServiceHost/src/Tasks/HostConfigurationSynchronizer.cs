/*
 * Reconciles the services installed on this host with the managed objects in the configuration
 * tree by supplying the item-level steps to the generic base synchronizer. GetCurrentItems reads
 * the configuration side from the root node and GetLocalItems reads what the host configuration
 * manager already holds; which of AddItemCore, RemoveItemCore or ValidateItemCore runs for a key
 * is decided by the base class. Each step keeps the host configuration manager, the account cache
 * and the installed service in step with one another. Account changes seen during validation
 * accumulate in ChangedAccountItems for callers to read.
 */
namespace Ellavan.Spa.Services.SpaServiceHost.Tasks
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.ServiceModel;

    using Ellavan.AuditCore;
    using Ellavan.Common.DataPathResolver;
    using Ellavan.Spa.Common;
    using Ellavan.Spa.Common.Core;
    using Ellavan.Spa.Common.Core.Configurations;
    using Ellavan.Spa.Common.Core.Configurations.Interfaces;
    using Ellavan.Spa.Common.Core.Configurations.Nodes;
    using Ellavan.Spa.Common.Core.Health;
    using Ellavan.Spa.Common.Core.Tasks;
    using Ellavan.Spa.Common.Storage;
    using Ellavan.Spa.Core.Common.Configurations;
    using Ellavan.Spa.Core.Common.Configurations.Nodes;
    using Ellavan.Spa.Core.Configurations;
    using Ellavan.Spa.Core.Logging;
    using Ellavan.Spa.Core.Services;
    using Ellavan.Spa.Services.Interfaces;
    using Ellavan.Spa.Services.SpaServiceHost.Clients;
    using Ellavan.Spa.Services.SpaServiceHost.Configurations;

    using Ellavan.Spa.Core.Configurations.Interfaces;

    using global::Common.Logging;
    using Ellavan.Spa.Common.Core.Logging;
    using IManagedObjectNode = Ellavan.Spa.Core.Common.Configurations.Nodes.IManagedObjectNode;
    using HostConfigurationHelper = Ellavan.Spa.Services.SpaServiceHost.Configurations.HostConfigurationHelper;
    using ConfigurationHelper = Ellavan.Spa.Core.Common.Configurations.ConfigurationHelper;

    internal class HostConfigurationSynchronizer : Ellavan.Spa.Common.Core.Tasks.HostConfigurationSynchronizer<HostItemKey, SpaServiceConfiguration, IManagedObjectNode>
    {
        private static readonly ILog Logger = LogManager.GetCurrentClassLogger();

        private readonly IHostConfigurationManager<HostItemKey, SpaServiceConfiguration> hostConfigurationManager;

        private readonly ConfigurationManager spaServiceConfigurationManager;

        private readonly IDataPathResolver dataResolver;

        private readonly IAccountCache accountsCashe;

        /// <summary>
        /// Container ids whose removed items keep their service and data; see RemoveItemCore.
        /// </summary>
        private readonly IEnumerable<string> containerIdsToSyncAccounts;

        /// <summary>
        /// Keys whose cached account differed from the configured one during validation; this class
        /// only adds to the set and never clears it.
        /// </summary>
        private HashSet<HostItemKey> accountsWereChanged = new HashSet<HostItemKey>(); 
        
        /// <summary>
        /// The base receives the root node, log factory, health factory and token; the other five
        /// dependencies are all null-checked before any of them is stored.
        /// </summary>
        public HostConfigurationSynchronizer(

        IHostConfigurationManager<HostItemKey, SpaServiceConfiguration> hostConfigurationManager,
        ConfigurationManager spaServiceConfigurationManager,
            IAccountCache accountsCashe,
            IConfigurationRootNode configurationRootNode,
        IConfigSynchronizerLogEventFactory logItemEventFactory,
            Func<HostItemKey, IHealthDataProvider> healthDataProviderFactory,
            IDataPathResolver dataResolver,
            IEnumerable<string> containerIdsToSyncAccounts,
            CancellationToken cancellationToken)
            : base(configurationRootNode, logItemEventFactory, healthDataProviderFactory, cancellationToken)
        {
            if (hostConfigurationManager == null)
                throw new ArgumentNullException("hostConfigurationManager");

            if (spaServiceConfigurationManager == null)
                throw new ArgumentNullException("spaServiceConfigurationManager");

            if (containerIdsToSyncAccounts == null)
                throw new ArgumentNullException("containerIdsToSyncAccounts");

            if (dataResolver == null)
                throw new ArgumentNullException("dataResolver");

            if (accountsCashe == null)
                throw new ArgumentNullException("accountsCashe");

            this.hostConfigurationManager = hostConfigurationManager;
            this.spaServiceConfigurationManager = spaServiceConfigurationManager;
            this.containerIdsToSyncAccounts = containerIdsToSyncAccounts;
            this.dataResolver = dataResolver;
            this.accountsCashe = accountsCashe;
        }

        /// <summary>
        /// Returns the live set, not a copy, so callers see keys added by later validations, and
        /// any change they make affects this object.
        /// </summary>
        public HashSet<HostItemKey> ChangedAccountItems
        {
            get { return this.accountsWereChanged; }
        } 

        protected override IDictionary<HostItemKey, ManagedObjectParameters<IManagedObjectNode>> GetCurrentItems()
        {
            var currentItems = HostConfigurationHelper.GetManagedObjectParameters(RootNode);
            // The duplicate check runs on every read, before the base compares these items with
            // the local ones.
            this.CheckDublicateItems(currentItems);

            return currentItems;
        }

        protected override IDictionary<HostItemKey, SpaServiceConfiguration> GetLocalItems()
        {
            // Keys the local items by their own Key; ToDictionary throws ArgumentException if the
            // manager returns two items with the same key.
            return hostConfigurationManager.GetItems().ToDictionary(item => item.Key);
        }

        /// <summary>
        /// Returns an empty map, so no local key is paired with a different current key for
        /// upgrade.
        /// </summary>
        protected override IDictionary<HostItemKey, HostItemKey> GetPreviousToCurrentItemUpgradeMap(IDictionary<HostItemKey, SpaServiceConfiguration> localItems, IDictionary<HostItemKey, ManagedObjectParameters<IManagedObjectNode>> currentItems)
        {
            return new Dictionary<HostItemKey, HostItemKey>();
        }

        /// <summary>
        /// Returns false for every pair and changes nothing.
        /// </summary>
        protected override bool UpgradeItemCore(KeyValuePair<HostItemKey, SpaServiceConfiguration> localItem, KeyValuePair<HostItemKey, ManagedObjectParameters<IManagedObjectNode>> currentItem)
        {
            return false;
        }

        protected override bool RemoveItemCore(SpaServiceConfiguration item)
        {
            // For containers listed in containerIdsToSyncAccounts, removal only logs and returns
            // false, leaving the service, its configuration, health data, host entry and cached
            // account in place.
            if (containerIdsToSyncAccounts.Contains(item.Key.ContainerId))
            {
                Logger.InfoFormat(CultureInfo.InvariantCulture, "Object {0} has been removed from configuration. Service will not be removed to support multiresolver mode", item.Key.ItemValue);
                return false;
            }
                         
            var uninstallHelper = new InstanceUninstallHelper(item);
            // Audit configuration is cleared only when an account is cached for the key;
            // GetConfigurationService is passed so the helper can obtain a configuration client
            // for the managed object.
            var account = AccountCacheHelper.TryGetAccount(this.accountsCashe, item.Key);
            if (account != null)
            {
                uninstallHelper.TryClearAuditConfiguration(spaServiceConfigurationManager, account, GetConfigurationService);
            }

            // Removal order: service, managed-object configuration, health data under
            // dataResolver, then the host configuration entry and the cached account; true is
            // returned once all have run.
            uninstallHelper.RemoveService();
            uninstallHelper.DeleteManagedObjectConfiguration();
            uninstallHelper.RemoveHealthData(dataResolver);

            this.hostConfigurationManager.TryRemoveItem(item.Key);
            AccountCacheHelper.RemoveAccount(this.accountsCashe, item.Key);
            return true;
        }

        protected override bool AddItemCore(HostItemKey itemKey, ManagedObjectParameters<IManagedObjectNode> item)
        {
            // The node is loaded into a temporary Configuration only to read its Enabled flag; a
            // disabled object gets no service, and AddItemCore returns false.
            var addedItemConfig = new Configuration(itemKey.ItemValue);
            var configurationHelper = new ConfigurationHelper();
            configurationHelper.Load(item.ManagedObjectNode, addedItemConfig, itemKey.ItemValue, true);
            if (!addedItemConfig.Enabled)
            {
                Logger.InfoFormat(CultureInfo.InvariantCulture, "Object {0} is disabled", itemKey.ItemValue);
                return false;
            }

            var moNode = item.ManagedObjectNode;
            var spaItem = new SpaServiceConfiguration(itemKey);
            // A new GUID in "N" format (32 hex digits, no hyphens) names the folder, so an item
            // gets a fresh folder each time it is added.
            spaItem.FolderName = Guid.NewGuid().ToString("N"); ;
            spaItem.DisplayName = itemKey.ItemValue;
            spaItem.Version = this.spaServiceConfigurationManager.CurrentVersion;
            spaItem.ServiceName = ServiceInfo.Get().GetUniqueServiceName(spaItem.Key.ItemValue);
            // The item configuration is written without locking before the item is registered with
            // the host configuration manager.
            this.spaServiceConfigurationManager.CreateItemConfiguration(item.ManagedObjectNode, spaItem, new NoLockPolicy());
            // A refused key stops the add with InvalidOperationException, before the account is
            // cached or any service is installed.
            if (!this.hostConfigurationManager.TryAddItem(itemKey, spaItem))
            {
                throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "Service for object {0} has alredy exists or has been disabled", itemKey.ItemValue));
            }

            AccountCacheHelper.AddAccount(this.accountsCashe, itemKey, item.Account);

            // The service is installed and then started for the new item.
            var serviceHelper = new IntanceInstallHelper(moNode, spaItem);
            serviceHelper.InstallService();
            serviceHelper.StartService();

            return true;
        }

        /// <summary>
        /// Brings an item present on both sides up to date: it records an account change, refreshes
        /// the cached account and display name, upgrades the stored configuration when needed, and
        /// installs or starts the service if it is missing or stopped. Every path that does not
        /// throw returns true.
        /// </summary>
        protected override bool ValidateItemCore(SpaServiceConfiguration item, ManagedObjectParameters<IManagedObjectNode> node)
        {
            // A change is recorded only when an account was already cached. Example: with account
            // A cached and node account B, the key is added; with nothing cached and node account
            // B, nothing is added.
            var currentAccount = AccountCacheHelper.TryGetAccount(accountsCashe, item.Key);
            if (currentAccount != null)
            {
                if (!currentAccount.Equals(node.Account))
                {
                    accountsWereChanged.Add(item.Key);
                }
            }

            // The cache is overwritten with the node's account on every validation, so the next
            // comparison is made against this one.
            AccountCacheHelper.AddAccount(this.accountsCashe, item.Key, node.Account);
            item.DisplayName = node.DisplayName;
            // The first update stores the new display name; a second update follows only when
            // UpgrateConfiguration reports that it changed the item.
            this.hostConfigurationManager.TryUpdateItem(item.Key, item);

            var moNode = node.ManagedObjectNode;
            var upgrated = this.spaServiceConfigurationManager.UpgrateConfiguration(moNode, item, new NoLockPolicy());
            if (upgrated)
            {
                this.hostConfigurationManager.TryUpdateItem(item.Key, item);
            }

            var installHelper = new IntanceInstallHelper(node.ManagedObjectNode, item);
            if (!installHelper.IsServiceInstalled())
            {
                installHelper.InstallService();
            }

            if (!installHelper.IsServiceStarted())
            {
                installHelper.StartService();
            }

            return true;
        }

        /// <summary>
        /// Passed as the configuration-client factory; each call builds a new ServiceProvider for
        /// the given managed object and returns its configuration service wrapper.
        /// </summary>
        private static CustomResourceWrapper<IConfigurationService> GetConfigurationService(string managedObject)
        {
            var serviceProvider = new ServiceProvider(managedObject);
            return serviceProvider.GetConfigurationService();
        }
    }
}

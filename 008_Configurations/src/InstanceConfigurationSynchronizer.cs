/*
 * Keeps the per-tenant instance hosts of one container in step with the configuration tree.
 * Current items are built from the managed-object nodes under RootNode for _containerId, and local
 * items are the stored InstanceConfiguration records with the same container id. Adding an item
 * resolves the tenant through a JWT connection, stores an unconfigured record, builds and opens a
 * host, then marks the record configured. Validation refreshes the record and the cached node,
 * reopens or recreates the host and registers the tenant as a data-classification source. Removal
 * closes the host and clears the record, caches and classification data.
 */
using Common.Logging;
using Ellavan.AuditCore;
using Ellavan.O365.Spa.Core;
using Ellavan.O365.Spa.Core.Configurations;
using Ellavan.O365.Spa.Core.Configurations.Interfaces.Nodes;
using Ellavan.O365.Spa.Core.Configurations.Nodes;
using Ellavan.O365.Spa.Core.DataClassification;
using Ellavan.O365.Spa.Core.Instance;
using Ellavan.O365.Spa.Core.Services;
using Ellavan.Common.AzureAd;
using Ellavan.Common.AzureApi;
using Ellavan.Common.DataPathResolver;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Common.Core.Configurations;
using Ellavan.Spa.Common.Core.Configurations.Nodes;
using Ellavan.Spa.Common.Core.Health;
using Ellavan.Spa.Common.Core.Logging;
using Ellavan.Spa.Common.Core.Tasks;
using Ellavan.Spa.Common.UserAgent.Interfaces;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Ellavan.O365.Spa.Core.Configurations.Interfaces;
using IManagedObjectNode = Ellavan.O365.Spa.Core.Configurations.Nodes.IManagedObjectNode;

/// <summary>
/// Supplies the item-specific steps of HostConfigurationSynchronizer for tenant instances, keyed by
/// HostItemKey.
/// </summary>
sealed class InstanceConfigurationSynchronizer : HostConfigurationSynchronizer<HostItemKey, InstanceConfiguration, IManagedObjectNode>
{
    private readonly IHostConfigurationManager<HostItemKey, InstanceConfiguration> _configurationManager;
    private readonly ConfigurationManager _managedObjectConfigurationManager;
    private readonly IDataPathResolver _dataPathResolver;
    private readonly IAccountCache _accountCache;
    private readonly INodeCache _appPropertiesCache;
    private readonly ILockPolicy _initializationLock;
    private readonly IUserAgentProcessor<string> _uaProcessor;
    private readonly ICreationPolicy<IAuditRecordClassifier> _auditRecordClassifier;
    private readonly Func<IHealthDataProvider, bool> _onTryRemoveItemHealth;
    /// <summary>
    /// Live hosts, one per HostItemKey; adding a key that is already present throws instead of
    /// replacing the host.
    /// </summary>
    private readonly ConcurrentDictionary<HostItemKey, IInstanceHost> _instanceHosts;
    /// <summary>
    /// Passed twice to InstanceHostFactory, and used here for both classification sources and
    /// omits, which RemoveItemCore clears per key.
    /// </summary>
    private readonly DataClassificationHost _userAgentOmitsCache;
    private readonly ICreationPolicy<IEventLogWriter> _eventLogWriterCreationPolicy;
    private readonly string _containerId;

    /// <summary>
    /// Only some dependencies are null-checked through Throw.IfNullElseReturn; the rest are stored
    /// exactly as passed.
    /// </summary>
    public InstanceConfigurationSynchronizer(
        IHostConfigurationManager<HostItemKey, InstanceConfiguration> configurationManager,
        ConfigurationManager managedObjectConfigurationManager,
        IAccountCache accountCache,
        INodeCache appPropertiesCache,
        ILockPolicy initializationLock,
        ConcurrentDictionary<HostItemKey, IInstanceHost> instanceHosts,
        IConfigurationRootNode ualtRootNode,
        string containerId,
        IConfigSynchronizerLogEventFactory logFactory, 
        IDataPathResolver dataPathResolver,
        IUserAgentProcessor<string> uaProcessor,
        ICreationPolicy<IAuditRecordClassifier> auditRecordClassifier,
        DataClassificationHost cache,
        Func<HostItemKey, IHealthDataProvider> getItemHealthDataProvider,
        Func<IHealthDataProvider, bool> onTryRemoveItemHealth,
        ICreationPolicy<IEventLogWriter> eventLogWriterCreationPolicy,
        CancellationToken cancellationToken)
        : base(ualtRootNode, logFactory,
              getItemHealthDataProvider, 
              cancellationToken)
    {
        _configurationManager = Throw.IfNullElseReturn(configurationManager, nameof(configurationManager));
        _appPropertiesCache = appPropertiesCache;
        _initializationLock = initializationLock;
        _managedObjectConfigurationManager = Throw.IfNullElseReturn(managedObjectConfigurationManager, nameof(managedObjectConfigurationManager));
        _dataPathResolver = dataPathResolver;
        _uaProcessor = Throw.IfNullElseReturn(uaProcessor, nameof(uaProcessor));
        _auditRecordClassifier = auditRecordClassifier;
        _userAgentOmitsCache = Throw.IfNullElseReturn(cache, nameof(cache));
        _onTryRemoveItemHealth = onTryRemoveItemHealth;
        _accountCache = Throw.IfNullElseReturn(accountCache, nameof(accountCache));
        _instanceHosts = Throw.IfNullElseReturn(instanceHosts, nameof(instanceHosts));
        _containerId = Throw.IfNullElseReturn(containerId, nameof(containerId));
        _eventLogWriterCreationPolicy = eventLogWriterCreationPolicy;
    }

    private static readonly ILog s_Logger = LogManager.GetCurrentClassLogger();

    protected override IDictionary<HostItemKey, ManagedObjectParameters<IManagedObjectNode>> GetCurrentItems()
    {
        // Items come from the configuration tree for this container only, and the set is checked
        // for duplicates before the base class sees it.
        var items = OnlineCollectorConfigLoader.BuildManagedObjectParameters(RootNode, _containerId);
        CheckDublicateItems(items);
        return items;
    }
    protected override IDictionary<HostItemKey, InstanceConfiguration> GetLocalItems()
    {
        // Filtering on ContainerId keeps records that belong to other containers out of the local
        // set, so they are never validated or removed here.
        return _configurationManager.GetItems().
            Where(t => t.Key.ContainerId == _containerId).
            ToDictionary(keySelector: cfg => cfg.Key);
    }
    protected override IDictionary<HostItemKey, HostItemKey> GetPreviousToCurrentItemUpgradeMap(IDictionary<HostItemKey, InstanceConfiguration> currentItems, IDictionary<HostItemKey, ManagedObjectParameters<IManagedObjectNode>> localItems)
    {
        // An empty map means no local item is ever treated as an upgrade of another.
        return new Dictionary<HostItemKey, HostItemKey>();
    }
    protected override bool UpgradeItemCore(KeyValuePair<HostItemKey, InstanceConfiguration> item, KeyValuePair<HostItemKey, ManagedObjectParameters<IManagedObjectNode>> oldItem)
    {
        // Reports that no upgrade took place.
        return false;
    }

    protected override bool AddItemCore(HostItemKey itemKey, ManagedObjectParameters<IManagedObjectNode> parameters)
    {
        if (parameters == null)
        {
            throw new ArgumentNullException(nameof(parameters));
        }

        // This check runs before any connection work, so a duplicate key fails without contacting
        // the service.
        if (_instanceHosts.ContainsKey(itemKey))
        {
            throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "State corrupted. Instance already registered for Tenant '{0}'.", itemKey.ItemValue));
        }

        var initialAppProperties = GetAppProperties(parameters.ManagedObjectNode);
        // ItemId must be a Guid string; Guid.Parse throws a FormatException here, before any
        // record is stored.
        var appGuid = Guid.Parse(itemKey.ItemId);

        var apiEndpointConfig = ServiceHelper.GetEndpointConfig(appGuid);

        // The connection is built from the account, the app properties read above, the item value
        // and the endpoint config; the tenant name is then read through it.
        var jwtConnection = ServiceHelper.CreateConnection(parameters.Account, initialAppProperties, itemKey.ItemValue, apiEndpointConfig);
        var tenantName = ServiceHelper.GetTenantName(jwtConnection);

        // FolderName is a fresh random Guid on every add. When the looked-up tenant name is null
        // or empty, jwtConnection.Tenant is used instead.
        var initialItem = new InstanceConfiguration(itemKey)
        {
            FolderName = Guid.NewGuid().ToString(),
            Configured = false,
            TenantName = !string.IsNullOrEmpty(tenantName) ? tenantName : jwtConnection.Tenant,
            TenantId = jwtConnection.TenantId,
            DisplayName = itemKey.ItemValue,
        };

        // The record is stored with Configured false first, so if building or opening the host
        // throws, it stays marked unconfigured.
        if (!_configurationManager.TryAddItem(itemKey, initialItem))
        {
            throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "State corrupted. Multiple attempts to register tenant '{0}' found.", itemKey.ItemValue));
        }

        // isNew is true here, so the factory's CreateInstanceHost path is used.
        OnHostConfigItemChange(parameters, initialItem, true);
        initialItem.Configured = true;
        _configurationManager.TryUpdateItem(itemKey, initialItem);
        return true;
    }

    private AppProperties GetAppProperties(IManagedObjectNode parameters)
    {
        AppProperties initialAppProperties = new AppProperties();
        // Yields an empty AppProperties when the app-properties child node is absent; the child is
        // only disposed when it exists.
        using (var spaOnlineCollectorParent = parameters.GetSpaOnlineCollectorNode(true))
        {
            IACNode spaOnlineCollector = spaOnlineCollectorParent.CheckChildByName(AuditedSystems.SpaOnlineCollectorNode.SPOAppProperties.Name);

            if (spaOnlineCollector != null)
            {
                using (spaOnlineCollector)
                {
                    initialAppProperties.AppName = spaOnlineCollector.GetAttributeString(AuditedSystems.SpaOnlineCollectorNode.SPOAppProperties.AppName);
                    initialAppProperties.AppId = spaOnlineCollector.GetAttributeString(AuditedSystems.SpaOnlineCollectorNode.SPOAppProperties.AppId);
                }
            }
        }
        return initialAppProperties;
    }

    private void OnHostConfigItemChange(ManagedObjectParameters<IManagedObjectNode> parameters, InstanceConfiguration added, bool isNew)
    {
        // The account and node caches are filled before the host is built, so the provider from
        // GetAppPropertiesProvider can read the node for this key.
        AccountCacheHelper.AddAccount(_accountCache, added.Key, parameters.Account);
        NodeCacheHelper.SetNode(_appPropertiesCache, added.Key, parameters.ManagedObjectNode.GetNode());

        var hostInstanceConfiguration = new InstanceHostFactory(_managedObjectConfigurationManager, parameters.ManagedObjectNode,
            new MultithreadedModel<MonitorResourceLock>(), _uaProcessor, _auditRecordClassifier,
            _userAgentOmitsCache, _userAgentOmitsCache, _onTryRemoveItemHealth, _eventLogWriterCreationPolicy);

        var appPropertiesProvider = GetAppPropertiesProvider(_appPropertiesCache, added.Key);
        // isNew picks CreateInstanceHost for a fresh add and CreateExistingInstanceHost when
        // ValidateItemCore recreates a missing host.
        var instanceHost = isNew
            ? hostInstanceConfiguration.CreateInstanceHost(added, _configurationManager, _initializationLock, appPropertiesProvider)
            : hostInstanceConfiguration.CreateExistingInstanceHost(added, _configurationManager, _initializationLock, appPropertiesProvider);
        try
        {
            // The update delegate throws, so an existing entry is never overwritten. If
            // registration fails, the new host is disposed and the error is rethrown. Open is
            // called only after the host is registered.
            _instanceHosts.AddOrUpdate(added.Key, instanceHost,
        (itemKey, itemValue) => throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "State corrupted. Instance already registered for Tenant '{0}'.", added.Key.ItemValue)));
        }
        catch
        {
            ((IDisposable)instanceHost).Dispose();
            throw;
        }
        ((IServiceHost)instanceHost).Open();
    }

    protected override bool ValidateItemCore(InstanceConfiguration item, ManagedObjectParameters<IManagedObjectNode> parameters)
    {
        // The record is marked configured and given the current display name even when no host
        // exists yet.
        bool hostFound = false;
        item.Configured = true;
        item.DisplayName = parameters.DisplayName;
        _configurationManager.TryUpdateItem(item.Key, item);
        foreach (var instanceHost in _instanceHosts)
        {
            if (!instanceHost.Key.Equals(item.Key))
            {
                continue;
            }
            hostFound = true;
            // The host itself serves as the lock, so the open check, the Open call and the node
            // refresh happen as one step.
            using (new AutoLock((ILockPolicy)instanceHost.Value))
            {
                if (!instanceHost.Value.IsOpened())
                {
                    s_Logger.WarnFormat(CultureInfo.InvariantCulture, "Instance host for tenant '{0}' is not opened. Opening it.", item.Key.ItemValue);
                    ((IServiceHost)instanceHost.Value).Open();
                }
                // Replacing the cached node lets the host's app-properties provider pick up the
                // latest configuration.
                NodeCacheHelper.SetNode(_appPropertiesCache, item.Key, parameters.ManagedObjectNode.GetNode());
            }
        }
        if (!hostFound)
        {
            s_Logger.InfoFormat(CultureInfo.InvariantCulture, "Instance host for tenant '{0}' not found. Creating it.", item.Key.ItemValue);
            // With isNew false, the host is rebuilt through CreateExistingInstanceHost for a
            // record that is already stored.
            OnHostConfigItemChange(parameters, item, false);
        }
        // Runs on every validation, after the host is found or recreated, using the stored
        // TenantName.
        AddDataClassificationSource(item);
        return true;
    }

    protected override bool RemoveItemCore(InstanceConfiguration item)
    {
        // The host is closed and removed before its configuration and health data are deleted.
        CloseInstanceHost(item.Key);
        var uninstallHelper = new InstanceUninstallHelper(item.Key.ContainerId, item, _managedObjectConfigurationManager, _dataPathResolver);
        uninstallHelper.DeleteManagedObjectConfiguration();
        uninstallHelper.RemoveHealthData();
        _configurationManager.TryRemoveItem(item.Key);
        NodeCacheHelper.RemoveNode(_appPropertiesCache, item.Key);
        AccountCacheHelper.RemoveAccount(_accountCache, item.Key);
        _userAgentOmitsCache.RemoveSource(item.Key);
        _userAgentOmitsCache.RemoveOmits(item.Key);
        return true;
    }

    private void CloseInstanceHost(HostItemKey itemKey)
    {
        IInstanceHost instanceHost;
        // An absent key makes this a no-op, and RemoveItemCore still runs the remaining cleanup
        // for the item.
        if (!_instanceHosts.TryRemove(itemKey, out instanceHost))
        {
            return;
        }
        try
        {
            // Close is bounded by ServiceConfiguration.DefaultStopTimeout, and the finally block
            // disposes the host even when Close throws.
            s_Logger.InfoFormat(CultureInfo.InvariantCulture, "Closing instance host for tenant '{0}' in container '{1}'.", itemKey.ItemValue, itemKey.ContainerId);
            ((IServiceHost)instanceHost).Close(ServiceConfiguration.DefaultStopTimeout);
        }
        finally
        {
            ((IDisposable)instanceHost).Dispose();
        }
    }

    private void AddDataClassificationSource(InstanceConfiguration item)
    {
        // The tenant name is paired with the key, and RemoveItemCore removes it by the same key.
        _userAgentOmitsCache.AddSource(item.TenantName, item.Key);
    }

    private static ICreationPolicy<IManagedObjectNode> GetAppPropertiesProvider(INodeCache nodeCache, HostItemKey itemKey)
    {
        // The lambda reads the node cache only when invoked, so it returns whatever node was last
        // set for this key rather than a copy taken at creation.
        return new CreationPolicyAdapter<IManagedObjectNode>(() => LoadManagedObjectNode(nodeCache, itemKey));
    }

    private static IManagedObjectNode LoadManagedObjectNode(INodeCache nodeCache, HostItemKey itemKey)
    {
        // Wraps the cached node for this key in a new ManagedObjectNode2.
        return new ManagedObjectNode2(NodeCacheHelper.GetNode(nodeCache, itemKey), true);
    }
}

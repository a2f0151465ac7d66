/*
 * Bundles, as get-only properties, the shared objects the service host works with: configuration
 * and audit-archive root nodes with their holders and factories, lock policies for
 * configuration-node updates and health data, config server and subscription manager factories,
 * license and event-log access, health storage, the accounts cache node, data path resolution,
 * per-container log and mail level access, and the host configuration manager.
 */
namespace Ellavan.Spa.Services.SpaServiceHost
{
    using System;

    using Ellavan.AuditCore;
    using Ellavan.Common.DataPathResolver;
    using Ellavan.Spa.Common;
    using Ellavan.Spa.Common.Configurations;
    using Ellavan.Spa.Common.ContextProvider;
    using Ellavan.Spa.Common.Core;
    using Ellavan.Spa.Common.Core.Configurations;
    using Ellavan.Spa.Common.Core.Configurations.Nodes;
    using Ellavan.Spa.Common.Core.HostHealth;
    using Ellavan.Spa.Common.Core.Health;
    using Ellavan.Spa.Common.Core.License;
    using Ellavan.Spa.Common.Core.Logging;
    using Ellavan.Spa.Common.Holder;
    using Ellavan.Spa.Common.Storage;
    using Ellavan.Spa.Core.Configurations;

    internal interface IInitializationData
    {
        /// <summary>
        /// Lock policy that guards updates to configuration nodes, kept apart from the health data
        /// lock below.
        /// </summary>
        ILockPolicy UpdateConfigurationNodesLockPolicy { get; }

        IHolder<IAuditArchiveRootNode> AuditArchiveRootNodeHolder { get; }

        IHolder<IConfigurationRootNode> ConfigurationRootNodeHolder { get; }

        IContextCreationPolicy<IAuditArchiveRootNode, IRootNode> AuditArchiveRootNodeFactory { get; }

        IContextCreationPolicy<IConfigurationRootNode, IRootNode> ConfigurationRootNodeFactory { get; }

        IRootNode RootNode { get; }

        /// <summary>
        /// Factories rather than instances, so a consumer can ask for a config server or
        /// subscription manager each time it needs one.
        /// </summary>
        Func<IConfigServer> ConfigServerFactory { get; }

        Func<IConfigSubscriptionsMgr> SubscriptionsManagerFactory { get; }

        ILicenseManager LicenseManager { get; }

        IEventLogWriter EventLogWriter { get; }

        IStorageAccessor<HostHealthData> HealthDataAccessor { get; }

        ILockPolicy HealthDataProviderLock { get; }

        IHealthDataProvider HealthProvider { get; }

        IServicePingConfiguration TaskServicePingConfiguration { get; }

        IAccountsCacheNode AccountsCacheNode { get; }

        IDataPathResolver DataPathResolver { get; }

        IContextProvider<string, LogEventLevel> ContainerSitLogEventLevelProvider { get; }

        /// <summary>
        /// Keyed by the same string as the container-wide level above, but yields one level per
        /// HostItemKey inside that container.
        /// </summary>
        IContextProvider<string, System.Collections.Generic.Dictionary<HostItemKey, LogEventLevel>> ContainerItemsSitLogEventLevelsProvider { get; }

        /// <summary>
        /// A storage rather than a provider, so mail event levels per container can be written as
        /// well as read.
        /// </summary>
        IContextStorage<string, LogEventLevel> ContainerSitMailEventLevelStorage { get; }

        IHostConfigurationManager<HostItemKey, SpaServiceConfiguration> HostConfigurationManager { get; }
    }
}

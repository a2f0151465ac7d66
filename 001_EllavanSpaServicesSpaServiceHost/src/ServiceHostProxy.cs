/*
 * Builds this process's service host and the two groups of shared services it runs on, and creates
 * each service only when a slot is found empty. HostServices holds the configuration root, license
 * manager, event log writer and adapter, health provider, accounts cache, background task manager
 * and related factories. GetInitializationData fills it when m_contextWrapper is asked.
 * InitializationState holds what the state-in-time side needs and is filled through
 * m_initializationDataAdapter, taking the configuration nodes holder and host configuration
 * manager from HostServices. GetHostCore replaces the event log, wires a
 * BackgroundTaskManagerProxy and BackgroundTaskManager to both groups and wraps them in a
 * ServiceHost. Error handlers write to whichever event log exists, and Dispose releases the
 * disposable members of HostServices.
 */
namespace Ellavan.Spa.Services.SpaServiceHost
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.ServiceModel;
	using global::Common.Logging;
	using Ellavan.AuditCore;
	using Ellavan.Common.DataPathResolver;
	using Ellavan.Spa.Common;
	using Ellavan.Spa.Common.Configurations;
	using Ellavan.Spa.Common.ContextProvider;
	using Ellavan.Spa.Common.Core;
	using Ellavan.Spa.Common.Core.Configurations;
	using Ellavan.Spa.Common.Core.Configurations.Nodes;
	using Ellavan.Spa.Common.Core.Health;
	using Ellavan.Spa.Common.Core.HostHealth;
	using Ellavan.Spa.Common.Core.License;
	using Ellavan.Spa.Common.Core.Logging;
	using Ellavan.Spa.Common.Core.Services;
	using Ellavan.Spa.Common.Data;
	using Ellavan.Spa.Common.Holder;
	using Ellavan.Spa.Common.Sit.Config.Provider;
	using Ellavan.Spa.Common.Storage;
	using Ellavan.Spa.Common.Wrappers;
	using Ellavan.Spa.Core;
	using Ellavan.Spa.Core.Audit;
	using Ellavan.Spa.Core.Configurations;
	using Ellavan.Spa.Core.Configurations.Interfaces.Nodes.AuditedSystems;
	using Ellavan.Spa.Core.License;
	using Ellavan.Spa.Core.Logging;
	using Ellavan.Spa.Services.Interfaces;
	using Ellavan.Spa.Services.SpaServiceHost.Clients;
	using Ellavan.Spa.Services.SpaServiceHost.HostManagement;
	using Ellavan.Spa.Services.SpaServiceHost.Tasks;
	using Ellavan.Spa.Sit.Config;
	using Ellavan.Spa.Sit.Host;
	using LogEventLevel = Ellavan.Spa.Common.Core.Logging.LogEventLevel;

	/// <summary>
	/// Supplies the HostProxy base with an IServiceHost and reports open and close failures to the
	/// event log. It keeps two lazily filled containers, each paired in a LazyWrapper with its own
	/// MonitorResourceLock, and both share one configuration nodes holder and one host
	/// configuration manager.
	/// </summary>
	internal class ServiceHostProxy : HostProxy
	{
		/// <summary>
		/// Класс, позволяющий получить доступ к инициализируемым полям.
		/// </summary>
		private sealed class HostServices
			: IInitializationData, IDisposable
		{
			#region IInitializationData Members

			#region UpdateConfigurationNodesLockPolicy
			/// <summary>
			/// Lock handed to the configuration nodes holder when GetInitializationData creates it,
			/// so it must be set before the holder is; Dispose leaves it in place.
			/// </summary>
			private ILockPolicy m_updateConfigurationNodesLockPolicy;
			public ILockPolicy UpdateConfigurationNodesLockPolicy
			{
				get { return this.m_updateConfigurationNodesLockPolicy; }
			}

			public void SetUpdateConfigurationNodesLockPolicy(ILockPolicy updateConfigurationNodesLockPolicy)
			{
				this.m_updateConfigurationNodesLockPolicy = updateConfigurationNodesLockPolicy;
			}
			#endregion

			#region RootNode
			private IRootNode m_rootNode;
			public IRootNode RootNode
			{
				get { return this.m_rootNode; }
			}

			/// <summary>
			/// Goes through SetNode, so a root node already held is disposed before the new one is
			/// stored.
			/// </summary>
			public void SetRootNode(IRootNode rootNode)
			{
				SetNode(ref this.m_rootNode, rootNode);
			}
			#endregion

			#region ConfigServerFactory
			/// <summary>
			/// Config server factory kept for consumers of IInitializationData; a plain setter, so
			/// replacing it disposes nothing.
			/// </summary>
			private Func<IConfigServer> m_getConfigServer;
			public Func<IConfigServer> ConfigServerFactory
			{
				get { return this.m_getConfigServer; }
			}

			public void SetConfigServerFactory(Func<IConfigServer> getConfigServer)
			{
				this.m_getConfigServer = getConfigServer;
			}
			#endregion

			#region SubscriptionsManagerFactory
			private Func<IConfigSubscriptionsMgr> m_getSubscriptionsManager;
			public Func<IConfigSubscriptionsMgr> SubscriptionsManagerFactory
			{
				get { return this.m_getSubscriptionsManager; }
			}

			public void SetSubscriptionsManagerFactory(Func<IConfigSubscriptionsMgr> getSubscriptionsManager)
			{
				this.m_getSubscriptionsManager = getSubscriptionsManager;
			}
			#endregion

			#region LicenseManager
			/// <summary>
			/// License manager built on m_rootNode by GetInitializationData; its setter does not
			/// dispose, and Dispose clears it before the root node is disposed.
			/// </summary>
			private ILicenseManager m_licenseManager;
			public ILicenseManager LicenseManager
			{
				get { return this.m_licenseManager; }
			}

			public void SetLicenseManager(ILicenseManager licenseManager)
			{
				this.m_licenseManager = licenseManager;
			}
			#endregion

			#region EventLogWriter
			/// <summary>
			/// Writer wrapped by m_eventLogAdapter; it is replaced through SetNode, so each new
			/// writer from GetHostCore disposes the one held before.
			/// </summary>
			private IEventLogWriter m_eventLogWriter;
			public IEventLogWriter EventLogWriter
			{
				get { return this.m_eventLogWriter; }
			}

			public void SetEventLogWriter(IEventLogWriter eventLogWriter)
			{
				SetNode(ref this.m_eventLogWriter, eventLogWriter);
			}
			#endregion

			#region EventLogAdapter
			/// <summary>
			/// Concrete adapter over m_eventLogWriter, read by GetEventLogSafe, used as the
			/// fallback in GetEventLogUnsafe, given to the health provider and passed to the
			/// background task manager and ServiceHost.
			/// </summary>
			private EventLogAdapter m_eventLogAdapter;
			public EventLogAdapter GetEventLogAdapter()
			{
				return this.m_eventLogAdapter;
			}

			public void SetEventLogAdapter(EventLogAdapter eventLogAdapter)
			{
				SetNode(ref this.m_eventLogAdapter, eventLogAdapter);
			}
			#endregion

			#region HealthDataAccessor
			/// <summary>
			/// Storage of HostHealthData behind the health provider; a plain setter, so Dispose
			/// only clears the reference.
			/// </summary>
			private IStorageAccessor<HostHealthData> m_healthDataAccessor;
			public IStorageAccessor<HostHealthData> HealthDataAccessor
			{
				get { return this.m_healthDataAccessor; }
			}

			public void SetHealthDataAccessor(IStorageAccessor<HostHealthData> healthDataAccessor)
			{
				this.m_healthDataAccessor = healthDataAccessor;
			}
			#endregion

			#region HealthDataProviderLock
			/// <summary>
			/// Lock passed to GetHealthDataProvider; it is a different object from the lock inside
			/// the factory that GetHealthDataAccessor creates.
			/// </summary>
			private ILockPolicy m_healthDataProviderLock;
			public ILockPolicy HealthDataProviderLock
			{
				get { return this.m_healthDataProviderLock; }
			}

			public void SetHealthDataProviderLock(ILockPolicy healthDataProviderLock)
			{
				this.m_healthDataProviderLock = healthDataProviderLock;
			}
			#endregion

			#region HealthProvider
			/// <summary>
			/// GetEventLogUnsafe prefers this provider over the adapter as an event log, which
			/// requires the runtime object to implement IDataSetWriter&lt;LogEventInfo&gt; as well.
			/// </summary>
			private IHealthDataProvider m_healthProvider;
			public IHealthDataProvider HealthProvider
			{
				get { return this.m_healthProvider; }
			}

			public void SetHealthProvider(IHealthDataProvider healthProvider)
			{
				SetNode(ref this.m_healthProvider, healthProvider);
			}
			#endregion

			#region TaskServicePingConfiguration
			/// <summary>
			/// GetInitializationData copies m_hostPingConfiguration here, the same object the
			/// state-in-time and statistics client factories receive.
			/// </summary>
			private IServicePingConfiguration m_taskServicePingConfiguration;
			public IServicePingConfiguration TaskServicePingConfiguration
			{
				get { return this.m_taskServicePingConfiguration; }
			}

			public void SetTaskServicePingConfiguration(IServicePingConfiguration taskServicePingConfiguration)
			{
				this.m_taskServicePingConfiguration = taskServicePingConfiguration;
			}
			#endregion

			#region AccountsCacheNode
			/// <summary>
			/// Accounts cache built on a config server from a second call of m_getConfigServer.
			/// </summary>
			private IAccountsCacheNode m_accountsCacheNode;
			public IAccountsCacheNode AccountsCacheNode
			{
				get { return this.m_accountsCacheNode; }
			}

			public void SetAccountsCacheNode(IAccountsCacheNode accountsCacheNode)
			{
				SetNode(ref this.m_accountsCacheNode, accountsCacheNode);
			}
			#endregion

			#region ConfigurationNodesHolder
			/// <summary>
			/// One holder returned by GetConfigurationNodesHolder, AuditArchiveRootNodeHolder and
			/// ConfigurationRootNodeHolder, and also copied into InitializationState, which does
			/// not dispose it.
			/// </summary>
			private IConfigurationNodesHolder m_configurationNodesHolder;
			public IConfigurationNodesHolder GetConfigurationNodesHolder()
			{
				return this.m_configurationNodesHolder;
			}

			public void SetConfigurationNodesHolder(IConfigurationNodesHolder configurationNodesHolder)
			{
				SetNode(ref this.m_configurationNodesHolder, configurationNodesHolder);
			}
			#endregion

			#region DataPathResolver
			/// <summary>
			/// Taken from ProductConfigurationHelper.DataPathResolver; Dispose clears the reference
			/// without disposing it.
			/// </summary>
			private IDataPathResolver m_dataPathResolver;
			public IDataPathResolver DataPathResolver
			{
				get { return this.m_dataPathResolver; }
			}

			public void SetDataPathResolver(IDataPathResolver dataPathResolver)
			{
				this.m_dataPathResolver = dataPathResolver;
			}
			#endregion

			#region HostConfigurationManager
			/// <summary>
			/// The manager object given to the constructor; InitializationState reads it from here
			/// to build its two service factories.
			/// </summary>
			private IHostConfigurationManager<HostItemKey, SpaServiceConfiguration> m_spaServiceConfigurationManager;
			public IHostConfigurationManager<HostItemKey, SpaServiceConfiguration> HostConfigurationManager
			{
				get { return this.m_spaServiceConfigurationManager; }
			}

			public void SetHostConfigurationManager(IHostConfigurationManager<HostItemKey, SpaServiceConfiguration> spaServiceConfigurationManager)
			{
				this.m_spaServiceConfigurationManager = spaServiceConfigurationManager;
			}
			#endregion

			#region BackgroundTaskManager
			/// <summary>
			/// Made by GetHostCore, not by GetInitializationData; SetNode disposes any earlier
			/// manager when GetHostCore runs again.
			/// </summary>
			private IBackgroundTaskManager m_backgroundTaskManager;
			public IBackgroundTaskManager GetBackgroundTaskManager()
			{
				return this.m_backgroundTaskManager;
			}

			public void SetBackgroundTaskManager(IBackgroundTaskManager backgroundTaskManager)
			{
				SetNode(ref this.m_backgroundTaskManager, backgroundTaskManager);
			}
			#endregion

			#region AuditArchiveRootNodeHolder
			/// <summary>
			/// This and ConfigurationRootNodeHolder both return the configuration nodes holder, so
			/// that one object serves as holder for both root node kinds.
			/// </summary>
			public IHolder<IAuditArchiveRootNode> AuditArchiveRootNodeHolder
			{
				get { return this.GetConfigurationNodesHolder(); }
			}
			#endregion

			#region AuditArchiveRootNodeFactory
			/// <summary>
			/// Policy that turns an IRootNode into a new AuditArchiveRootNode2 over its audit
			/// archive node.
			/// </summary>
			private IContextCreationPolicy<IAuditArchiveRootNode, IRootNode> m_auditArchiveRootNodeFactory;
			public IContextCreationPolicy<IAuditArchiveRootNode, IRootNode> AuditArchiveRootNodeFactory
			{
				get { return this.m_auditArchiveRootNodeFactory; }
			}

			public void SetAuditArchiveRootNodeFactory(IContextCreationPolicy<IAuditArchiveRootNode, IRootNode> auditArchiveRootNodeFactory)
			{
				this.m_auditArchiveRootNodeFactory = auditArchiveRootNodeFactory;
			}
			#endregion

			#region ConfigurationRootNodeHolder
			public IHolder<IConfigurationRootNode> ConfigurationRootNodeHolder
			{
				get { return this.GetConfigurationNodesHolder(); }
			}
			#endregion

			#region ConfigurationRootNodeFactory
			/// <summary>
			/// Policy that turns an IRootNode into a new ConfigurationRootNode2 over its
			/// configuration node.
			/// </summary>
			private IContextCreationPolicy<IConfigurationRootNode, IRootNode> m_configurationRootNodeFactory;
			public IContextCreationPolicy<IConfigurationRootNode, IRootNode> ConfigurationRootNodeFactory
			{
				get { return this.m_configurationRootNodeFactory; }
			}

			public void SetConfigurationRootNodeFactory(IContextCreationPolicy<IConfigurationRootNode, IRootNode> configurationRootNodeFactory)
			{
				this.m_configurationRootNodeFactory = configurationRootNodeFactory;
			}
			#endregion

			#region ContainerSitLogEventLevelProvider
			/// <summary>
			/// Per-container log event level provider keyed by string, built by the status storage
			/// factory from ProductInfo.Get().
			/// </summary>
			private IContextProvider<string, LogEventLevel> m_containerSitLogEventLevelProvider;
			public IContextProvider<string, LogEventLevel> ContainerSitLogEventLevelProvider
			{
				get { return this.m_containerSitLogEventLevelProvider; }
			}

			public void SetContainerSitLogEventLevelProvider(IContextProvider<string, LogEventLevel> containerSitLogEventLevelProvider)
			{
				this.m_containerSitLogEventLevelProvider = containerSitLogEventLevelProvider;
			}
			#endregion

			#region ContainerItemsSitLogEventLevelsProvider
			/// <summary>
			/// Per-container map from item key to log event level, from the same factory and
			/// product info.
			/// </summary>
			private IContextProvider<string, Dictionary<HostItemKey, LogEventLevel>> m_containerItemsSitLogEventLevelsProvider;
			public IContextProvider<string, Dictionary<HostItemKey, LogEventLevel>> ContainerItemsSitLogEventLevelsProvider
			{
				get { return this.m_containerItemsSitLogEventLevelsProvider; }
			}

			public void SetContainerItemsSitLogEventLevelsProvider(IContextProvider<string, Dictionary<HostItemKey, LogEventLevel>> containerItemsSitLogEventLevelsProvider)
			{
				this.m_containerItemsSitLogEventLevelsProvider = containerItemsSitLogEventLevelsProvider;
			}
			#endregion

			#region ContainerSitMailEventLevelStorage
			/// <summary>
			/// Writable store of mail event levels per container, from the same factory.
			/// </summary>
			private IContextStorage<string, LogEventLevel> m_containerSitMailEventLevelStorage;
			public IContextStorage<string, LogEventLevel> ContainerSitMailEventLevelStorage
			{
				get { return this.m_containerSitMailEventLevelStorage; }
			}

			public void SetContainerSitMailEventLevelStorage(IContextStorage<string, LogEventLevel> containerSitMailEventLevelStorage)
			{
				this.m_containerSitMailEventLevelStorage = containerSitMailEventLevelStorage;
			}
			#endregion

			#endregion

			#region IDisposable Members

			/// <summary>
			/// Empties each SetNode slot, which disposes what it held: the background task manager
			/// and health provider go before the event log adapter and writer they were built with,
			/// and the adapter before its writer. Slots with plain setters are only nulled. Lock
			/// policies, ping configuration, root node factories and the three event level sources
			/// are left as they are.
			/// </summary>
			public void Dispose()
			{
				SetNode(ref this.m_backgroundTaskManager, null);
				SetNode(ref this.m_healthProvider, null);
				this.SetHealthDataAccessor(null);
				SetNode(ref this.m_eventLogAdapter, null);
				SetNode(ref this.m_eventLogWriter, null);
				this.SetLicenseManager(null);
				SetNode(ref this.m_rootNode, null);
				this.SetHostConfigurationManager(null);
				this.SetSubscriptionsManagerFactory(null);
				this.SetConfigServerFactory(null);
				SetNode(ref this.m_accountsCacheNode, null);
				SetNode(ref this.m_configurationNodesHolder, null);
				this.SetDataPathResolver(null);
			}

			/// <summary>
			/// Disposes the current value, then stores the new one; passing null just empties the
			/// slot. The constraint limits it to IDisposable members.
			/// </summary>
			private static void SetNode<T>(ref T currentNode,
				T newNode)
				where T : class, IDisposable
			{
				DisposeNode(currentNode);
				currentNode = newNode;
			}

			/// <summary>
			/// Returns early on a null node; for any other value the cast succeeds, since T is
			/// already IDisposable.
			/// </summary>
			private static void DisposeNode<T>(T node)
				where T : class, IDisposable
			{
				var d = node as IDisposable;
				if (d == null)
				{
					return;
				}
				d.Dispose();
			}

			#endregion
		}

		/// <summary>
		/// Data for the state-in-time host, filled once per empty slot by
		/// GetInitializationDataAdapter. Unlike HostServices it is not disposable and owns nothing;
		/// its holder and configuration manager belong to HostServices.
		/// </summary>
		private sealed class InitializationState
			: Ellavan.Spa.Sit.Host.IInitializationData
		{
			private string m_auditedSystemId;
			private TimeSpan m_throttlingPeriod;
			private ILicenseManager m_licenseManager;
			private IProductInfo m_productInfo;
			private IStateInTimeLogEventFactory m_stateInTimeLogEventFactory;
			private IDataSetWriter<LogEventInfo> m_logWriter;
			private IConfigurationNodesHolder m_configurationNodesHolder;
			private IHostConfigurationManager<HostItemKey, SpaServiceConfiguration> m_spaServiceConfigurationManager;
			private IContextCreationPolicy<CustomResourceWrapper<IStateInTimeService>, HostItemKey> m_stateInTimeServiceFactory;
			private IContextCreationPolicy<CustomResourceWrapper<IStatisticsCollectorService>, HostItemKey> m_statisticsCollectorServiceFactory;

			public string AuditedSystemId
			{
				get { return m_auditedSystemId; }
			}

			public void SetAuditedSystemId(string auditedSystemId)
			{
				this.m_auditedSystemId = auditedSystemId;
			}

			/// <summary>
			/// TimeSpan.Zero counts as unset: GetInitializationDataAdapter copies
			/// m_throttlingPeriod in whenever it reads zero.
			/// </summary>
			public TimeSpan ThrottlingPeriod
			{
				get { return m_throttlingPeriod; }
			}

			public void SetThrottlingPeriod(TimeSpan throttlingPeriod)
			{
				this.m_throttlingPeriod = throttlingPeriod;
			}

			public ILicenseManager LicenseManager
			{
				get { return this.m_licenseManager; }
			}

			public void SetLicenseManager(ILicenseManager licenseManager)
			{
				this.m_licenseManager = licenseManager;
			}

			public IProductInfo ProductInfo
			{
				get { return this.m_productInfo; }
			}

			public void SetProductInfo(IProductInfo productInfo)
			{
				this.m_productInfo = productInfo;
			}

			public IStateInTimeLogEventFactory StateInTimeLogEventFactory
			{
				get { return this.m_stateInTimeLogEventFactory; }
			}

			public void SetStateInTimeLogEventFactory(IStateInTimeLogEventFactory stateInTimeLogEventFactory)
			{
				this.m_stateInTimeLogEventFactory = stateInTimeLogEventFactory;
			}

			/// <summary>
			/// The only member with a public setter; GetInitializationDataAdapter assigns it
			/// directly.
			/// </summary>
			public IDataSetWriter<LogEventInfo> LogWriter
			{
				get
				{
					return this.m_logWriter;
				}
				set
				{
					this.m_logWriter = value;
				}
			}

			public IConfigurationNodesHolder ConfigurationsNodeHolder
			{
				get { return this.m_configurationNodesHolder; }
			}

			public void SetConfigurationsNodeHolder(IConfigurationNodesHolder configurationNodesHolder)
			{
				this.m_configurationNodesHolder = configurationNodesHolder;
			}

			public IHostConfigurationManager<HostItemKey, SpaServiceConfiguration> HostConfigurationManager
			{
				get { return this.m_spaServiceConfigurationManager; }
			}

			public void SetHostConfigurationManager(IHostConfigurationManager<HostItemKey, SpaServiceConfiguration> spaServiceConfigurationManager)
			{
				this.m_spaServiceConfigurationManager = spaServiceConfigurationManager;
			}

			public IContextCreationPolicy<CustomResourceWrapper<IStateInTimeService>, HostItemKey> StateInTimeServiceFactory
			{
				get { return this.m_stateInTimeServiceFactory; }
			}

			public void SetStateInTimeServiceFactory(IContextCreationPolicy<CustomResourceWrapper<IStateInTimeService>, HostItemKey> stateInTimeServiceFactory)
			{
				this.m_stateInTimeServiceFactory = stateInTimeServiceFactory;
			}

			public IContextCreationPolicy<CustomResourceWrapper<IStatisticsCollectorService>, HostItemKey> StatisticsCollectorServiceFactory
			{
				get { return this.m_statisticsCollectorServiceFactory; }
			}

			public void SetStatisticsCollectorServiceFactory(IContextCreationPolicy<CustomResourceWrapper<IStatisticsCollectorService>, HostItemKey> statisticsCollectorServiceFactory)
			{
				this.m_statisticsCollectorServiceFactory = statisticsCollectorServiceFactory;
			}
		}

		private readonly IHostConfigurationManager<HostItemKey, SpaServiceConfiguration>
			m_spaServiceConfigurationManager;
		/// <summary>
		/// Factories called on demand; the first constructor passes ConfigServerFactory.GetInstance
		/// and ConfigSubscriptionsMgrFactory.GetInstance.
		/// </summary>
		private readonly Func<IConfigServer> m_getConfigServer;
		private readonly Func<IConfigSubscriptionsMgr> m_getSubscriptionsManager;
		/// <summary>
		/// Creates the HostServices writer, once in GetInitializationData when that slot is empty
		/// and again on every GetHostCore call.
		/// </summary>
		private readonly ICreationPolicy<IEventLogWriter> m_eventLogWriterFactory;
		/// <summary>
		/// Creates the writer behind InitializationState.LogWriter.
		/// </summary>
		private readonly ICreationPolicy<IEventLogWriter> m_stateInTimeEventLogWriterFactory;
		/// <summary>
		/// Ping settings given both to HostServices and to each state-in-time and statistics
		/// client.
		/// </summary>
		private readonly IServicePingConfiguration m_hostPingConfiguration;
		/// <summary>
		/// Token passed to every service provider, to BackgroundTaskManagerProxy and to
		/// BackgroundTaskManager.
		/// </summary>
		private readonly Ellavan.Spa.Common.CancellationToken m_cancellationToken;

		/// <summary>
		/// Created with the proxy and never reassigned in this class; filled by
		/// GetInitializationData and GetHostCore, released by Dispose.
		/// </summary>
		private volatile HostServices m_hostInitializationData = new HostServices();

		#region Context access helpers

		/// <summary>
		/// Route to the HostServices data; its factory is GetInitializationData unless the
		/// constructor was given another.
		/// </summary>
		private readonly LazyWrapper<IInitializationData> m_contextWrapper;
		private readonly ILockPolicy m_contextLock;

		#endregion Context access helpers

		#region Adapter accessors

		/// <summary>
		/// Created with the proxy and filled by GetInitializationDataAdapter.
		/// </summary>
		private volatile InitializationState m_hostInitializationAdaper = new InitializationState();
		/// <summary>
		/// Route to InitializationState, used by GetAdapterInitializationData.
		/// </summary>
		private readonly LazyWrapper<InitializationState> m_initializationDataAdapter;
		private readonly ILockPolicy m_initializationDataAdapterLock;

		/// <summary>
		/// Copied into InitializationState.ThrottlingPeriod.
		/// </summary>
		private readonly TimeSpan m_throttlingPeriod;
		/// <summary>
		/// May be null; then no force-collect handler is attached.
		/// </summary>
		private readonly IHostManagementCommandProvider _hostManagementCommandProvider;

		#endregion Adapter accessors

		#region Constructors

		/// <summary>
		/// The host on the configuration server of this machine; its services are made on first use.
		/// </summary>
		internal ServiceHostProxy(
			IHostConfigurationManager<HostItemKey, SpaServiceConfiguration> spaServiceConfigurationManager,
			ICreationPolicy<IEventLogWriter> eventLogWriterFactory,
			ICreationPolicy<IEventLogWriter> stateInTimeEventLogWriterFactory,
			IServicePingConfiguration hostPingConfiguration,
			IHostManagementCommandProvider hostManagementCommandProvider,
			TimeSpan throttlingPeriod,
			Ellavan.Spa.Common.CancellationToken cancellationToken)
			: this(spaServiceConfigurationManager, ConfigServerFactory.GetInstance, ConfigSubscriptionsMgrFactory.GetInstance, null,
				eventLogWriterFactory, stateInTimeEventLogWriterFactory, hostPingConfiguration, hostManagementCommandProvider, throttlingPeriod, cancellationToken)
		{
		}

		/// <summary>
		/// Creates both LazyWrapper instances, each with its own MonitorResourceLock, and stores
		/// the dependencies; no service is created here. A non-null
		/// getSpaServiceHostInitializationData replaces GetInitializationData as the source of
		/// m_contextWrapper. However, GetHostCore and GetEventLogSafe still read
		/// m_hostInitializationData directly, and GetInitializationDataAdapter casts the wrapper's
		/// result to HostServices.
		/// </summary>
		internal ServiceHostProxy(
			IHostConfigurationManager<HostItemKey, SpaServiceConfiguration> spaServiceConfigurationManager,
			Func<IConfigServer> getConfigServer,
			Func<IConfigSubscriptionsMgr> getSubscriptionsManager,
			Func<IInitializationData> getSpaServiceHostInitializationData,
			ICreationPolicy<IEventLogWriter> eventLogWriterFactory,
			ICreationPolicy<IEventLogWriter> stateInTimeEventLogWriterFactory,
			IServicePingConfiguration hostPingConfiguration,
			IHostManagementCommandProvider hostManagementCommandProvider,
			TimeSpan throttlingPeriod,
			Ellavan.Spa.Common.CancellationToken cancellationToken)
		{
			this.m_contextLock = new MonitorResourceLock();
			this.m_contextWrapper = new LazyWrapper<IInitializationData>(
				getSpaServiceHostInitializationData ?? new Func<IInitializationData>(GetInitializationData),
				this.m_contextLock);

			this.m_initializationDataAdapterLock = new MonitorResourceLock();
			this.m_initializationDataAdapter = new LazyWrapper<InitializationState>(
				GetInitializationDataAdapter,
				this.m_initializationDataAdapterLock);

			#region Setting up initialization and parameters

			this.m_spaServiceConfigurationManager = spaServiceConfigurationManager;
			this.m_getConfigServer = getConfigServer;
			this.m_getSubscriptionsManager = getSubscriptionsManager;

			this.m_eventLogWriterFactory = eventLogWriterFactory;
			this.m_stateInTimeEventLogWriterFactory = stateInTimeEventLogWriterFactory;
			this.m_hostPingConfiguration = hostPingConfiguration;
			this.m_throttlingPeriod = throttlingPeriod;
			this._hostManagementCommandProvider = hostManagementCommandProvider;

			this.m_cancellationToken = cancellationToken;
			
			#endregion Setting up initialization and parameters
		}

		#endregion Constructors

		#region IDisposable Members

		/// <summary>
		/// Only the managed-dispose path releases HostServices; with disposing false nothing
		/// happens.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (!disposing)
			{
				return;
			}
			this.m_hostInitializationData.Dispose();
		}

		#endregion IDisposable Members

		#region Initialization data accessors

		#region HostServices

		/// <summary>
		/// Fills each empty HostServices slot and returns the same object, so a repeat call creates
		/// only what is still null. Order matters: the root node precedes the license manager, the
		/// lock policy precedes the nodes holder, the writer precedes the adapter, and accessor,
		/// adapter and lock precede the health provider. Example: on a first call every slot is
		/// null and all are built; a later call with every slot filled creates nothing.
		/// </summary>
		private IInitializationData GetInitializationData()
		{
			if (this.m_hostInitializationData.RootNode == null)
			{
				// The config server is fetched again for the accounts cache node below; whether
				// both calls yield one server depends on the factory.
				this.m_hostInitializationData.SetRootNode(new RootNode(this.m_getConfigServer()));
			}

			if (this.m_hostInitializationData.UpdateConfigurationNodesLockPolicy == null)
			{
				this.m_hostInitializationData.SetUpdateConfigurationNodesLockPolicy(GetUpdateConfigurationNodesLockPolicy());
			}

			if (this.m_hostInitializationData.GetConfigurationNodesHolder() == null)
			{
				// The logger is the Common.Logging logger for BackgroundTaskManagerProxy, and the
				// holder takes the lock policy set just above.
				this.m_hostInitializationData.SetConfigurationNodesHolder(GetConfigurationNodesHolder(LogManager.GetLogger<BackgroundTaskManagerProxy>(), this.m_hostInitializationData.UpdateConfigurationNodesLockPolicy));
			}

			if (this.m_hostInitializationData.ConfigurationRootNodeFactory == null)
			{
				this.m_hostInitializationData.SetConfigurationRootNodeFactory(GetConfigurationRootNodeFactory());
			}
			if (this.m_hostInitializationData.AuditArchiveRootNodeFactory == null)
			{
				this.m_hostInitializationData.SetAuditArchiveRootNodeFactory(GetAuditArchiveRootNodeFactory());
			}

			// Constructor arguments are copied in only when the slot is empty; a value already set
			// is kept.
			if (this.m_hostInitializationData.HostConfigurationManager == null)
			{
				this.m_hostInitializationData.SetHostConfigurationManager(this.m_spaServiceConfigurationManager);
			}
			if (this.m_hostInitializationData.ConfigServerFactory == null)
			{
				this.m_hostInitializationData.SetConfigServerFactory(this.m_getConfigServer);
			}
			if (this.m_hostInitializationData.SubscriptionsManagerFactory == null)
			{
				this.m_hostInitializationData.SetSubscriptionsManagerFactory(this.m_getSubscriptionsManager);
			}

			if (this.m_hostInitializationData.LicenseManager == null)
			{
				// Built on this container's root node, with the collector id from
				// ProductInfo.Get().
				this.m_hostInitializationData.SetLicenseManager(new LicenseManager(
					ProductInfo.Get().CollectorId,
					this.m_hostInitializationData.RootNode));
			}

			if (this.m_hostInitializationData.EventLogWriter == null)
			{
				this.m_hostInitializationData.SetEventLogWriter(this.m_eventLogWriterFactory.Create());
			}
			if (this.m_hostInitializationData.GetEventLogAdapter() == null)
			{
				// The adapter gets a lock of its own and an empty string array.
				this.m_hostInitializationData.SetEventLogAdapter(new EventLogAdapter(
					this.m_hostInitializationData.EventLogWriter,
					new MonitorResourceLock(),
					new string[0]));
			}

			if (this.m_hostInitializationData.HealthDataAccessor == null)
			{
				this.m_hostInitializationData.SetHealthDataAccessor(GetHealthDataAccessor());
			}
			if (this.m_hostInitializationData.HealthDataProviderLock == null)
			{
				this.m_hostInitializationData.SetHealthDataProviderLock(new MonitorResourceLock());
			}
			if (this.m_hostInitializationData.HealthProvider == null)
			{
				// The health provider writes through the adapter created above and guards itself
				// with HealthDataProviderLock.
				this.m_hostInitializationData.SetHealthProvider(GetHealthDataProvider(
					this.m_hostInitializationData.HealthDataAccessor,
					this.m_hostInitializationData.GetEventLogAdapter(),
					this.m_hostInitializationData.HealthDataProviderLock));
			}

			if (this.m_hostInitializationData.TaskServicePingConfiguration == null)
			{
				this.m_hostInitializationData.SetTaskServicePingConfiguration(this.m_hostPingConfiguration);
			}
			if (this.m_hostInitializationData.AccountsCacheNode == null)
			{
				this.m_hostInitializationData.SetAccountsCacheNode(GetAccountsCacheNode(this.m_getConfigServer()));
			}

			if (this.m_hostInitializationData.DataPathResolver == null)
			{
				this.m_hostInitializationData.SetDataPathResolver(GetDataPathResolver());
			}

			// All three event level sources are built by the status storage factory from
			// ProductInfo.Get().
			if (this.m_hostInitializationData.ContainerSitLogEventLevelProvider == null)
			{
				this.m_hostInitializationData.SetContainerSitLogEventLevelProvider(Ellavan.Spa.Sit.StatusStorage.Factory.GetContainerEventLevelProvider(GetProductInfo()));
			}
			if (this.m_hostInitializationData.ContainerItemsSitLogEventLevelsProvider == null)
			{
				this.m_hostInitializationData.SetContainerItemsSitLogEventLevelsProvider(Ellavan.Spa.Sit.StatusStorage.Factory.GetContainerItemsEventLevelsProvider(GetProductInfo()));
			}
			if (this.m_hostInitializationData.ContainerSitMailEventLevelStorage == null)
			{
				this.m_hostInitializationData.SetContainerSitMailEventLevelStorage(Ellavan.Spa.Sit.StatusStorage.Factory.GetContainerSitMailEventLevelStorage(GetProductInfo()));
			}

			return this.m_hostInitializationData;
		}

		/// <summary>
		/// Each call returns a new MonitorResourceLock.
		/// </summary>
		private static ILockPolicy GetUpdateConfigurationNodesLockPolicy()
		{
			return new MonitorResourceLock();
		}

		private static IConfigurationNodesHolder GetConfigurationNodesHolder(
			ILog selfLog,
			ILockPolicy updateConfigurationNodesLockPolicy)
		{
			return ConfigurationProviderFactory.GetConfigurationNodesHolder(
				selfLog,
				updateConfigurationNodesLockPolicy);
		}

		private static IContextCreationPolicy<IConfigurationRootNode, IRootNode> GetConfigurationRootNodeFactory()
		{
			return ContextCreationPolicyFactory.Create<IConfigurationRootNode, IRootNode>(
				rootNode => new ConfigurationRootNode2(rootNode.GetConfigurationNode(), true));
		}

		private static IContextCreationPolicy<IAuditArchiveRootNode, IRootNode> GetAuditArchiveRootNodeFactory()
		{
			return ContextCreationPolicyFactory.Create<IAuditArchiveRootNode, IRootNode>(
				rootNode => new AuditArchiveRootNode2(rootNode.GetAuditArchiveNode(), true));
		}

		/// <summary>
		/// The factory uses the given lock; the log is handed over inside a ResourceWrapper whose
		/// second argument is false.
		/// </summary>
		private static IHealthDataProvider GetHealthDataProvider(
			IStorageAccessor<HostHealthData> storageAccessor,
			IDataSetWriter<LogEventInfo> healthDataProviderLog,
			ILockPolicy healthDataProviderLock)
		{
			return new HostHealthDataProviderFactory(healthDataProviderLock)
				.Create(
					storageAccessor,
					new ResourceWrapper<IDataSetWriter<LogEventInfo>>(healthDataProviderLog, false));
		}

		/// <summary>
		/// Finds the health data file under the managed-objects configuration path and returns an
		/// accessor for it. When the file is missing, the accessor is seeded with a default
		/// HostHealthData at the current version. The factory here has its own lock, separate from
		/// HealthDataProviderLock.
		/// </summary>
		private static IStorageAccessor<HostHealthData> GetHealthDataAccessor()
		{
			var dataFileName = Ellavan.Spa.Common.Core.HostHealth.HostHealthDataProviderFactory.GetDefaultFileName(
				Ellavan.Spa.Core.ProductConfigurationHelper.GetManagedObjectsConfigurationPath());
			var storageAccessor = new HostHealthDataProviderFactory(new MonitorResourceLock()).GetDefaultStorageAccessor(dataFileName);

			if (!File.Exists(dataFileName))
			{
				// Файла данных health нет -
				// предположим, что WinService только что установлен.
				// Следовательно, инициализируем storageAccessor значением по умолчанию.
				storageAccessor.Set(new HostHealthData(HealthData.GetCurrentVersion()));
			}
			return storageAccessor;
		}

		/// <summary>
		/// Each call builds a new AccountsCacheNode over the given server.
		/// </summary>
		private static IAccountsCacheNode GetAccountsCacheNode(IConfigServer configServer)
		{
			var result = new AccountsCacheNode(
				configServer);

			return result;
		}

		private static IDataPathResolver GetDataPathResolver()
		{
			return Ellavan.Spa.Common.Core.ProductConfigurationHelper.DataPathResolver;
		}

		#endregion HostServices

		#region InitializationState

		/// <summary>
		/// Fills each empty InitializationState slot and returns the same object. Its own values
		/// come first; the holder, configuration manager and both service factories come from
		/// m_contextWrapper.Get(), so this also triggers HostServices initialization. The cast to
		/// HostServices throws InvalidCastException if the wrapper yields any other
		/// IInitializationData type.
		/// </summary>
		private InitializationState GetInitializationDataAdapter()
		{
			if (m_hostInitializationAdaper.AuditedSystemId == null)
			{
				m_hostInitializationAdaper.SetAuditedSystemId(SpaCollectorNode.Name);
			}

			// A configured period of zero reads as unset here and is copied again on each call,
			// with no change of value.
			if (m_hostInitializationAdaper.ThrottlingPeriod == TimeSpan.Zero)
			{
				m_hostInitializationAdaper.SetThrottlingPeriod(m_throttlingPeriod);
			}

			if (m_hostInitializationAdaper.LicenseManager == null)
			{
				// A separate license manager from the one in HostServices, with its own RootNode.
				m_hostInitializationAdaper.SetLicenseManager(GetLicenseManager());
			}

			if (m_hostInitializationAdaper.ProductInfo == null)
			{
				m_hostInitializationAdaper.SetProductInfo(GetProductInfo());
			}

			if (m_hostInitializationAdaper.StateInTimeLogEventFactory == null)
			{
				m_hostInitializationAdaper.SetStateInTimeLogEventFactory(GetStateInTimeLogEventFactory());
			}

			if (m_hostInitializationAdaper.LogWriter == null)
			{
				// Must follow the event factory, whose special insertion string ids the writer
				// takes.
				m_hostInitializationAdaper.LogWriter = GetLogWriter(m_stateInTimeEventLogWriterFactory, m_hostInitializationAdaper.StateInTimeLogEventFactory);
			}

			if (m_hostInitializationAdaper.ConfigurationsNodeHolder == null)
			{
				m_hostInitializationAdaper.SetConfigurationsNodeHolder(((HostServices)m_contextWrapper.Get()).GetConfigurationNodesHolder());
			}
			if (m_hostInitializationAdaper.HostConfigurationManager == null)
			{
				m_hostInitializationAdaper.SetHostConfigurationManager(m_contextWrapper.Get().HostConfigurationManager);
			}

			if (m_hostInitializationAdaper.StateInTimeServiceFactory == null)
			{
				m_hostInitializationAdaper.SetStateInTimeServiceFactory(GetStateInTimeServiceFactory(m_hostPingConfiguration, m_contextWrapper.Get().HostConfigurationManager));
			}
			if (m_hostInitializationAdaper.StatisticsCollectorServiceFactory == null)
			{
				m_hostInitializationAdaper.SetStatisticsCollectorServiceFactory(GetStatisticsCollectorServiceFactory(m_hostPingConfiguration, m_contextWrapper.Get().HostConfigurationManager));
			}

			return m_hostInitializationAdaper;
		}

		/// <summary>
		/// Builds a new RootNode and LicenseManager on every call, from
		/// ConfigServerFactory.GetInstance rather than the factory given to the constructor.
		/// </summary>
		private static ILicenseManager GetLicenseManager()
		{
			var root = new RootNode(ConfigServerFactory.GetInstance());
			return new LicenseManager(ProductInfo.Get().CollectorId, root);
		}

		private static IProductInfo GetProductInfo()
		{
			return ProductInfo.Get();
		}

		/// <summary>
		/// Wraps a new writer from the given factory in an EventLogAdapter with its own lock and an
		/// empty string array. It then decorates that adapter with the special insertion string ids
		/// of the state-in-time event factory.
		/// </summary>
		private static IDataSetWriter<LogEventInfo> GetLogWriter(ICreationPolicy<IEventLogWriter> eventLogWriterFactory, IStateInTimeLogEventFactory stateInTimeLogEventFactory)
		{
			var eventLogAdapter = new EventLogAdapter(eventLogWriterFactory.Create(), new MonitorResourceLock(), new string[0]);
			var logWriter = new EventWriterSpecialInsertionStringDecorator(eventLogAdapter, stateInTimeLogEventFactory.GetSpecialInsertionStringIds());
			return logWriter;
		}

		private static IStateInTimeLogEventFactory GetStateInTimeLogEventFactory()
		{
			return new StateInTimeLogEventFactory();
		}

		/// <summary>
		/// Returns a policy that creates the state-in-time service for a HostItemKey only when
		/// asked, capturing the ping settings and configuration manager given here.
		/// </summary>
		private IContextCreationPolicy<CustomResourceWrapper<IStateInTimeService>, HostItemKey> GetStateInTimeServiceFactory(IServicePingConfiguration servicePingConfiguration, IHostConfigurationManager<HostItemKey, SpaServiceConfiguration> spaServiceConfigurationManager)
		{
			return new ContextCreationPolicyAdapter<CustomResourceWrapper<IStateInTimeService>, HostItemKey>(
				key => GetStateInTimeService(key, servicePingConfiguration, spaServiceConfigurationManager));
		}

		/// <summary>
		/// Looks up the item's configuration and maps it to a provider config file under the
		/// managed-objects configuration path. It then asks Clients.Factory for a service provider
		/// with the ping settings and cancellation token. Example: a key with no configuration
		/// throws KeyNotFoundException naming that key, and no provider is created.
		/// </summary>
		private CustomResourceWrapper<IStateInTimeService> GetStateInTimeService(HostItemKey key, IServicePingConfiguration servicePingConfiguration, IHostConfigurationManager<HostItemKey, SpaServiceConfiguration> spaServiceConfigurationManager)
		{
			var spaServiceConfiguration = spaServiceConfigurationManager.TryGetItemByKey(key);

			if (spaServiceConfiguration == null)
			{
				throw new KeyNotFoundException(string.Format("Configuration is not found for item {0}", key));
			}
			return Clients.Factory.GetServiceProvider(new ConfigurationManager(Ellavan.Spa.Core.ProductConfigurationHelper.GetManagedObjectsConfigurationPath()).GetProviderConfigFileName(spaServiceConfiguration), servicePingConfiguration, this.m_cancellationToken)
				.GetStateInTimeService();
		}

		/// <summary>
		/// Same shape as the state-in-time factory, producing statistics collector services per
		/// HostItemKey.
		/// </summary>
		private IContextCreationPolicy<CustomResourceWrapper<IStatisticsCollectorService>, HostItemKey> GetStatisticsCollectorServiceFactory(IServicePingConfiguration servicePingConfiguration, IHostConfigurationManager<HostItemKey, SpaServiceConfiguration> spaServiceConfigurationManager)
		{
			return new ContextCreationPolicyAdapter<CustomResourceWrapper<IStatisticsCollectorService>, HostItemKey>(
				key => GetStatisticsCollectorService(key, servicePingConfiguration, spaServiceConfigurationManager));
		}

		/// <summary>
		/// Same lookup, error and provider path as GetStateInTimeService, ending in
		/// GetStatisticsCollectorService.
		/// </summary>
		private CustomResourceWrapper<IStatisticsCollectorService> GetStatisticsCollectorService(HostItemKey key, IServicePingConfiguration servicePingConfiguration, IHostConfigurationManager<HostItemKey, SpaServiceConfiguration> spaServiceConfigurationManager)
		{
			var spaServiceConfiguration = spaServiceConfigurationManager.TryGetItemByKey(key);

			if (spaServiceConfiguration == null)
			{
				throw new KeyNotFoundException(string.Format("Configuration is not found for item {0}", key));
			}

			return Clients.Factory.GetServiceProvider(new ConfigurationManager(Ellavan.Spa.Core.ProductConfigurationHelper.GetManagedObjectsConfigurationPath()).GetProviderConfigFileName(spaServiceConfiguration), servicePingConfiguration, this.m_cancellationToken)
				.GetStatisticsCollectorService();
		}

		#endregion InitializationState

		/// <summary>
		/// Handed to BackgroundTaskManagerProxy; each call goes through
		/// m_initializationDataAdapter.
		/// </summary>
		private Ellavan.Spa.Sit.Host.IInitializationData GetAdapterInitializationData()
		{
			return this.m_initializationDataAdapter.Get();
		}

		#endregion Initialization data accessors

		/// <summary>
		/// Under m_contextLock, builds a fresh event log writer and adapter, disposing earlier ones
		/// through SetNode. It then creates the background task manager proxy and manager and hooks
		/// the force-collect command to the proxy. The virtual overload is called after the lock is
		/// released. Calling this again replaces the writer, adapter and manager and adds another
		/// command handler.
		/// </summary>
		protected override IServiceHost GetHostCore()
		{
			using (new AutoLock(this.m_contextLock))
			{
				// The writer is stored before the adapter so that the adapter wraps the new
				// writer.
				this.m_hostInitializationData.SetEventLogWriter(this.m_eventLogWriterFactory.Create());
				this.m_hostInitializationData.SetEventLogAdapter(new EventLogAdapter(
					this.m_hostInitializationData.EventLogWriter,
					new MonitorResourceLock(),
					new string[0]));

				var backgroundTaskManagerProxy = GetBackgroundTaskManagerProxy();

				this.m_hostInitializationData.SetBackgroundTaskManager(GetBackgroundTaskManager(backgroundTaskManagerProxy, this.m_hostInitializationData.GetEventLogAdapter()));

				this.AttachToBackgroundTaskManager(backgroundTaskManagerProxy);
			}

			// Passes the manager and adapter just stored; the default overload reads the same
			// values from m_hostInitializationData.
			return this.GetHostCore(this.m_hostInitializationData.GetBackgroundTaskManager(), this.m_hostInitializationData.GetEventLogAdapter());
		}

		/// <summary>
		/// Builds a ServiceHost from the values stored in m_hostInitializationData, not from its
		/// arguments; an override that wants the arguments must use them itself.
		/// </summary>
		protected virtual IServiceHost GetHostCore(
			IBackgroundTaskManager backgroundTaskManager,
			IDataSetWriter<LogEventInfo> eventLog)
		{
			return new ServiceHost(
				this.m_hostInitializationData.GetBackgroundTaskManager(),
				this.m_hostInitializationData.GetEventLogAdapter());
		}

		/// <summary>
		/// Logs through GetEventLogUnsafe, then lets the base class decide the return value.
		/// </summary>
		protected override bool HandleOpenError(
			Exception exception)
		{
			this.WriteUnexpectedError(exception);

			return base.HandleOpenError(
				exception);
		}

		/// <summary>
		/// Same handling as HandleOpenError.
		/// </summary>
		protected override bool HandleCloseError(
			Exception exception)
		{
			this.WriteUnexpectedError(exception);

			return base.HandleCloseError(exception);
		}

		/// <summary>
		/// Uses the adapter only and logs just the exception message, while the other two handlers
		/// pass the whole exception.
		/// </summary>
		protected override bool HandleTimeoutReachedCloseError(
			TimeSpan timeout,
			Exception exception)
		{
			var eventLog = this.GetEventLogSafe();
			if (eventLog != null)
			{
				LogUtils.LogEvent(eventLog, HostEventsHelper.GetCommonServiceUnexpectedError(exception.Message));
			}

			return base.HandleTimeoutReachedCloseError(timeout, exception);
		}

		/// <summary>
		/// Returns the health provider when present, otherwise the event log adapter. Both are null
		/// until GetInitializationData or GetHostCore has run, and then callers log nothing.
		/// </summary>
		private IDataSetWriter<LogEventInfo> GetEventLogUnsafe()
		{
			IDataSetWriter<LogEventInfo> eventLog;

			using (new AutoLock(this.m_contextLock))
			{
				eventLog = this.m_hostInitializationData.HealthProvider != null ? (IDataSetWriter<LogEventInfo>) this.m_hostInitializationData.HealthProvider : this.m_hostInitializationData.GetEventLogAdapter();
			}

			return eventLog;
		}

		/// <summary>
		/// The proxy gets its InitializationState through a CreationPolicyAdapter over
		/// GetAdapterInitializationData, so that data is built only when the proxy asks for it.
		/// </summary>
		private BackgroundTaskManagerProxy GetBackgroundTaskManagerProxy()
		{
			var initializationDataProvider = new CreationPolicyAdapter<Ellavan.Spa.Sit.Host.IInitializationData>(
				this.GetAdapterInitializationData);

			return new BackgroundTaskManagerProxy(
				initializationDataProvider,
				this.m_cancellationToken);
		}

		/// <summary>
		/// The manager receives the proxy, HostServices through m_contextWrapper, the given event
		/// log, a factory making a new TimerTaskScheduler per call, and the cancellation token.
		/// </summary>
		private IBackgroundTaskManager GetBackgroundTaskManager(
			BackgroundTaskManagerProxy backgroundTaskManagerProxy,
			IDataSetWriter<LogEventInfo> eventLog)
		{
			var result = new BackgroundTaskManager(
				backgroundTaskManagerProxy,
				new CreationPolicyAdapter<IInitializationData>(
					() => this.m_contextWrapper.Get()),
				eventLog,
				new CreationPolicyAdapter<ITimerTaskScheduler>(() => new TimerTaskScheduler()),
				this.m_cancellationToken);

			// On a manual default collection the proxy's caches are cleared first, then failed
			// items of the event's container are collected again.
			result.ManualDefaultDataCollectionTriggered += (s, e) =>
			{
				backgroundTaskManagerProxy.ClearCaches();
				backgroundTaskManagerProxy.CollectFailedItems(e.ContainerId);
			};

			return result;
		}

		/// <summary>
		/// Forwards each force-collect command to the proxy for the event's container and item;
		/// with no command provider nothing is attached, and handlers are only ever added here.
		/// </summary>
		private void AttachToBackgroundTaskManager(BackgroundTaskManagerProxy backgroundTaskManagerProxy)
		{
			if (this._hostManagementCommandProvider != null)
			{
				this._hostManagementCommandProvider.OnForceCollectSit += (sender, e) => backgroundTaskManagerProxy.CollectSit(e.ContainerId, e.Item);
			}
		}

		/// <summary>
		/// Prefers the health provider as the log; if neither log exists yet the error is dropped.
		/// </summary>
		private void WriteUnexpectedError(
			Exception exception)
		{
			var eventLog = this.GetEventLogUnsafe();
			if (eventLog != null)
			{
				HostLogUtils.LogCommonServiceUnexpectedError(eventLog, exception);
			}
		}

		/// <summary>
		/// Reads only the event log adapter, never the health provider.
		/// </summary>
		private IDataSetWriter<LogEventInfo> GetEventLogSafe()
		{
			IDataSetWriter<LogEventInfo> eventLog;

			using (new AutoLock(this.m_contextLock))
			{
				eventLog = this.m_hostInitializationData.GetEventLogAdapter();
			}

			return eventLog;
		}
	}
}

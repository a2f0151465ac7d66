/*
 * Builds and runs one service instance, identified by a GUID string, by wrapping an inner
 * ServiceHost and supplying the components it needs, most of them created lazily. Open logs
 * product details, then runs Initialize once; Initialize builds the managed object node, event
 * writers and two task managers, then the inner host, and Open, Close and Dispose forward to that
 * host. The task managers receive callbacks instead of ready objects: GetHostContext and
 * EnsureHostContextDataInitialized fill the remaining members of HostComponentSet and
 * HostInitializationData on first request, each guarded by a volatile flag and a lock and checked
 * both before and after taking it. HostInitializationData takes its lock policy, configuration
 * policy, nodes holder and status provider from the same HostComponentSet, so both holders share
 * those objects. HostComponentSet disposes a previous component whenever one of its disposable
 * members is replaced, and disposes the members its Dispose method names.
 */
using Common.Logging;
using System;
using System.IO;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.ContextFactory;
using Ellavan.Spa.Common.ContextProvider;
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Common.Core.Configurations;
using Ellavan.Spa.Common.Core.Configurations.Nodes;
using Ellavan.Spa.Common.Core.StorageAccessors;
using Ellavan.Spa.Common.Core.Health;
using Ellavan.Spa.Common.Core.HostHealth;
using Ellavan.Spa.Common.Core.ItemHealth;
using Ellavan.Spa.Common.Core.License;
using Ellavan.Spa.Common.Core.Logging;
using Ellavan.Spa.Common.Data;
using Ellavan.Spa.Common.Sit.Config.External;
using Ellavan.Spa.Common.Sit.Config.Provider;
using Ellavan.Spa.Common.Sit.StatusStorage.StatusProvider;
using Ellavan.Spa.Common.Sit.Task.Container;
using Ellavan.Spa.Common.UserAgent.Cache;
using Ellavan.Spa.Common.UserAgent.Handler;
using Ellavan.Spa.Common.UserAgent.Interfaces;
using Ellavan.Spa.Common.UserAgent.Parser;
using Ellavan.Spa.Core.Logging;
using Ellavan.Common.DataPathResolver;
using Ellavan.O365.Spa.App.Configurations;
using Ellavan.O365.Spa.Core;
using Ellavan.O365.Spa.Core.Configurations;
using Ellavan.O365.Spa.Core.License;
using Ellavan.O365.Spa.Core.Logging;
using Ellavan.O365.Spa.Core.Services;
using Ellavan.O365.Spa.Core.Tasks;
using Ellavan.O365.Spa.Sit.Config;
using Ellavan.O365.Spa.Sit.Config.External;
using Ellavan.O365.Spa.Sit.Container;
using Ellavan.AuditCore;
using O365Nodes = Ellavan.O365.Spa.Core.Configurations.Nodes;

/// <summary>
///     Host is initialized during it's first opening.
///     Other host members are initialized as they are required.
/// </summary>
internal sealed class SpaServiceHost : IServiceHost
{
    #region Fields

    /// <summary>
    /// Class-level logger; in this class it is used only for the warning that Close writes when the
    /// inner host times out.
    /// </summary>
    private static readonly Common.Logging.ILog logger = LogManager.GetCurrentClassLogger();

    /// <summary>
    /// Expected to be a GUID string. InitializeHostImpl and EnsureContextActualized pass it to new
    /// Guid, which throws for any other format. It also serves as the managed object's Name and as
    /// the first container name of the host event writer.
    /// </summary>
    private readonly string _instanceId;

    /// <summary>
    /// Source of per-item InstanceConfiguration. GetInstanceConfiguration looks items up here by
    /// HostItemKey, and both initialization holders keep a reference to it.
    /// </summary>
    private readonly IHostConfigurationManager<HostItemKey, InstanceConfiguration>
        _instancesConfigurationManager;

    /// <summary>
    /// Produces a new IEventLogWriter on each CreateEventLogWriter call, and is also handed to
    /// DataCollectionTaskManager.
    /// </summary>
    private readonly ICreationPolicy<IEventLogWriter> _mainEventLogCreationPolicy;
    /// <summary>
    /// Read only in EnsureHostActualized, and only when the initialization data has no log writer
    /// at that point.
    /// </summary>
    private readonly ICreationPolicy<IEventLogWriter> _inMemoryEventLogCreationPolicy;
    /// <summary>
    /// Builds the "service unexpected error" events that LogServiceError and the Close timeout path
    /// write.
    /// </summary>
    private readonly IHostLogEventFactory _hostLogEventFactory;
    /// <summary>
    /// Only its ErrorsThrottling.NextIOExceptionPeriodMsec value is read, to set the throttling
    /// period in EnsureHostActualized.
    /// </summary>
    private readonly ConfigSectionHandler _hostConfiguration;
    /// <summary>
    /// Passed unchanged to both task managers created in InitializeHostImpl.
    /// </summary>
    private readonly CancellationToken _cancellationToken;

    /// <summary>
    /// Null until InitializeHostImpl finishes. Open, Close and Dispose check it for null, so
    /// calling them before initialization forwards nothing.
    /// </summary>
    private IServiceHost _innerHost;

    /// <summary>
    /// Assigned only in the constructor, so every callback and every holder built from it works on
    /// this one component set.
    /// </summary>
    private volatile HostComponentSet _context;
    private volatile HostInitializationData _initializationData;
    /// <summary>
    /// Set by Initialize once InitializeHostImpl returns.
    /// </summary>
    private volatile bool _hostActualized;
    /// <summary>
    /// Set by GetHostContext after EnsureContextActualized completes under _lockPolicy.
    /// </summary>
    private volatile bool _hostInitializing;
    /// <summary>
    /// Set by EnsureWatchersInitialized after EnsureWatchersActualized completes under _lockPolicy.
    /// The constructor does not assign it, so it starts at the default false.
    /// </summary>
    private volatile bool _watchersInitializing;
    /// <summary>
    /// Set by EnsureHostContextDataInitialized, not by EnsureWatchersInitialized, after
    /// EnsureHostActualized completes under _lockPolicy2.
    /// </summary>
    private volatile bool _watchersActualized;
    /// <summary>
    /// Taken by both GetHostContext and EnsureWatchersInitialized, so EnsureContextActualized and
    /// EnsureWatchersActualized, which fill overlapping members, never run at the same time through
    /// these paths.
    /// </summary>
    private readonly ILockPolicy _lockPolicy;
    /// <summary>
    /// Taken only by EnsureHostContextDataInitialized. EnsureHostActualized, which runs while this
    /// lock is held, then takes _lockPolicy through EnsureWatchersInitialized, so in this class the
    /// nesting order is always _lockPolicy2 first, then _lockPolicy.
    /// </summary>
    private readonly ILockPolicy _lockPolicy2;

    #endregion

    public SpaServiceHost(
        string instanceId,
        IHostConfigurationManager<HostItemKey, InstanceConfiguration> instancesConfigurationManager,
        ICreationPolicy<IEventLogWriter> mainEventLogCreationPolicy,
        ICreationPolicy<IEventLogWriter> inMemoryEventLogCreationPolicy,
        IHostLogEventFactory hostLogEventFactory,
        ConfigSectionHandler hostConfiguration,
        CancellationToken cancellationToken)
    {
        // The checks run in this order, so when several arguments are null only the first one is
        // reported. instanceId and inMemoryEventLogCreationPolicy are stored without a check.
        if (instancesConfigurationManager == null)
        {
            throw new ArgumentNullException(ResourceStringDecoder.GetString(2078695677));
        }

        if (hostLogEventFactory == null)
        {
            throw new ArgumentNullException(ResourceStringDecoder.GetString(2078695670));
        }

        if (mainEventLogCreationPolicy == null)
        {
            throw new ArgumentNullException(ResourceStringDecoder.GetString(2078695659));
        }

        if (hostConfiguration == null)
        {
            throw new ArgumentNullException(ResourceStringDecoder.GetString(2078695644));
        }

        _instanceId = instanceId;
        _instancesConfigurationManager = instancesConfigurationManager;
        _mainEventLogCreationPolicy = mainEventLogCreationPolicy;
        _inMemoryEventLogCreationPolicy = inMemoryEventLogCreationPolicy;
        _hostLogEventFactory = hostLogEventFactory;
        _hostConfiguration = hostConfiguration;
        _cancellationToken = cancellationToken;
        // Both holders exist from construction on, so Dispose and LogServiceError can call into
        // _context even if Open never ran; in that case its getters simply return null.
        _context = new HostComponentSet();
        _initializationData = new HostInitializationData();
        _hostActualized = false;
        _hostInitializing = false;
        _watchersActualized = false;
        // Two separate lock objects let the initialization data build while the component set is
        // being built. The nested call from EnsureHostActualized is the only place where one is
        // taken inside the other.
        _lockPolicy = new MonitorResourceLock();
        _lockPolicy2 = new MonitorResourceLock();
    }

    #region Operations / Events

    /// <summary>
    ///     Forces to wait until host is initialized
    /// </summary>
    public void Initialize()
    {
        // The flag is read without a lock and set only after InitializeHostImpl returns. If that
        // method throws, the next call runs it again, and the context setters dispose whatever the
        // failed attempt had already stored.
        if (!_hostActualized)
        {
            InitializeHostImpl();
            _hostActualized = true;
        }
    }

    public void Open()
    {
        try
        {
            // Product and system information is logged before initialization, so it is written
            // even when Initialize then fails.
            var productInfo = ProductInfo.Get();
            SystemInfoLogger.LogCommonInfo(productInfo);

            Initialize();

            if (_innerHost != null)
            {
                _innerHost.Open();
            }
        }
        catch (Exception exception)
        {
            // The error is logged through the health provider or host writer, whichever exists,
            // and the bare throw rethrows the original exception with its stack intact.
            LogServiceError(exception);
            throw;
        }
    }

    public void Close(TimeSpan timeout)
    {
        try
        {
            // When Open has never initialized the host, Close does nothing.
            if (_innerHost != null)
            {
                _innerHost.Close(timeout);
            }
        }
        catch (TimeoutException exception)
        {
            // A timeout is not rethrown: it produces a logger warning plus a service error event
            // on the host event writer, and Close then returns normally.
            logger.Warn(ResourceStringDecoder.GetString(2078695633));
            var logWriter = _context.GetHostEventWriter();
            if (logWriter != null)
            {
                var logEvent = _hostLogEventFactory.GetServiceUnexpectedError(exception.Message);
                LogUtils.LogEvent(logWriter, logEvent);
            }
        }
        catch (Exception exception)
        {
            // Any other failure is logged as a service error and rethrown to the caller.
            LogServiceError(exception);
            throw;
        }
    }

    public void Dispose()
    {
        // The inner host is disposed before the component set, so it stops before the task
        // managers and writers it was given are disposed by _context.Dispose.
        if (_innerHost != null)
        {
            _innerHost.Dispose();
        }

        _context.Dispose();
    }

    public IEventLogWriter CreateEventLogWriter()
    {
        // Returns a new writer on every call; InitializeHostImpl and EnsureContextActualized store
        // the result in the context, which then owns and disposes it.
        return _mainEventLogCreationPolicy.Create();
    }

    #endregion

    #region Inner Operations / Events

    /// <summary>
    ///     Initializes host itself ant it's context data
    /// </summary>
    private void InitializeHostImpl()
    {
        // Order matters here: the event log writer must be stored before the host writer is built
        // on top of it, and the host writer must exist before the task managers and the
        // initialization data receive it.
        _context.SetManagedObjectNode(new O365Nodes.ManagedObjectNode(
            CreateDefaultConfigServerFactory, _instanceId, new MonitorResourceLock()));
        _context.SetEventLogWriter(CreateEventLogWriter());
        _context.SetHostEventWriter(CreateHostManagedObjectEventWriter(_context.GetEventLogWriter(), _instanceId));
        // Starts as the instance id. EnsureContextActualized and UpdateManagedObject later replace
        // it with the managed object's display name.
        _context.GetHostEventWriter().ContainerName = _instanceId;
        _context.SetConfigServerFactory(CreateDefaultConfigServerFactory);

        // Because the initialization data receives the host event writer here, the in-memory
        // fallback writer in EnsureHostActualized is used only if this value is null.
        _initializationData.SetLogWriter(_context.GetHostEventWriter());

        // The task manager receives GetHostContext wrapped as a creation policy, so the full
        // component set is built the first time the task manager asks for it. UpdateManagedObject
        // is passed as a callback that refreshes names from configuration.
        var taskManager = new DataCollectionTaskManager(
            new CreationPolicyAdapter<IAppServices>(GetHostContext),
            UpdateManagedObject,
            _context.GetHostEventWriter(),
            _hostLogEventFactory,
            _mainEventLogCreationPolicy,
            _cancellationToken);

        // The proxy is keyed by the instance GUID and obtains its initialization data lazily
        // through EnsureHostContextDataInitialized.
        var backgroundTaskManager = new BackgroundTaskManagerProxy(
            new Guid(_instanceId),
            new CreationPolicyAdapter<HostInitializationData>(EnsureHostContextDataInitialized),
            _cancellationToken);

        // Each time the data collection manager schedules a task whose snapshot is enabled, the
        // background proxy is asked to collect failed items. Disabled snapshots trigger nothing.
        taskManager.AddTaskScheduledHandler((sender, args) =>
        {
            if (args.GetSnapshot().IsEnabled())
            {
                backgroundTaskManager.CollectFailedItems();
            }
        });

        // Storing both managers in the context makes it their owner, and ServiceHost receives them
        // back from the context.
        _context.SetBackgroundTaskManager(taskManager);
        _context.SetContainerTaskManager(backgroundTaskManager);

        _innerHost = new ServiceHost(
            _context.GetBackgroundTaskManager(),
            _context.GetContainerTaskManager(),
            _context.GetHostEventWriter(),
            _hostLogEventFactory);
    }

    /// <summary>
    /// Every member is created only while it is still null, so anything already stored by
    /// InitializeHostImpl or EnsureWatchersActualized is kept. The order of steps follows the
    /// dependencies: RootNode before both license managers, the managed object node before the
    /// managed object, the managed object before the host writer's container name, the host writer
    /// before the health providers, and both lock policies before the configuration policy and the
    /// nodes holder.
    /// </summary>
    private void EnsureContextActualized()
    {
        if (_context.LockPolicy() == null)
        {
            _context.SetLockPolicy(CreateSynchronizationPolicy());
        }

        if (_context.ConfigurationRootCreationPolicy() == null)
        {
            // A creation policy is stored rather than a node; its lambda builds a new
            // caching-wrapped ConfigurationRootNode from the config server each time it is
            // invoked.
            _context.SetRootNodePolicy(
                CreateDefaultUserActivityConfigurationRootNodeFactory(CreateDefaultConfigServerFactory));
        }

        if (_context.AuditArchiveRootCreationPolicy() == null)
        {
            _context.SetAuditArchivePolicy(CreateDefaultAuditArchiveRootNodeFactory(CreateDefaultConfigServerFactory));
        }

        if (_context.RootNode() == null)
        {
            // Unlike the two policies above, the root node is created at once, using the config
            // server instance from ConfigServerFactory.GetInstance.
            _context.SetRootNode(new RootNode(CreateDefaultConfigServerFactory()));
        }

        if (_context.ConfigServerFactory() == null)
        {
            _context.SetConfigServerFactory(CreateDefaultConfigServerFactory);
        }

        if (_context.SubscriptionsManagerFactory() == null)
        {
            _context.SetSubscriptionsFactory(ConfigSubscriptionsMgrFactory.GetInstance);
        }

        if (_context.HostConfigurationManager2() == null)
        {
            _context.SetHostConfigurationManager(_instancesConfigurationManager);
        }

        if (_context.LicenseManager2() == null)
        {
            // Both license managers share the context's RootNode, which must already be set by the
            // step above.
            _context.SetLicenseManager(new LicenseManager(_context.RootNode()));
        }

        if (_context.SecondaryLicenseManager() == null)
        {
            _context.SetAicLicenseManager(new AicLicenseManager(_context.RootNode()));
        }

        if (_context.GetManagedObjectNode() == null)
        {
            _context.SetManagedObjectNode(new O365Nodes.ManagedObjectNode(
                CreateDefaultConfigServerFactory, _instanceId, new MonitorResourceLock()));
        }

        if (_context.ManagedObjectInstance() == null)
        {
            // Name comes from _instanceId and DisplayName from the managed object node, through
            // CreateDefaultManagedObject.
            _context.SetManagedObject(CreateDefaultManagedObject(_context.GetManagedObjectNode(), _instanceId));
        }

        if (_context.GetEventLogWriter() == null)
        {
            _context.SetEventLogWriter(CreateEventLogWriter());
        }

        if (_context.GetHostEventWriter() == null)
        {
            // Runs only if InitializeHostImpl did not create a writer. In the usual path the else
            // branch applies, and only the container name switches from the instance id to the
            // display name.
            _context.SetHostEventWriter(CreateHostManagedObjectEventWriter(
                _context.GetEventLogWriter(), _context.ManagedObjectInstance().DisplayName));
        }
        else
        {
            _context.GetHostEventWriter().ContainerName = _context.ManagedObjectInstance().DisplayName;
        }

        if (_context.HealthDataProvider() == null)
        {
            _context.SetHealthDataProvider(CreateHostHealthProvider(_context.GetHostEventWriter(), _instanceId));
        }

        // Assigned outside the null check, so a provider that already existed also receives a new
        // exclusion filter.
        _context.HealthDataProvider().ExcludeFilter = CreateExcludeEventsFilter();

        if (_context.HealthContextFactory() == null)
        {
            // Receives the host event writer, so item health events go through the same writer as
            // host events.
            _context.SetHealthContextFactory(CreateItemHealthDataProviderFactory(_context.GetHostEventWriter()));
        }

        if (_context.DataPathResolver() == null)
        {
            _context.SetDataPathResolver(GetDataPathResolver());
        }

        if (_context.SecondaryLockPolicy() == null)
        {
            _context.SetManagedObjectLock(CreateManagedObjectLockPolicy());
        }

        if (_context.ManagedObjectContextPolicy() == null)
        {
            // The policy captures product info, the managed object lock and a provider that reads
            // from _instancesConfigurationManager. Each invocation builds one item configuration.
            _context.SetManagedObjectContextPolicy(GetManagedObjectConfigurationFactory(
                ProductInfo.Get(),
                _context.SecondaryLockPolicy(),
                GetInstanceConfigurationProviderFactory(_instancesConfigurationManager)));
        }

        if (_context.ConfigurationNodesHolder2() == null)
        {
            // Uses the instance GUID, a logger named after BackgroundTaskManagerProxy and the main
            // lock policy stored a few steps above.
            _context.SetConfigurationNodesHolder(CreateConfigurationNodesHolder(
                _context.ManagedObjectContextPolicy(),
                new Guid(_instanceId),
                LogManager.GetLogger<BackgroundTaskManagerProxy>(),
                _context.LockPolicy()));
        }

        if (_context.StatusProvider2() == null)
        {
            // The status provider comes from a static call on BackgroundTaskManagerProxy, not from
            // the proxy instance built in InitializeHostImpl.
            _context.SetStatusProvider(CreateStatusProvider());
        }

        if (_context.UserAgentProcessor() == null)
        {
            _context.SetUserAgentProcessor(CreateUserAgentProcessor());
        }

        if (_context.BundleSettings() == null)
        {
            // Built with a receiver creation policy for this instance, the instance id, the
            // versions file path for the current product and its own monitor lock.
            _context.SetBundleSettings(new DataClassificationHost(
                new DcReceiverCreationPolicy(_instanceId),
                _instanceId,
                ProductConfigurationHelper.GetNdcVersionsFilePath(ProductInfo.Get()),
                new MonitorResourceLock()));
        }
    }

    /// <summary>
    /// A subset of EnsureContextActualized with the same null guards. Whichever of the two runs
    /// first creates these five members, and the other keeps them. Both run under _lockPolicy, so
    /// the members are never built twice at the same time.
    /// </summary>
    private void EnsureWatchersActualized()
    {
        if (_context.LockPolicy() == null)
        {
            _context.SetLockPolicy(CreateSynchronizationPolicy());
        }

        if (_context.SecondaryLockPolicy() == null)
        {
            _context.SetManagedObjectLock(CreateManagedObjectLockPolicy());
        }

        if (_context.ManagedObjectContextPolicy() == null)
        {
            _context.SetManagedObjectContextPolicy(GetManagedObjectConfigurationFactory(
                ProductInfo.Get(),
                _context.SecondaryLockPolicy(),
                GetInstanceConfigurationProviderFactory(_instancesConfigurationManager)));
        }

        if (_context.ConfigurationNodesHolder2() == null)
        {
            _context.SetConfigurationNodesHolder(CreateConfigurationNodesHolder(
                _context.ManagedObjectContextPolicy(),
                new Guid(_instanceId),
                LogManager.GetLogger<BackgroundTaskManagerProxy>(),
                _context.LockPolicy()));
        }

        if (_context.StatusProvider2() == null)
        {
            _context.SetStatusProvider(CreateStatusProvider());
        }
    }

    private void EnsureHostActualized()
    {
        // Fills HostInitializationData for the background proxy. Each member is created only while
        // null, apart from the throttling period, which is recomputed on every call.
        if (_initializationData.HostConfigurationManager == null)
        {
            _initializationData.SetHostConfigurationManager(_instancesConfigurationManager);
        }

        // Milliseconds from the host configuration; for example, a configured 5000 becomes a
        // 5-second period.
        _initializationData.SetThrottlingPeriod(
            TimeSpan.FromMilliseconds(_hostConfiguration.ErrorsThrottling.NextIOExceptionPeriodMsec));

        if (_initializationData.LicenseManager == null)
        {
            // These license managers are built on a new RootNode each, not on the context's
            // RootNode, so they are separate instances from the ones in HostComponentSet.
            _initializationData.SetLicenseManager(CreateLicenseManager());
        }

        if (_initializationData.AicLicenseManager == null)
        {
            _initializationData.SetAicLicenseManager(CreateAicLicenseManager());
        }

        if (_initializationData.StateInTimeLogEventFactory == null)
        {
            // StateInTimeLogEventFactory is built by CreateStateInTimeDefaultLogEventFactory,
            // while AicLogEventFactory below comes from CreateDefaultStateInTimeLogEventFactory,
            // which returns an AicLogEventFactory.
            _initializationData.SetStateInTimeLogEventFactory(CreateStateInTimeDefaultLogEventFactory());
        }

        if (_initializationData.AicLogEventFactory == null)
        {
            _initializationData.SetAicLogEventFactory(CreateDefaultStateInTimeLogEventFactory());
        }

        if (_initializationData.LogWriter == null)
        {
            // Needs StateInTimeLogEventFactory, which is set above, for its special insertion
            // string ids.
            _initializationData.SetLogWriter(CreateLogEventWriter(
                _inMemoryEventLogCreationPolicy,
                _initializationData.StateInTimeLogEventFactory));
        }

        if (_initializationData.ManagedObjectConfigurationLockPolicy == null)
        {
            // The next four members are taken from HostComponentSet through
            // EnsureWatchersInitialized, so both holders refer to the same lock, configuration
            // policy, nodes holder and status provider objects.
            _initializationData.SetManagedObjectLockPolicy(EnsureWatchersInitialized().SecondaryLockPolicy());
        }

        if (_initializationData.ManagedObjectConfigurationCreationPolicy == null)
        {
            _initializationData.SetManagedObjectCreationPolicy(
                EnsureWatchersInitialized().ManagedObjectContextPolicy());
        }

        if (_initializationData.ConfigurationNodesHolder == null)
        {
            _initializationData.SetConfigurationNodesHolder(EnsureWatchersInitialized().ConfigurationNodesHolder2());
        }

        if (_initializationData.StatusProvider == null)
        {
            _initializationData.SetStatusProvider(EnsureWatchersInitialized().StatusProvider2());
        }
    }

    /// <summary>
    ///     Creates license manager
    /// </summary>
    private ILicenseManager CreateLicenseManager()
    {
        // Each call creates a new RootNode over the config server instance, so the two license
        // managers here do not share a node.
        return new LicenseManager(new RootNode(ConfigServerFactory.GetInstance()));
    }

    private ILicenseManager CreateAicLicenseManager()
    {
        return new AicLicenseManager(new RootNode(ConfigServerFactory.GetInstance()));
    }

    /// <summary>
    ///     Creates a factory for instance of <see cref="IStateInTimeLogEventFactory" /> interface
    /// </summary>
    private static IStateInTimeLogEventFactory CreateStateInTimeDefaultLogEventFactory()
    {
        return new StateInTimeLogEventFactory();
    }

    /// <summary>
    ///     Creates a factory for instance of <see cref="IStateInTimeLogEventFactory" /> interface
    /// </summary>
    private static IStateInTimeLogEventFactory CreateDefaultStateInTimeLogEventFactory()
    {
        return new AicLogEventFactory();
    }

    /// <summary>
    ///     Creates event log writer.
    /// </summary>
    private static IDataSetWriter<LogEventInfo> CreateLogEventWriter(
        ICreationPolicy<IEventLogWriter> creationPolicy,
        IStateInTimeLogEventFactory logEventFactory)
    {
        // The created writer is wrapped in an EventLogAdapter with its own monitor lock and an
        // empty string array, then decorated with the special insertion string ids of the given
        // factory.
        return new EventWriterSpecialInsertionStringDecorator(
            new EventLogAdapter(creationPolicy.Create(), new MonitorResourceLock(), new string[0]),
            logEventFactory.GetSpecialInsertionStringIds());
    }

    /// <summary>
    /// Requires ManagedObjectInstance and the host writer to be set already, that is,
    /// GetHostContext must have run, or the property access on the next lines fails with a null
    /// reference.
    /// </summary>
    private void UpdateManagedObject()
    {
        // A temporary ManagedObject supplies the re-read values. Since Name is always _instanceId,
        // in practice only DisplayName and the writer's container name can change.
        var managedObject = CreateDefaultManagedObject(_context.GetManagedObjectNode(), _instanceId);
        // The existing instance is updated in place rather than replaced, so code already holding
        // it sees the new names.
        _context.ManagedObjectInstance().Name = managedObject.Name;
        _context.ManagedObjectInstance().DisplayName = managedObject.DisplayName;
        _context.GetHostEventWriter().ContainerName = managedObject.DisplayName;
    }

    private static ILockPolicy CreateSynchronizationPolicy()
    {
        // Each call returns a new monitor lock, so lock policies created here are never shared
        // with one another.
        return new MonitorResourceLock();
    }

    private static ICreationPolicy<IConfigurationRootNode> CreateDefaultUserActivityConfigurationRootNodeFactory(
        Func<IConfigServer> configServerFactory)
    {
        return new CreationPolicyAdapter<IConfigurationRootNode>(() => CreateDefaultUserActivityConfigurationRootNode(configServerFactory));
    }

    private static IConfigurationRootNode CreateDefaultUserActivityConfigurationRootNode(
        Func<IConfigServer> configServerFactory)
    {
        // Each call reads a config server from the factory and wraps a new ConfigurationRootNode
        // in the caching wrapper.
        var instance = new ConfigurationRootNodeCachingWrapper(
            new ConfigurationRootNode(configServerFactory()), true);
        return instance;
    }

    private static ICreationPolicy<IAuditArchiveRootNode> CreateDefaultAuditArchiveRootNodeFactory(
        Func<IConfigServer> configServerFactory)
    {
        return new CreationPolicyAdapter<IAuditArchiveRootNode>(
            () => CreateDefaultAuditArchiveRootNode(configServerFactory));
    }

    private static IAuditArchiveRootNode CreateDefaultAuditArchiveRootNode(
        Func<IConfigServer> configServerFactory)
    {
        // Each call creates a new audit archive node over a config server taken from the factory.
        IAuditArchiveRootNode instance = new AuditArchiveRootNode(
            configServerFactory());
        return instance;
    }

    /// <summary>
    ///     Retrieves managed object name/display name from configuration
    /// </summary>
    /// <returns>Operation result</returns>
    private static ManagedObject CreateDefaultManagedObject(IManagedObjectNode managedObjectNode, string name)
    {
        // Only the display name is read from configuration, through ConfigurationHelper; the name
        // argument is stored unchanged as Name.
        var managedObjectName = new ConfigurationHelper().GetManagedObjectName(managedObjectNode);
        var managedObject = new ManagedObject
                                {
                                    Name = name,
                                    DisplayName = managedObjectName
                                };
        return managedObject;
    }

    private static IConfigServer CreateDefaultConfigServerFactory()
    {
        // Returns a config server instance, not a factory. It is passed around as a
        // Func<IConfigServer> method group, so each use calls ConfigServerFactory.GetInstance.
        return ConfigServerFactory.GetInstance();
    }

    private HostComponentSet GetHostContext()
    {
        // The flag is checked before and after taking the lock. It is set only after
        // EnsureContextActualized returns, so a throw leaves it false and the next caller retries,
        // keeping any members that were already stored because of the null guards.
        if (!_hostInitializing)
        {
            using (var @lock = new AutoLock(_lockPolicy))
            {
                if (!_hostInitializing)
                {
                    EnsureContextActualized();
                    _hostInitializing = true;
                }
            }
        }

        return _context;
    }

    private HostComponentSet EnsureWatchersInitialized()
    {
        // Takes the same lock as GetHostContext. Once the flag is set, later calls return the
        // context without locking.
        if (!_watchersInitializing)
        {
            using (new AutoLock(_lockPolicy))
            {
                if (!_watchersInitializing)
                {
                    EnsureWatchersActualized();
                    _watchersInitializing = true;
                }
            }
        }

        return _context;
    }

    private HostInitializationData EnsureHostContextDataInitialized()
    {
        // The flag checked here is _watchersActualized, although this method fills
        // HostInitializationData. Only this method sets that flag, and it always does so while
        // holding _lockPolicy2.
        if (!_watchersActualized)
        {
            using (new AutoLock(_lockPolicy2))
            {
                if (!_watchersActualized)
                {
                    EnsureHostActualized();
                    _watchersActualized = true;
                }
            }
        }

        return _initializationData;
    }

    /// <summary>
    ///     Logs error message
    /// </summary>
    /// <param name="exception">
    ///     Will be logged
    /// </param>
    private void LogServiceError(Exception exception)
    {
        // The event goes to the health data provider when one exists, otherwise to the host
        // writer. If neither exists, for example when ProductInfo.Get fails in the first Open
        // before InitializeHostImpl ran, the event is dropped.
        LogEventInfo logEvent = _hostLogEventFactory.GetServiceUnexpectedError(exception.Message);
        if (_context.HealthDataProvider() != null)
        {
            LogUtils.LogEvent((IDataSetWriter<LogEventInfo>)_context.HealthDataProvider(), logEvent);
        }
        else
        {
            var hostEventWriter = _context.GetHostEventWriter();
            if (hostEventWriter == null)
                return;

            LogUtils.LogEvent(hostEventWriter, logEvent);
        }
    }

    private static IHealthDataProvider CreateHostHealthProvider(
        IDataSetWriter<LogEventInfo> logWriter,
        string containerName)
    {
        // Only the writer is checked; the container name passes through as given.
        if (logWriter == null)
        {
            throw new ArgumentNullException(ResourceStringDecoder.GetString(2078695463));
        }

        // Each call creates its own factory and storage accessor, so this provider does not share
        // them with the item health factory built by CreateItemHealthDataProviderFactory.
        var hostHealthFactory = CreateHostHealthDataProviderFactory();
        var storage = CreateHostHealthStorage(hostHealthFactory);
        var writerWrapper = new ResourceWrapper<IDataSetWriter<LogEventInfo>>(logWriter, false);
        return hostHealthFactory.CreateContainer(storage, writerWrapper, containerName);
    }

    private static IDisposableContextFactory<IHealthDataProvider, HostItemKey> CreateItemHealthDataProviderFactory(
        IDataSetWriter<LogEventInfo> logWriter)
    {
        // Builds a factory and storage separate from the host health provider's, although both
        // point at the same file name and the same mutex name.
        var hostHealthFactory = CreateHostHealthDataProviderFactory();
        var storage = CreateHostHealthStorage(hostHealthFactory);
        return CreateItemHealthDataProviderFactory(logWriter, storage, hostHealthFactory);
    }

    private static IDisposableContextFactory<IHealthDataProvider, HostItemKey> CreateItemHealthDataProviderFactory(
        IDataSetWriter<LogEventInfo> logWriter,
        IStorageAccessor<HostHealthData> storage,
        HostHealthDataProviderFactory hostHealthFactory)
    {
        // Calls into the item factory are serialized by a new monitor lock created for this
        // decorator.
        return new DisposableContextFactoryThreadSafeDecorator<IHealthDataProvider, HostItemKey>(
            new ItemHealthDataProviderFactory(logWriter, storage, hostHealthFactory),
            CreateItemHealthLockPolicy());
    }

    private static IStorageAccessor<HostHealthData> CreateHostHealthStorage(
        HostHealthDataProviderFactory hostHealthFactory)
    {
        // The health file name is derived from the managed objects configuration path of the
        // current product.
        string configurationPath = ProductConfigurationHelper.GetManagedObjectsConfigurationPath(ProductInfo.Get());
        string healthFileName = HostHealthDataProviderFactory.GetDefaultFileName(configurationPath);
        // The decorator receives the first accessor plus a policy that can create another accessor
        // for the same file name.
        var storage = new StorageAccessorRecreateDecorator<HostHealthData>(
            hostHealthFactory.GetDefaultStorageAccessor(healthFileName),
            new CreationPolicyAdapter<IStorageAccessor<HostHealthData>>(
                () => hostHealthFactory.GetDefaultStorageAccessor(healthFileName)),
            healthFileName);
        // The existence check runs after the accessor is created. If the file is missing, a new
        // HostHealthData tagged with HealthData.GetCurrentVersion() is stored through the
        // accessor.
        if (!File.Exists(healthFileName))
        {
            storage.Set(new HostHealthData(HealthData.GetCurrentVersion()));
        }

        return storage;
    }

    private static HostHealthDataProviderFactory CreateHostHealthDataProviderFactory()
    {
        return new HostHealthDataProviderFactory(CreateHostHealthLockPolicy());
    }

    private static ILockPolicy CreateHostHealthLockPolicy()
    {
        // Every lock policy created here uses the same mutex name from ServiceConfiguration.
        return new MutexLockPolicy(ServiceConfiguration.HostHealthDataProviderMutexName);
    }

    private static ILockPolicy CreateItemHealthLockPolicy()
    {
        return new MonitorResourceLock();
    }

    private static ExcludeEventsFilter CreateExcludeEventsFilter()
    {
        // Adds three event ids to NotReportedEvents. EnsureContextActualized assigns this filter
        // to the host health data provider as its ExcludeFilter.
        var filter = new ExcludeEventsFilter();
        filter.NotReportedEvents.Add(3120);
        filter.NotReportedEvents.Add(2013);
        filter.NotReportedEvents.Add(2012);
        return filter;
    }

    private static IDataPathResolver GetDataPathResolver()
    {
        // Returns the resolver held by ProductConfigurationHelper rather than creating a new one.
        return ProductConfigurationHelper.DataPathResolver;
    }

    private static IContextCreationPolicy<IManagedObjectConfiguration, IACNode, HostItemKey> GetManagedObjectConfigurationFactory(
        IProductInfo productInfo,
        ILockPolicy synchronizationPolicy,
        IContextProvider<HostItemKey, HostItemConfiguration<HostItemKey>> contextProvider)
    {
        // The lambda captures product info, the lock and the provider, so every configuration it
        // builds uses the same three objects.
        Func<IACNode, HostItemKey, IManagedObjectConfiguration> factory =
            (node, id) => CreateManagedObjectConfiguration(node, id,
                productInfo, synchronizationPolicy, contextProvider);
        return new ContextCreationPolicyAdapter<IManagedObjectConfiguration, IACNode, HostItemKey>(factory);
    }

    private static IManagedObjectConfiguration CreateManagedObjectConfiguration(IACNode configServerNode,
        HostItemKey id, IProductInfo productInfo, ILockPolicy synchronizationPolicy,
        IContextProvider<HostItemKey, HostItemConfiguration<HostItemKey>> contextProvider)
    {
        // A null configuration node is replaced by NullManagedObjectNode, whose only working
        // members are ManagedObjectName and Dispose. The node is disposed as soon as
        // GetItemConfiguration returns.
        using (
            O365Nodes.IManagedObjectNode node = configServerNode == null
                ? (O365Nodes.IManagedObjectNode)new NullManagedObjectNode()
                : new O365Nodes.ManagedObjectNode2(configServerNode, true))
        {
            return new ConfigurationManager(
                ProductConfigurationHelper.GetManagedObjectsConfigurationPath(productInfo))
                .GetItemConfiguration(node, contextProvider.Get(id), synchronizationPolicy, true);
        }
    }

    /// <summary>
    ///     Creates <see cref="IContextProvider{TKey,TValue}" /> instance
    /// </summary>
    /// <param name="hostConfigurationManager">
    ///     Host configuration mananger
    /// </param>
    private static IContextProvider<HostItemKey, HostItemConfiguration<HostItemKey>>
        GetInstanceConfigurationProviderFactory(
        IHostConfigurationManager<HostItemKey, InstanceConfiguration> hostConfigurationManager)
    {
        // Each Get call forwards the key to GetInstanceConfiguration with the manager captured
        // here.
        return new ContextProviderFunction<HostItemKey, HostItemConfiguration<HostItemKey>>(id => GetInstanceConfiguration(id, hostConfigurationManager));
    }

    /// <summary>
    ///     Retrieves instance configuration object
    /// </summary>
    /// <param name="id">
    ///     object identificator
    /// </param>
    /// <param name="hostConfigurationManager">
    ///     configuration manager
    /// </param>
    /// <returns>
    ///     Operation result
    /// </returns>
    private static HostItemConfiguration<HostItemKey> GetInstanceConfiguration(HostItemKey id,
        IHostConfigurationManager<HostItemKey, InstanceConfiguration> hostConfigurationManager)
    {
        // A missing key yields null from TryGetItemByKey and is turned into
        // InvalidOperationException, so callers always receive a non-null configuration.
        InstanceConfiguration instance = hostConfigurationManager.TryGetItemByKey(id);
        if (instance == null)
        {
            throw new InvalidOperationException(ResourceStringDecoder.GetString(2078695448));
        }

        return instance;
    }

    /// <summary>
    ///     Creates configuration object holder
    /// </summary>
    /// <param name="synchronizationPolicy">
    ///     Synchronization policy
    /// </param>
    /// <param name="logger">Logger</param>
    /// <returns>
    ///     Operation result
    /// </returns>
    private static IConfigurationNodesHolder CreateConfigurationNodesHolder(
        IContextCreationPolicy<IManagedObjectConfiguration, IACNode, HostItemKey> managedObjectConfigurationFactory,
        Guid id,
        ILog logger,
        ILockPolicy synchronizationPolicy)
    {
        // The nodes holder obtains external settings through a factory that wraps the managed
        // object configuration policy.
        var externalSettingsFactory = CreateExternalSettingsFactory(managedObjectConfigurationFactory);
        return ConfigurationProviderFactory.GetConfigurationNodesHolder(logger, id, synchronizationPolicy,
            externalSettingsFactory);
    }

    /// <summary>
    ///     Creates external sttings creation policy.
    /// </summary>
    /// <param name="managedObjectConfigurationFactory">
    ///     Managed object configuration factory.
    /// </param>
    /// <returns>
    ///     Operation result.
    /// </returns>
    private static IContextCreationPolicy<IExternalSettings, IManagedObjectNode, HostItemKey, IExternalSettings>
        CreateExternalSettingsFactory(
            IContextCreationPolicy<IManagedObjectConfiguration, IACNode, HostItemKey>
                managedObjectConfigurationFactory)
    {
        return new ExternalSettingsFactory(managedObjectConfigurationFactory);
    }

    /// <summary>
    ///     Creates single instance <see cref="IEventLogWriter" /> which acts as a bottleneck for all incoming records.
    /// </summary>
    private static EventWriterHostDecorator CreateHostManagedObjectEventWriter(
        IEventLogWriter logWriter,
        string containerName)
    {
        // The host writer wraps the given writer in an adapter with its own monitor lock, adds the
        // host's special insertion string ids and starts with the given container name.
        return new EventWriterHostDecorator(
            new EventLogAdapter(logWriter, new MonitorResourceLock(), new string[0]),
            HostEventsHelper.HostSpecialInsertionStringIds) {ContainerName = containerName};
    }

    private IStatusProvider CreateStatusProvider()
    {
        // Returns the static status provider; every call in this class reaches the same
        // BackgroundTaskManagerProxy method.
        return BackgroundTaskManagerProxy.GetStatusProvider();
    }

    private static IUserAgentProcessor<string> CreateUserAgentProcessor()
    {
        // Chains a processor factory over a parser factory over an in-memory cache factory
        // configured with a three-day TimeSpan.
        return new UserAgentProcessorFactory(
            new UserAgentApplicationParserFactory(
                new UserAgentsInMemoryCacheFactory(
                    TimeSpan.FromDays(3)))).Create();
    }

    private ILockPolicy CreateManagedObjectLockPolicy()
    {
        // Each call returns a new monitor lock; EnsureContextActualized and
        // EnsureWatchersActualized store at most one of them, because both check for null first.
        return new MonitorResourceLock();
    }

    #endregion

    #region Nested types

    /// <summary>
    ///     Holds data required for host initialization.
    /// </summary>
    private sealed class HostInitializationData : IInitializationData
    {
        /// <summary>
        /// Values are written by EnsureHostActualized while _lockPolicy2 is held, and the log
        /// writer also by InitializeHostImpl. The class itself does no locking, and its properties
        /// are get-only, so changes go through the Set methods.
        /// </summary>
        private IHostConfigurationManager<HostItemKey, InstanceConfiguration> _hostConfigurationManager;
        private TimeSpan _throttlingPeriod;
        private ILicenseManager _licenseManager;
        private ILicenseManager _aicLicenseManager;
        private IStatusProvider _statusProvider;
        private IConfigurationNodesHolder _configurationNodesHolder;
        private IDataSetWriter<LogEventInfo> _logWriter;
        private IStateInTimeLogEventFactory _stateInTimeLogEventFactory;
        private IStateInTimeLogEventFactory _aicLogEventFactory;
        private ILockPolicy _managedObjectConfigurationLockPolicy;
        private IContextCreationPolicy<IManagedObjectConfiguration, IACNode, HostItemKey> _managedObjectConfigurationCreationPolicy;

        public IHostConfigurationManager<HostItemKey, InstanceConfiguration> HostConfigurationManager
        {
            get { return _hostConfigurationManager; }
        }

        public void SetHostConfigurationManager(
            IHostConfigurationManager<HostItemKey, InstanceConfiguration> hostConfigurationManager)
        {
            _hostConfigurationManager = hostConfigurationManager;
        }

        public TimeSpan ThrottlingPeriod
        {
            get { return _throttlingPeriod; }
        }

        /// <summary>
        /// Overwritten on every EnsureHostActualized run, unlike the other members, which are set
        /// only while null.
        /// </summary>
        public void SetThrottlingPeriod(TimeSpan throttlingPeriod)
        {
            _throttlingPeriod = throttlingPeriod;
        }

        public ILicenseManager LicenseManager
        {
            get { return _licenseManager; }
        }

        public void SetLicenseManager(ILicenseManager licenseManager)
        {
            _licenseManager = licenseManager;
        }

        public ILicenseManager AicLicenseManager
        {
            get { return _aicLicenseManager; }
        }

        public void SetAicLicenseManager(ILicenseManager licenseManager)
        {
            _aicLicenseManager = licenseManager;
        }

        public IStatusProvider StatusProvider
        {
            get { return _statusProvider; }
        }

        public void SetStatusProvider(IStatusProvider statusProvider)
        {
            _statusProvider = statusProvider;
        }

        public IConfigurationNodesHolder ConfigurationNodesHolder
        {
            get { return _configurationNodesHolder; }
        }

        public void SetConfigurationNodesHolder(IConfigurationNodesHolder configurationNodesHolder)
        {
            _configurationNodesHolder = configurationNodesHolder;
        }

        public IDataSetWriter<LogEventInfo> LogWriter
        {
            get { return _logWriter; }
        }

        /// <summary>
        /// Receives the host event writer from InitializeHostImpl, or the in-memory fallback writer
        /// from EnsureHostActualized.
        /// </summary>
        public void SetLogWriter(IDataSetWriter<LogEventInfo> logWriter)
        {
            _logWriter = logWriter;
        }

        public IStateInTimeLogEventFactory StateInTimeLogEventFactory
        {
            get { return _stateInTimeLogEventFactory; }
        }

        public void SetStateInTimeLogEventFactory(IStateInTimeLogEventFactory logEventFactory)
        {
            _stateInTimeLogEventFactory = logEventFactory;
        }

        public IStateInTimeLogEventFactory AicLogEventFactory
        {
            get { return _aicLogEventFactory; }
        }

        public void SetAicLogEventFactory(IStateInTimeLogEventFactory logEventFactory)
        {
            _aicLogEventFactory = logEventFactory;
        }

        public ILockPolicy ManagedObjectConfigurationLockPolicy
        {
            get { return _managedObjectConfigurationLockPolicy; }
        }

        /// <summary>
        /// Receives the same lock instance that HostComponentSet returns from SecondaryLockPolicy.
        /// </summary>
        public void SetManagedObjectLockPolicy(ILockPolicy lockPolicy)
        {
            _managedObjectConfigurationLockPolicy = lockPolicy;
        }

        public IContextCreationPolicy<IManagedObjectConfiguration, IACNode, HostItemKey>
            ManagedObjectConfigurationCreationPolicy
        {
            get { return _managedObjectConfigurationCreationPolicy; }
        }

        public void SetManagedObjectCreationPolicy(
            IContextCreationPolicy<IManagedObjectConfiguration, IACNode, HostItemKey>
                managedObjectConfigurationCreationPolicy)
        {
            _managedObjectConfigurationCreationPolicy = managedObjectConfigurationCreationPolicy;
        }
    }

    /// <summary>
    ///     Holds the components used by the host and disposes them.
    /// </summary>
    private sealed class HostComponentSet : IDisposable, IAppServices
    {
        /// <summary>
        /// Setters of disposable members go through ReplaceDisposable, which disposes the previous
        /// value first; the other setters just overwrite the field. Passing back the instance
        /// already stored therefore disposes it and keeps the disposed object.
        /// </summary>
        private ILockPolicy _lockPolicy;
        private ICreationPolicy<IConfigurationRootNode> _rootNodeCreationPolicy;
        private ICreationPolicy<IAuditArchiveRootNode> _auditArchiveRootNodeCreationPolicy;
        private ManagedObject _managedObject;
        private ILicenseManager _licenseManager;
        private ILicenseManager _aicLicenseManager;
        private Func<IConfigServer> _configServerFactory;
        private Func<IConfigSubscriptionsMgr> _subscriptionsFactory;
        private IDataPathResolver _dataPathResolver;
        private IContextCreationPolicy<IManagedObjectConfiguration, IACNode, HostItemKey> _managedObjectContextPolicy;
        private IHostConfigurationManager<HostItemKey, InstanceConfiguration> _hostConfigurationManager;
        private IStatusProvider _statusProvider;
        private IUserAgentProcessor<string> _userAgentProcessor;
        private DataClassificationHost _bundleSettings;
        private ILockPolicy _managedObjectLock;
        private IRootNode _rootNode;
        private O365Nodes.IManagedObjectNode _managedObjectNode;
        private IEventLogWriter _eventLogWriter;
        private EventWriterHostDecorator _hostEventWriter;
        private IHealthDataProvider _healthDataProvider;
        private IDisposableContextFactory<IHealthDataProvider, HostItemKey> _healthContextFactory;
        private IBackgroundTaskManager<ThrottleSnapshot, HostLogLevelResult> _backgroundTaskManager;
        private IContainerBackgroundTaskManager _containerTaskManager;
        private IConfigurationNodesHolder _configurationNodesHolder;

        public ILockPolicy LockPolicy()
        {
            return _lockPolicy;
        }

        public void SetLockPolicy(ILockPolicy lockPolicy)
        {
            _lockPolicy = lockPolicy;
        }

        public ICreationPolicy<IConfigurationRootNode> ConfigurationRootCreationPolicy()
        {
            return _rootNodeCreationPolicy;
        }

        public void SetRootNodePolicy(ICreationPolicy<IConfigurationRootNode> creationPolicy)
        {
            _rootNodeCreationPolicy = creationPolicy;
        }

        public ICreationPolicy<IAuditArchiveRootNode> AuditArchiveRootCreationPolicy()
        {
            return _auditArchiveRootNodeCreationPolicy;
        }

        public void SetAuditArchivePolicy(ICreationPolicy<IAuditArchiveRootNode> creationPolicy)
        {
            _auditArchiveRootNodeCreationPolicy = creationPolicy;
        }

        public IRootNode RootNode()
        {
            return _rootNode;
        }

        public void SetRootNode(IRootNode rootNode)
        {
            // Replacing the root node disposes the previous one, including a node the license
            // managers were built on.
            ReplaceDisposable(ref _rootNode, rootNode);
        }

        public ManagedObject ManagedObjectInstance()
        {
            return _managedObject;
        }

        public void SetManagedObject(ManagedObject managedObject)
        {
            // A plain overwrite; UpdateManagedObject edits the stored instance instead of calling
            // this.
            _managedObject = managedObject;
        }

        public ILicenseManager LicenseManager2()
        {
            return _licenseManager;
        }

        public void SetLicenseManager(ILicenseManager licenseManager)
        {
            _licenseManager = licenseManager;
        }

        public ILicenseManager SecondaryLicenseManager()
        {
            return _aicLicenseManager;
        }

        public void SetAicLicenseManager(ILicenseManager licenseManager)
        {
            _aicLicenseManager = licenseManager;
        }

        public O365Nodes.IManagedObjectNode GetManagedObjectNode()
        {
            return _managedObjectNode;
        }

        public void SetManagedObjectNode(O365Nodes.IManagedObjectNode managedObjectNode)
        {
            ReplaceDisposable(ref _managedObjectNode, managedObjectNode);
        }

        public IEventLogWriter GetEventLogWriter()
        {
            return _eventLogWriter;
        }

        public void SetEventLogWriter(IEventLogWriter eventLogWriter)
        {
            // The previous writer is disposed. A host writer built on it keeps referring to the
            // disposed writer unless the host writer is replaced as well.
            ReplaceDisposable(ref _eventLogWriter, eventLogWriter);
        }

        public EventWriterHostDecorator GetHostEventWriter()
        {
            return _hostEventWriter;
        }

        public void SetHostEventWriter(EventWriterHostDecorator hostEventWriter)
        {
            // The previous host writer is disposed, which is how a repeated InitializeHostImpl run
            // drops the writer of an earlier attempt.
            ReplaceDisposable(ref _hostEventWriter, hostEventWriter);
        }

        public IHealthDataProvider HealthDataProvider()
        {
            return _healthDataProvider;
        }

        public void SetHealthDataProvider(IHealthDataProvider healthDataProvider)
        {
            ReplaceDisposable(ref _healthDataProvider, healthDataProvider);
        }

        public IDisposableContextFactory<IHealthDataProvider, HostItemKey> HealthContextFactory()
        {
            return _healthContextFactory;
        }

        public void SetHealthContextFactory(IDisposableContextFactory<IHealthDataProvider, HostItemKey> healthContextFactory)
        {
            ReplaceDisposable(ref _healthContextFactory, healthContextFactory);
        }

        public IBackgroundTaskManager<ThrottleSnapshot, HostLogLevelResult> GetBackgroundTaskManager()
        {
            return _backgroundTaskManager;
        }

        public void SetBackgroundTaskManager(IBackgroundTaskManager<ThrottleSnapshot, HostLogLevelResult> backgroundTaskManager)
        {
            // The previous task manager is disposed before the new one is stored.
            ReplaceDisposable(ref _backgroundTaskManager, backgroundTaskManager);
        }

        public IContainerBackgroundTaskManager GetContainerTaskManager()
        {
            return _containerTaskManager;
        }

        public void SetContainerTaskManager(IContainerBackgroundTaskManager containerTaskManager)
        {
            ReplaceDisposable(ref _containerTaskManager, containerTaskManager);
        }

        public Func<IConfigServer> ConfigServerFactory()
        {
            return _configServerFactory;
        }

        public void SetConfigServerFactory(Func<IConfigServer> configServerFactory)
        {
            // A plain delegate field, so resetting it disposes nothing.
            _configServerFactory = configServerFactory;
        }

        public Func<IConfigSubscriptionsMgr> SubscriptionsManagerFactory()
        {
            return _subscriptionsFactory;
        }

        public void SetSubscriptionsFactory(Func<IConfigSubscriptionsMgr> subscriptionsFactory)
        {
            _subscriptionsFactory = subscriptionsFactory;
        }

        public IDataPathResolver DataPathResolver()
        {
            return _dataPathResolver;
        }

        public void SetDataPathResolver(IDataPathResolver dataPathResolver)
        {
            _dataPathResolver = dataPathResolver;
        }

        public IConfigurationNodesHolder ConfigurationNodesHolder2()
        {
            return _configurationNodesHolder;
        }

        public void SetConfigurationNodesHolder(IConfigurationNodesHolder configurationNodesHolder)
        {
            // The previous nodes holder is disposed before the new one is stored.
            ReplaceDisposable(ref _configurationNodesHolder, configurationNodesHolder);
        }

        public IContextCreationPolicy<IManagedObjectConfiguration, IACNode, HostItemKey> ManagedObjectContextPolicy()
        {
            return _managedObjectContextPolicy;
        }

        public void SetManagedObjectContextPolicy(
            IContextCreationPolicy<IManagedObjectConfiguration, IACNode, HostItemKey> managedObjectContextPolicy)
        {
            _managedObjectContextPolicy = managedObjectContextPolicy;
        }

        public IHostConfigurationManager<HostItemKey, InstanceConfiguration> HostConfigurationManager2()
        {
            return _hostConfigurationManager;
        }

        public void SetHostConfigurationManager(
            IHostConfigurationManager<HostItemKey, InstanceConfiguration> hostConfigurationManager)
        {
            _hostConfigurationManager = hostConfigurationManager;
        }

        public IStatusProvider StatusProvider2()
        {
            return _statusProvider;
        }

        public void SetStatusProvider(IStatusProvider statusProvider)
        {
            _statusProvider = statusProvider;
        }

        public IUserAgentProcessor<string> UserAgentProcessor()
        {
            return _userAgentProcessor;
        }

        public void SetUserAgentProcessor(IUserAgentProcessor<string> userAgentProcessor)
        {
            _userAgentProcessor = userAgentProcessor;
        }

        public DataClassificationHost BundleSettings()
        {
            return _bundleSettings;
        }

        public void SetBundleSettings(DataClassificationHost bundleSettings)
        {
            _bundleSettings = bundleSettings;
        }

        public ILockPolicy SecondaryLockPolicy()
        {
            return _managedObjectLock;
        }

        public void SetManagedObjectLock(ILockPolicy lockPolicy)
        {
            _managedObjectLock = lockPolicy;
        }

        /// <summary>
        /// Disposes all the resources used by host
        /// </summary>
        public void Dispose()
        {
            // The background task manager is released first, and the host writer before the event
            // log writer it wraps. The remaining reference members are cleared, and the node, root
            // node and nodes holder are disposed as well.
            ReplaceDisposable(ref _backgroundTaskManager, null);
            ReplaceDisposable(ref _healthDataProvider, null);
            ReplaceDisposable(ref _healthContextFactory, null);
            ReplaceDisposable(ref _hostEventWriter, null);
            ReplaceDisposable(ref _eventLogWriter, null);
            SetManagedObject(null);
            SetLicenseManager(null);
            SetAicLicenseManager(null);
            ReplaceDisposable(ref _managedObjectNode, null);
            ReplaceDisposable(ref _rootNode, null);
            SetSubscriptionsFactory(null);
            SetConfigServerFactory(null);
            SetHostConfigurationManager(null);
            SetDataPathResolver(null);
            ReplaceDisposable(ref _configurationNodesHolder, null);
        }

        private static void ReplaceDisposable<T>(ref T target, T value) where T : class, IDisposable
        {
            // The old value is disposed before the field is reassigned, so a Dispose that throws
            // leaves the old reference in place.
            WeakDispose(target);
            target = value;
        }

        private static void WeakDispose<T>(T target) where T : class, IDisposable
        {
            // The null check lets ReplaceDisposable work on fields that were never set.
            IDisposable item = target;
            if (item == null)
                return;

            item.Dispose();
        }
    }

    /// <summary>
    /// Stands in when CreateManagedObjectConfiguration receives no configuration node.
    /// ManagedObjectName returns a decoded resource string, Dispose does nothing, and every other
    /// member throws NotSupportedException.
    /// </summary>
    private sealed class NullManagedObjectNode : O365Nodes.IManagedObjectNode, IManagedObjectNode
    {
        public string ManagedObjectName
        {
            get { return ResourceStringDecoder.GetString(2078695599); }
        }

        public void Dispose()
        {
        }

        public CredentialsType GetCredentialsType()
        {
            throw new NotSupportedException();
        }

        public IACNode GetAccountInfoNode()
        {
            throw new NotSupportedException();
        }

        public IACNode GetAppAccountInfoNode()
        {
            throw new NotSupportedException();
        }

        public IACNode GetEmailsNode()
        {
            throw new NotSupportedException();
        }

        public IACNode GetNode()
        {
            throw new NotSupportedException();
        }

        public IACNode GetReportingSettingsNode()
        {
            throw new NotSupportedException();
        }

        public IACNode GetRootNode()
        {
            throw new NotSupportedException();
        }

        public IACNode GetSpaOnlineCollectorNode(bool create)
        {
            throw new NotSupportedException();
        }

        public IACNode GetSummaryNotificationNode()
        {
            throw new NotSupportedException();
        }
    }

    #endregion
}

/*
 * Wraps the hosted SPA instance behind IServiceHost and builds everything it depends on in two
 * stages. Initialize, or the first Open, runs InitData. InitData fills a ServiceHostState with
 * configuration nodes, event logging, the background task manager and status holders, then creates
 * the inner SpaInstanceHost that Open and Close delegate to. Other members, such as the health
 * provider, audit writers and cache data, are created later by GetInitializationData, which the
 * host's creation-policy callbacks invoke; a double-checked lock runs UpdateInstanceIfChanged
 * until it succeeds once. Failures in Open and Close are reported to the health provider or
 * product event log, and Dispose releases the inner host and then the state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;

using Common.Logging;

using Ellavan.AuditCore;
using Ellavan.SharePoint.Audit.Services.Interfaces;
using Ellavan.SharePoint.Audit.Services.Interfaces.StateInTime;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Common.Core.Configurations;
using Ellavan.Spa.Common.Core.Configurations.Nodes;
using Ellavan.Spa.Common.Core.Health;
using Ellavan.Spa.Common.Core.License;
using Ellavan.Spa.Common.Core.Logging;
using Ellavan.Spa.Common.Data;
using Ellavan.Spa.Common.Holder;
using Ellavan.Spa.Common.Provider;
using Ellavan.Spa.Common.Sit.StatusStorage;
using Ellavan.Spa.Core;
using Ellavan.Spa.Core.Audit;
using Ellavan.Spa.Core.AuditArchive;
using Ellavan.Spa.Core.Common.Configurations;
using Ellavan.Spa.Core.Common.Configurations.Nodes;
using Ellavan.Spa.Core.Configurations;
using Ellavan.Spa.Core.License;
using Ellavan.Spa.Core.Logging;
using Ellavan.Spa.Core.Services;
using Ellavan.Spa.Services.SpaService.Tasks.BackgroundTaskManager;
using Ellavan.Spa.Services.SpaService.Tasks.SitInstanceManager;
using Ellavan.Spa.Sit;
using Ellavan.Spa.Sit.CollectUsageStatistics;
using Ellavan.Spa.Sit.StatusStorage;
using IManagedObjectNode = Ellavan.Spa.Core.Common.Configurations.Nodes.IManagedObjectNode;
using ProductConfigurationHelper = Ellavan.Spa.Core.ProductConfigurationHelper;
using ManagedObjectNode = Ellavan.Spa.Core.Common.Configurations.Nodes.ManagedObjectNode;
using ConfigurationHelper = Ellavan.Spa.Core.Common.Configurations.ConfigurationHelper;

namespace Ellavan.Spa.Services.SpaService
{
    /// <summary>
    /// Owns the inner host and the shared ServiceHostState. The two volatile flags track two
    /// stages: myWasInitialized marks that InitData has completed, and myWasLockUsed marks that the
    /// lazily run second stage has completed.
    /// </summary>
    internal sealed class ServiceHostProxy : IServiceHost, IDisposable
    {
        #region Private data
        ////////////////////////////////

        // our configuration
        private readonly WrapperTemplate<string> myHostName;
        /// <summary>
        /// Supplies the key, service name and display name. The key's ContainerId is the managed
        /// object path, and its ItemValue becomes the second entry of the event log adapter's
        /// extended strings.
        /// </summary>
        private readonly SpaServiceConfiguration myServiceConfiguration;
        private readonly HostConfigurationManager<HostItemKey, SpaServiceConfiguration> myHostConfigurationManager;
        /// <summary>
        /// Time span handed to the EventWriterThrottlingByTimeDecorator that wraps the event log
        /// adapter for the collect status.
        /// </summary>
        private readonly TimeSpan myEventSavingTimeSpan;
        /// <summary>
        /// Passed only to the background task manager; none of the setup steps in this class check
        /// it themselves.
        /// </summary>
        private readonly CancellationToken myInitializationCancellation;

        // WCF host
        private IServiceHost mySpaHost;

        // Initialization and data holder
        private volatile ServiceHostState myData;

        // Initialize flag
        private volatile bool myWasInitialized;

        // Use lock flag
        private volatile bool myWasLockUsed;

        // Lock object
        private readonly ILockPolicy myResourceLock;

        #endregion

        #region Private static data and constructor
        ////////////////////////////////

        private static readonly ILog myLog;

        /// <summary>
        /// A single logger is shared by all instances; it receives the close-timeout warning and
        /// the second-stage and snapshot errors.
        /// </summary>
        static ServiceHostProxy()
        {
            myLog = LogManager.GetCurrentClassLogger();
        }

        #endregion

        #region \ Constructor

        /// <summary>
        /// Constructor.
        /// </summary>
        public ServiceHostProxy(
            SpaServiceConfiguration serviceConfiguration,
            HostConfigurationManager<HostItemKey, SpaServiceConfiguration> hostConfigurationManager,
            TimeSpan eventSavingTimeSpan,
            CancellationToken initializationCancellation)
        {
            // Only the two reference arguments are checked; TimeSpan and CancellationToken are
            // value types and cannot be null.
            if (serviceConfiguration == null)
            {
                throw new ArgumentNullException("serviceConfiguration");
            }

            if (hostConfigurationManager == null)
            {
                throw new ArgumentNullException("hostConfigurationManager");
            }

            myServiceConfiguration = serviceConfiguration;
            myHostConfigurationManager = hostConfigurationManager;
            myEventSavingTimeSpan = eventSavingTimeSpan;
            myInitializationCancellation = initializationCancellation;

            // The state exists from construction, so Dispose and the exception handlers can read
            // it even when Initialize never ran. Its members stay null until InitData or the
            // second stage sets them.
            myData = new ServiceHostState();

            myWasInitialized = false;
            myWasLockUsed = false;

            // Guards only the second-stage run in GetInitializationData; the nodes and adapters
            // each receive their own lock instance.
            myResourceLock = new MonitorResourceLock();

            // Starts as the configured display name. UpdateHostFromHostConfiguration may replace
            // it later, and both the item value func and the event log strings read it through
            // this shared wrapper.
            myHostName = new WrapperTemplate<string>(serviceConfiguration.DisplayName);
        }

        #endregion

        #region IServiceHost

        /// <summary>
        /// Initializes object.
        /// </summary>
        public void Initialize()
        {
            // The flag is set only after InitData returns. A failed InitData therefore leaves it
            // false, and the next Initialize or Open runs InitData again, whose disposable setters
            // release the partly built members.
            if (myWasInitialized)
            {
                return;
            }

            InitData();

            myWasInitialized = true;
        }

        /// <summary>
        /// Opens object.
        /// </summary>
        public void Open()
        {
            try
            {
                // Open can be called without Initialize, but the inner host exists only once
                // InitData has run, so it is created here first.
                if (!myWasInitialized)
                {
                    Initialize();
                }

                // Delegates to the SpaInstanceHost built by InitData.
                mySpaHost.Open();
            }
            catch (Exception exc)
            {
                // Reports first, then rethrows with throw so the caller still receives the
                // original exception and stack trace.
                OnWhenDeterminedHandleException(exc);

                throw;
            }
        }

        /// <summary>
        /// Closes object.
        /// </summary>
        public void Close(TimeSpan timeout)
        {
            try
            {
                // The null-conditional lets Close run even when Initialize never created the inner
                // host.
                mySpaHost?.Close(timeout);
            }
            catch (TimeoutException timeoutException)
            {
                // A timeout is logged and reported but not rethrown, so Close returns normally.
                // Any other exception is reported and rethrown.
                myLog.Warn("Provided resource had not shut down properly.");

                OnWhenDeterminedHandleTimeoutException(timeoutException);
            }
            catch (Exception exc)
            {
                OnWhenDeterminedHandleException(exc);

                throw;
            }
        }

        /// <summary>
        /// Disposes object.
        /// </summary>
        public void Dispose()
        {
            (mySpaHost as IDisposable)?.Dispose();

            // The inner host is disposed before the state because it was built from members, such
            // as the background task manager and event log adapter, that the state's Dispose
            // releases.
            myData.Dispose();
        }

        #endregion
        #region Initialization

        /// <summary>
        /// Runs the first stage. The order matters because later steps read members set earlier.
        /// For example, the event log adapter needs ManagedObject.DisplayName, and the collect
        /// status needs ConsoleConfiguration, which in turn needs the root node.
        /// </summary>
        private void InitData()
        {
            var managedObjectPath = GetManagedObjectIdentityPath();

            // The node receives GetDefaultConfigServer as a method to call later, not its result.
            // The root node below instead receives a config server instance directly.
            myData.SetManagedObjectNode(new ManagedObjectNode(GetDefaultConfigServer, managedObjectPath, new MonitorResourceLock()));

            myData.SetManagedObject(GetManagedObject(myData.GetManagedObjectNode()));
            // Depends on the node stored just above and on the service configuration's key.
            myData.SetManagedObjectConfiguration(GetManagedObjectConfiguration(myData.GetManagedObjectNode(), myServiceConfiguration));

            myData.SetItemKey(myServiceConfiguration.Key);
            myData.SetHostConfigurationManager(myHostConfigurationManager);

            myData.SetRootNode(new RootNode(GetDefaultConfigServer()));
            myData.SetConsoleConfiguration(GetConsoleConfiguration(myData.GetRootNode(), myServiceConfiguration));

            myData.SetEventLogWriter(LogHelper.GetProductEventLog());
            // The extended strings start with exactly two entries: the display name, then the
            // key's item value. UpdateHostFromManagedObjectAndConsoleConfigurations overwrites
            // them by index 0 and 1.
            myData.SetEventLogAdapter(new EventLogAdapter(
                myData.GetEventLogWriter(),
                new MonitorResourceLock(),
                new[] { myData.ManagedObject.DisplayName, myServiceConfiguration.Key.ItemValue }));

            // The background task manager obtains the state through GetInitializationData, so its
            // use triggers the second stage. Its update callback refreshes the host name before
            // the managed object names, in that order so the rewritten event log strings pick up
            // the new host name.
            myData.SetBackgroundTaskManager(new BackgroundTaskManager.BackgroundTaskManager(
                new CreationPolicyAdapter<IInitializationData>(GetInitializationData),
                () =>
                {
                    UpdateHostFromHostConfiguration();
                    UpdateHostFromManagedObjectAndConsoleConfigurations();
                },
                myData.GetEventLogAdapter(),
                myInitializationCancellation));

            // The collect status, actual period holder and log level provider all read the same
            // SIT collect status file. Collect status events pass through the time-throttling
            // decorator over the event log adapter.
            myData.SetCollectStatus(CreateCollectStatus(
                myData.ConsoleConfiguration.SitCollectStatusFilename,
                new EventWriterThrottlingByTimeDecorator(myData.GetEventLogAdapter(), myEventSavingTimeSpan),
                myData.ManagedObjectConfiguration.ExcludedEventLogIds));
            myData.SetActualPeriodHolder(CreateActualPeriodHolder(
                myData.ConsoleConfiguration.SitCollectStatusFilename));
            myData.SetLogLevelProvider(CreateLogLevelProvider(
                myData.ConsoleConfiguration.SitCollectStatusFilename));

            // GetAuditWriter is passed as a method, so the audit writer is produced by the second
            // stage only when the factory calls it.
            var auditEventWriterFactory = new EventProcessorFactory(
                myData.ManagedObjectConfiguration,
                GetAuditWriter);

            var systemConfigurationProvider = new ConfigurationProxy(
                myData.GetBackgroundTaskManager(),
                             myData.ManagedObjectConfiguration);

            // The status provider is built from the health data path of the console configuration.
            var sitInstanceManagerStatusProvider = SitInstanceManagerStatusProviderFactory.GetSitStatusProvider(myData.ConsoleConfiguration.HealthDataPath);
            var backgroundTaskManager = myData.GetBackgroundTaskManager();
            // A second GetManagedObjectConfiguration call, which gives the SIT instance manager
            // and the statistics collector factory a configuration object separate from the one
            // stored in the state.
            var objectConfiguration = GetManagedObjectConfiguration(myData.GetManagedObjectNode(), myServiceConfiguration);
            // WaitForInitializationTaskExecution is passed as a method group and deployment as a
            // lambda over the token. Both therefore run on the background task manager at the time
            // the SIT instance manager invokes them.
            var sitInstanceManager = new SitInstanceManager(
                myData.ConsoleConfiguration,
                objectConfiguration,
                GetNewStateInTimeServiceFactoryFunc(),
                myData.GetCollectStatus(),
                myData.GetActualPeriodHolder(),
                myData.GetLogLevelProvider(),
                sitInstanceManagerStatusProvider,
                backgroundTaskManager.WaitForInitializationTaskExecution,
                token => backgroundTaskManager.DeployAgentIfNeeded(token));

            var statisticsCollectorFactory = GetStatisticsCollectorFactory(objectConfiguration);

            // The health data provider and console configuration reach the host as creation
            // policies over GetHealthDataWriter and the parameterless GetConsoleConfiguration,
            // both of which go through GetInitializationData. The host is assigned last, so an
            // exception in any step above leaves mySpaHost at its previous value.
            mySpaHost = new SpaInstanceHost(
                systemConfigurationProvider,
                auditEventWriterFactory,
                myData.GetBackgroundTaskManager(),
                new CreationPolicyAdapter<IHealthDataProvider>(GetHealthDataWriter),
                new CreationPolicyAdapter<IConsoleConfiguration>(GetConsoleConfiguration),
                myData.GetEventLogAdapter(),
                GetMyServiceName(),
                sitInstanceManager,
                statisticsCollectorFactory
                );
        }

        /// <summary>
        /// Builds a creation policy that, given a managed object configuration, asks that
        /// configuration's SharePoint service provider for a state-in-time service wrapped in a
        /// resource wrapper.
        /// </summary>
        private IContextCreationPolicy<CustomResourceWrapper<IStateInTimeService>, IManagedObjectConfiguration> GetNewStateInTimeServiceFactoryFunc()
        {
            return ContextCreationPolicyFactory.Create<CustomResourceWrapper<IStateInTimeService>, IManagedObjectConfiguration>(managedObjectConfiguration => managedObjectConfiguration.GetSharePointServiceProvider().GetStateInTimeService());
        }

        /// <summary>
        /// The managed object configuration is captured now; only the product installation GUID is
        /// supplied when the policy creates a collector.
        /// </summary>
        private IContextCreationPolicy<IStatisticsCollector, Guid> GetStatisticsCollectorFactory(IManagedObjectConfiguration moConfiguration)
        {
            return ContextCreationPolicyFactory.Create<IStatisticsCollector, Guid>(productInstallationGuid => new StatisticsCollector(moConfiguration, productInstallationGuid));
        }

        /// <summary>
        /// Runs the second stage under the lock in GetInitializationData. Each member is created
        /// only when it is still null, so members made by InitData are reused and a retry after a
        /// failure resumes where the previous run stopped. The service name, the event log strings
        /// and the health provider's exclude filter are refreshed on every run.
        /// </summary>
        private void UpdateInstanceIfChanged()
        {
            if (myData.GetRootNode() == null)
            {
                myData.SetRootNode(new RootNode(GetDefaultConfigServer()));
            }

            if (myData.LicenseManager == null)
            {
                // The license manager is built over the root node, which is why the root node
                // check comes first.
                myData.SetLicenseManager(new LicenseManager(ProductInfo.Get().CollectorId, myData.GetRootNode()));
            }

            var managedObjectPath = GetManagedObjectIdentityPath();

            if (myData.GetManagedObjectNode() == null)
            {
                myData.SetManagedObjectNode(new ManagedObjectNode(GetDefaultConfigServer, managedObjectPath, new MonitorResourceLock()));
            }

            if (myData.ManagedObject == null)
            {
                myData.SetManagedObject(GetManagedObject(myData.GetManagedObjectNode()));
            }

            if (myData.GetItemValueFunc == null)
            {
                // The func reads myHostName on each call, so it follows later host name changes
                // without being replaced.
                myData.SetGetItemValueFunc(GetItemValue(myHostName));
            }

            if (myData.ManagedObjectConfiguration == null)
            {
                myData.SetManagedObjectConfiguration(GetManagedObjectConfiguration(myData.GetManagedObjectNode(), myServiceConfiguration));
            }

            if (myData.HostConfigurationManager == null)
            {
                myData.SetHostConfigurationManager(myHostConfigurationManager);
            }

            // Set on every run. Until this line has run, the exception handlers see no service
            // name and report unexpected errors instead of service failures.
            myData.SetServiceName(myServiceConfiguration.ServiceName);

            if (myData.GetEventLogWriter() == null)
            {
                myData.SetEventLogWriter(LogHelper.GetProductEventLog());
            }

            if (myData.GetEventLogAdapter() == null)
            {
                myData.SetEventLogAdapter(new EventLogAdapter(
                    myData.GetEventLogWriter(),
                    new MonitorResourceLock(),
                    new[] { myData.ManagedObject.DisplayName, myServiceConfiguration.Key.ItemValue }));
            }
            else
            {
                // An adapter made by InitData is kept, and its two extended strings are reset to
                // the current display name and the key's item value.
                myData.GetEventLogAdapter().ExtendedString = new List<string>
                {
                    myData.ManagedObject.DisplayName,
                    myServiceConfiguration.Key.ItemValue
                };
            }

            if (myData.ConsoleConfiguration == null)
            {
                myData.SetConsoleConfiguration(GetConsoleConfiguration(myData.GetRootNode(), myServiceConfiguration));
            }

            if (myData.HealthProvider == null)
            {
                myData.SetHealthProvider(GetHealthProvider(myData.ConsoleConfiguration, myData.GetEventLogAdapter()));
            }

            // Reassigned on each run, combining the fixed not-reported ids with the excluded ids
            // of the current managed object configuration.
            myData.HealthProvider.ExcludeFilter = GetExcludeEventsFilter(myData.ManagedObjectConfiguration);

            if (myData.AuditArchiveDataFactory == null)
            {
                myData.SetAuditArchiveDataFactory(CreateAuditArchiveDataFactory(myData.ConsoleConfiguration.AuditArchiveDataPath));
            }

            // These funcs read the path under the console configuration's lock each time they are
            // invoked, rather than once here.
            Func<string> getTempDataPath = () => Utils.ExecuteWithLock(myData.ConsoleConfiguration, () => myData.ConsoleConfiguration.TempDataPath);
            Func<string> getArchivePath = () => Utils.ExecuteWithLock(myData.ConsoleConfiguration, () => myData.ConsoleConfiguration.AuditArchiveDataPath);

            // The three writers share both path funcs and the archive factory. Each creation step
            // also stores its archive writer on that factory, so the factory has to be created
            // before them.
            if (myData.AuditEventWriter == null)
            {
                myData.SetAuditEventWriter(CreateAuditEventWriter(
                    getTempDataPath,
                    getArchivePath,
                    myData.AuditArchiveDataFactory));
            }

            if (myData.SecurityEventWriter == null)
            {
                myData.SetSecurityEventWriter(CreateSecurityEventWriter(
                    getTempDataPath,
                    getArchivePath,
                    myData.AuditArchiveDataFactory));
            }

            if (myData.ViewEventWriter == null)
            {
                myData.SetViewEventWriter(CreateViewEventWriter(
                    getTempDataPath,
                    getArchivePath,
                    myData.AuditArchiveDataFactory));
            }

            // Repositories are loaded only together with a newly created cache manager, and they
            // report through the health provider, which therefore has to be set above.
            if (myData.CacheDataManager == null)
            {
                myData.SetCacheDataManager(new CacheDataManager(
                    myData.ConsoleConfiguration.ProviderStoreCacheDataPath,
                    myData.ManagedObjectConfiguration.CommonConfiguration.SaveCachePeriod,
                    false));

                LoadProviderRepositories(myData.CacheDataManager, myData.HealthProvider);
            }

            // These three are normally set by InitData already; the checks create them only if
            // they are still null.
            if (myData.GetCollectStatus() == null)
            {
                myData.SetCollectStatus(CreateCollectStatus(
                    myData.ConsoleConfiguration.SitCollectStatusFilename,
                    new EventWriterThrottlingByTimeDecorator(myData.GetEventLogAdapter(), myEventSavingTimeSpan),
                    myData.ManagedObjectConfiguration.ExcludedEventLogIds));
            }

            if (myData.GetActualPeriodHolder() == null)
            {
                myData.SetActualPeriodHolder(CreateActualPeriodHolder(
                    myData.ConsoleConfiguration.SitCollectStatusFilename));
            }

            if (myData.GetLogLevelProvider() == null)
            {
                myData.SetLogLevelProvider(CreateLogLevelProvider(
                    myData.ConsoleConfiguration.SitCollectStatusFilename));
            }
        }
        #endregion

        #region Functions

        /// <summary>
        /// Re-reads the managed object from its node and copies Name and DisplayName into the
        /// existing ManagedObject instance instead of replacing it, so holders of that instance see
        /// the new names. The event log strings are copied, entries 0 and 1 are replaced with the
        /// display name and current host name, and the list is assigned back. This needs at least
        /// two entries, which every adapter created in this class has.
        /// </summary>
        private void UpdateHostFromManagedObjectAndConsoleConfigurations()
        {
            var managedObject = GetManagedObject(myData.GetManagedObjectNode());

            myData.ManagedObject.Name = managedObject.Name;
            myData.ManagedObject.DisplayName = managedObject.DisplayName;

            var items = myData.GetEventLogAdapter().ExtendedString.ToList();
            items[0] = managedObject.DisplayName;
            items[1] = myHostName.Get();
            myData.GetEventLogAdapter().ExtendedString = items;
        }

        /// <summary>
        /// Updates host after configuration changed
        /// </summary>
        private void UpdateHostFromHostConfiguration()
        {
            // TryGetItemByKey can yield null. The host name changes only when an entry exists with
            // a non-null display name; otherwise the previous name is kept.
            var currentHostConfiguration = myHostConfigurationManager.TryGetItemByKey(myServiceConfiguration.Key);
            var myDisplayName = currentHostConfiguration?.DisplayName;
            if (myDisplayName != null)
            {
                myHostName.Set(myDisplayName);
            }
        }

        private string GetMyServiceName()
        {
            return myServiceConfiguration.ServiceName;
        }

        /// <summary>
        /// Forces the second stage and turns a failure into false after logging it. Because the
        /// failure leaves myWasLockUsed false, a later call tries again.
        /// </summary>
        private bool TryInitData()
        {
            try
            {
                GetInitializationData();
                return true;
            }
            catch (Exception exc)
            {
                myLog.Error("Error in second stage initialization.", exc);

                return false;
            }
        }

        /// <summary>
        /// Gets input data.
        /// </summary>
        private string GetManagedObjectIdentityPath()
        {
            // The key's container id serves as the identity path of the managed object node.
            return myServiceConfiguration.Key.ContainerId;
        }

        /// <summary>
        /// Gets info about monitored server.
        /// </summary>
        private static ManagedObject GetManagedObject(IManagedObjectNode node)
        {
            var confHelper = new ConfigurationHelper();
            var managedObject = confHelper.GetManagedObject(node);
            return managedObject;
        }

        /// <summary>
        /// Gets collector configuration for host.
        /// </summary>
        private static IManagedObjectConfiguration GetManagedObjectConfiguration(IManagedObjectNode node, HostItemConfiguration<HostItemKey> hostItemConfiguration)
        {
            // Loads this host's item configuration from the product's managed objects
            // configuration directory. Each call creates a new ConfigurationManager and lock and
            // passes the trailing true unchanged to GetItemConfiguration.
            string managedObjectConfigurationDirectory = GetManagedObjectConfigurationDirectory();

            var managedObjectConfigurationManager =
                new ConfigurationManager(managedObjectConfigurationDirectory);

            var managedObjectConfiguration = managedObjectConfigurationManager.GetItemConfiguration(node, hostItemConfiguration, new MonitorResourceLock(), true);
            return managedObjectConfiguration;
        }

        /// <summary>
        /// Gets value of host item(display name of host).
        /// </summary>
        private static Func<string> GetItemValue(WrapperTemplate<string> hostName)
        {
            // The closure captures the wrapper, not its current string, so each call returns the
            // latest name set on it.
            return () => hostName.Get();
        }

        /// <summary>
        /// Gets console configuration.
        /// </summary>
        private static IConsoleConfiguration GetConsoleConfiguration(IRootNode rootNode, SpaServiceConfiguration hostItemConfiguration)
        {
            // When no supported agent versions can be loaded, the provider keeps whatever
            // SupportedAgents value it already had.
            ProxyConsoleConfigurationProvider provider =
                new ProxyConsoleConfigurationProvider(rootNode, hostItemConfiguration, ProductConfigurationHelper.GetProductInstallationPath());

            var agentVersions = AgentManagerHelper.TryLoadSupportedAgentVersions(provider.SupportedAgentsFileName);
            if (agentVersions != null)
            {
                provider.SupportedAgents = agentVersions;
            }

            return provider;
        }

        /// <summary>
        /// Called by the event processor factory. The first call can run the second stage; later
        /// calls return the writer already stored.
        /// </summary>
        private IDataSetWriter<Event> GetAuditWriter()
        {
            return GetInitializationData().AuditEventWriter;
        }

        #endregion

        /// <summary>
        /// Gets the global default config server.
        /// </summary>
        private static IConfigServer GetDefaultConfigServer()
        {
            // Both the managed object node and the root node obtain their config server from this
            // factory.
            return ConfigServerFactory.GetInstance();
        }

        private IHealthDataProvider GetHealthDataWriter()
        {
            return GetInitializationData().HealthProvider;
        }

        private IConsoleConfiguration GetConsoleConfiguration()
        {
            return GetInitializationData().ConsoleConfiguration;
        }

        /// <summary>
        /// Double-checked locking: the volatile flag lets calls after a successful run skip the
        /// lock, and the inner check stops a thread that waited on the lock from running the update
        /// a second time. The flag is set only after UpdateInstanceIfChanged returns, so an
        /// exception propagates to the caller and the next call retries.
        /// </summary>
        private ServiceHostState GetInitializationData()
        {
            if (!myWasLockUsed)
            {
                using (new AutoLock(myResourceLock))
                {
                    if (!myWasLockUsed)
                    {
                        UpdateInstanceIfChanged();

                        myWasLockUsed = true;
                    }
                }
            }

            return myData;
        }

        /// <summary>
        /// Prefers reporting a service failure through the health provider, which needs both the
        /// provider and the service name from the second stage. Otherwise it logs an unexpected
        /// error to the event log adapter, and it writes nothing if that adapter is also null, for
        /// example when Close runs before Initialize.
        /// </summary>
        private void OnWhenDeterminedHandleException(Exception exc)
        {
            var myHealthDataProvider = myData.HealthProvider;
            var mySvcctrlName = myData.GetServiceName();

            if (myHealthDataProvider != null && mySvcctrlName != null)
            {
                LogUtils.LogEvent(myHealthDataProvider, EventsHelper.GetServiceFailedError(mySvcctrlName, exc.Message));
            }
            else
            {
                var eventLog = myData.GetEventLogAdapter();

                if (eventLog == null)
                {
                    return;
                }

                LogUtils.LogEvent(eventLog, EventsHelper.GetUnexpectedError(exc.Message));
            }
        }

        /// <summary>
        /// Unlike the general handler, this one never uses the health provider. Both branches write
        /// to the event log adapter: a service-failed event when the service name is known, an
        /// unexpected-error event otherwise, and nothing without an adapter.
        /// </summary>
        private void OnWhenDeterminedHandleTimeoutException(TimeoutException timeoutException)
        {
            if (myData.GetServiceName() != null)
            {
                var eventLog = myData.GetEventLogAdapter();

                if (eventLog == null)
                {
                    return;
                }

                LogUtils.LogEvent(eventLog, EventsHelper.GetServiceFailedError(myData.GetServiceName(), timeoutException.Message));
            }
            else
            {
                var eventLog = myData.GetEventLogAdapter();

                if (eventLog == null)
                {
                    return;
                }

                LogUtils.LogEvent(eventLog, EventsHelper.GetUnexpectedError(timeoutException.Message));
            }
        }

        /// <summary>
        /// Gets health provider.
        /// </summary>
        private static IHealthDataProvider GetHealthProvider(
            IConsoleConfiguration consoleConfiguration,
            IDataSetWriter<LogEventInfo> eventDataWriter)
        {
            // The health data path is read once, under the console configuration's lock, at
            // creation; health events are written through the given writer.
            return HealthDataProviderFactory.GetDefault(
                Utils.ExecuteWithLock(consoleConfiguration, () => consoleConfiguration.HealthDataPath),
                new MultithreadedModel<MonitorResourceLock>(),
                eventDataWriter);
        }

        /// <summary>
        /// Gets must exclude events filter.
        /// </summary>
        private static ExcludeEventsFilter GetExcludeEventsFilter(IManagedObjectConfiguration moConfiguration)
        {
            // Three event ids are always placed in the not-reported set. The configured excluded
            // ids are then assigned to the separate ExcludeEvents collection.
            var healthFilter = new ExcludeEventsFilter
            {
                NotReportedEvents =
                {
                    (int) EventLogIds.AgentNotInstalled,
                    (int) EventLogIds.RetentionAgentRuleChanged,
                    (int) EventLogIds.SiteCollectionAccessAgentRuleChanged
                }
            };

            healthFilter.ExcludeEvents.Assign(moConfiguration.ExcludedEventLogIds);

            return healthFilter;
        }

        /// <summary>
        /// Creates audit archive factory.
        /// </summary>
        private AuditArchiveDataFactory CreateAuditArchiveDataFactory(string auditArchiveDataPath)
        {
            var auditArchiveDataManager = new AuditDataManager(auditArchiveDataPath);
            // Corrupt archive data is logged, reported as a load-record error when the event log
            // adapter exists, and then raised as a FormatException to the code that was reading
            // the data.
            auditArchiveDataManager.ReadLogDataErrorHandler = (sender, args) =>
            {
                myLog.Error("Snapshot data is corrupted.");

                var eventLog = myData.GetEventLogAdapter();

                if (eventLog != null)
                {
                    LogUtils.LogEvent(
                        eventLog,
                        EventsHelper.GetLoadRecordError("Snapshot data is corrupted."));
                }

                throw new FormatException("Snapshot data is corrupted.");
            };

            // Report and log data are both read from the same archive path with the same true
            // argument.
            var result =
                new AuditArchiveDataFactory(
                    auditArchiveDataManager.GetAuditArchiveReport(auditArchiveDataPath, true),
                    auditArchiveDataManager.GetAuditArchiveLogData(auditArchiveDataPath, true));

            return result;
        }

        /// <summary>
        /// Creates audit event writer.
        /// </summary>
        /// <param name="getTempDataPath">The temporary data path.</param>
        /// <param name="getArchivePath">The archive data path.</param>
        /// <param name="factory">The audit archive data factory.</param>
        private static IFileDataSetWriter<Event> CreateAuditEventWriter(
            Func<string> getTempDataPath,
            Func<string> getArchivePath,
            AuditArchiveDataFactory factory)
        {
            // Builds a composite writer whose first member writes under the temp data path and
            // whose second writes under the archive path. Each writer sits in a resource wrapper
            // inside a using block and is detached once it is handed on. A failure before the
            // return leaves the wrapped writer inside its using block, while success returns the
            // composite detached.
            using (var tempWriterWrapper = WrappersHelper.CreateResourceWrapper<IFileDataSetWriter<Event>>(new AuditEventWriterFactory(getTempDataPath).Create()))
            {
                var writerLock = new MonitorResourceLock();

                using (var curWriterWrapper = WrappersHelper.CreateResourceWrapper(
                    new CompositeFileDataSetWriter<Event>(tempWriterWrapper.Get(), writerLock)))
                {
                    // The composite now holds the temp writer, so the temp wrapper releases it.
                    tempWriterWrapper.Detach();

                    var currentWriter = new AuditEventWriterFactory(getArchivePath).Create();

                    Utils.ExecuteExceptionSafeOperation(currentWriter, curWriterWrapper.Get().Add);

                    // The archive factory keeps its own reference to the archive writer that was
                    // also handed to the composite's Add.
                    factory.CurrentAuditEventWriter = currentWriter;

                    return curWriterWrapper.Detach();
                }
            }
        }

        /// <summary>
        /// Creates security event writer.
        /// </summary>
        /// <param name="getTempDataPath">The temporary data path.</param>
        /// <param name="getArchivePath">The archive data path.</param>
        /// <param name="factory">The audit archive data factory.</param>
        private static IFileDataSetWriter<SecurityEvent> CreateSecurityEventWriter(
            Func<string> getTempDataPath,
            Func<string> getArchivePath,
            AuditArchiveDataFactory factory)
        {
            // Same construction as CreateAuditEventWriter, for security events; the archive writer
            // is stored as the factory's CurrentSecurityEventWriter.
            using (var tempWriterWrapper = WrappersHelper.CreateResourceWrapper<IFileDataSetWriter<SecurityEvent>>(new SecurityEventWriterFactory(getTempDataPath).Create()))
            {
                var writerLock = new MonitorResourceLock();

                using (var curWriterWrapper = WrappersHelper.CreateResourceWrapper(
                    new CompositeFileDataSetWriter<SecurityEvent>(tempWriterWrapper.Get(), writerLock)))
                {
                    tempWriterWrapper.Detach();

                    var currentWriter = new SecurityEventWriterFactory(getArchivePath).Create();

                    Utils.ExecuteExceptionSafeOperation(currentWriter, curWriterWrapper.Get().Add);

                    factory.CurrentSecurityEventWriter = currentWriter;

                    return curWriterWrapper.Detach();
                }
            }
        }

        /// <summary>
        /// Creates view event writer.
        /// </summary>
        /// <param name="getTempDataPath">The temporary data path.</param>
        /// <param name="getArchivePath">The archive data path.</param>
        /// <param name="factory">The audit archive data factory.</param>
        private static IFileDataSetWriter<ViewEvent> CreateViewEventWriter(
            Func<string> getTempDataPath,
            Func<string> getArchivePath,
            AuditArchiveDataFactory factory)
        {
            // Same construction as CreateAuditEventWriter, for view events; the archive writer is
            // stored as the factory's CurrentViewEventWriter.
            using (var tempWriterWrapper = WrappersHelper.CreateResourceWrapper<IFileDataSetWriter<ViewEvent>>(new ViewEventWriterFactory(getTempDataPath).Create()))
            {
                var writerLock = new MonitorResourceLock();

                using (var curWriterWrapper = WrappersHelper.CreateResourceWrapper(
                    new CompositeFileDataSetWriter<ViewEvent>(tempWriterWrapper.Get(), writerLock)))
                {
                    tempWriterWrapper.Detach();

                    var currentWriter = new ViewEventWriterFactory(getArchivePath).Create();

                    Utils.ExecuteExceptionSafeOperation(currentWriter, curWriterWrapper.Get().Add);

                    factory.CurrentViewEventWriter = currentWriter;

                    return curWriterWrapper.Detach();
                }
            }
        }

        private static string GetManagedObjectConfigurationDirectory()
        {
            return ProductConfigurationHelper.GetManagedObjectsConfigurationPath();
        }

        /// <summary>
        /// Loads the cached group and role collections under their collection names and passes the
        /// given event writer to each load.
        /// </summary>
        private static void LoadProviderRepositories(ICacheDataManager cacheDataManager, IDataSetWriter<LogEventInfo> eventDataWriter)
        {
            var groups = cacheDataManager.GetGroups();
            var groupsCollectionName = cacheDataManager.GetGroupsCollectionName();
            
            groups.TryLoadCollection(groupsCollectionName, eventDataWriter);

            var roles = cacheDataManager.GetRoles();
            var rolesCollectionName = cacheDataManager.GetRolesCollectionName();

            roles.TryLoadCollection(rolesCollectionName, eventDataWriter);
        }

        /// <summary>
        /// All three collect-status helpers build their objects through Factory from the same
        /// status file name.
        /// </summary>
        private static ICollectStatus CreateCollectStatus(string statusFileName, IDataSetWriter<LogEventInfo> eventDataWriter, IEnumerable<int> excludedEventLogIds)
        {
            return Factory.GetCollectStatus(statusFileName, eventDataWriter, CreateStateInTimeCollectLogEventFactory(excludedEventLogIds));
        }

        private static IHolder<TimeSpan> CreateActualPeriodHolder(string statusFileName)
        {
            return Factory.GetCollectStatusActualPeriodHolder(statusFileName);
        }

        private static IProvider<LogEventLevel> CreateLogLevelProvider(string statusFileName)
        {
            return Factory.GetCollectStatusLevelProvider(statusFileName);
        }

        private static IStateInTimeLogEventFactory CreateStateInTimeCollectLogEventFactory(IEnumerable<int> excludedEventLogIds)
        {
            return new StateInTimeLogEventFactory();
        }

        /// <summary>
        /// Holds the data of the hosted instance.
        /// </summary>
        private sealed class ServiceHostState : IDisposable, IInitializationData
        {
            /// <summary>
            /// Fields of disposable types change only through ReplaceDisposable in their setters,
            /// so storing a new value disposes the old one. The other fields are plain assignments
            /// and are never disposed by this class.
            /// </summary>
            private string myServiceName;
            private IManagedObjectConfiguration myManagedObjectConfiguration;
            private IConsoleConfiguration myConsoleConfiguration;
            private ManagedObject myManagedObject;
            private Func<string> myGetItemValueFunc;
            private ILicenseManager myLicenseManager;
            private AuditArchiveDataFactory myAuditArchiveDataFactory;
            private HostItemKey myItemKey;
            private HostConfigurationManager<HostItemKey, SpaServiceConfiguration> myHostConfigurationManager;
            private ICollectStatus myCollectStatus;
            private IHolder<TimeSpan> myActualPeriodHolder;
            private IProvider<LogEventLevel> myLogLevelProvider;
            private IRootNode myRootNode;
            private IManagedObjectNode myManagedObjectNode;
            private IEventLogWriter myEventLogWriter;
            private EventLogAdapter myEventLogAdapter;
            private IHealthDataProvider myHealthProvider;
            private IFileDataSetWriter<Event> myAuditEventWriter;
            private IFileDataSetWriter<SecurityEvent> mySecurityEventWriter;
            private IFileDataSetWriter<ViewEvent> myViewEventWriter;
            private CacheDataManager myCacheDataManager;
            private IBackgroundTaskManager myBackgroundTaskManager;

            public string GetServiceName()
            {
                return myServiceName;
            }

            public void SetServiceName(string value)
            {
                myServiceName = value;
            }

            public IRootNode GetRootNode()
            {
                return myRootNode;
            }

            public void SetRootNode(IRootNode value)
            {
                ReplaceDisposable(ref myRootNode, value);
            }

            public IManagedObjectConfiguration ManagedObjectConfiguration
            {
                get { return myManagedObjectConfiguration; }
            }

            public void SetManagedObjectConfiguration(IManagedObjectConfiguration value)
            {
                myManagedObjectConfiguration = value;
            }

            public IConsoleConfiguration ConsoleConfiguration
            {
                get { return myConsoleConfiguration; }
            }

            public void SetConsoleConfiguration(IConsoleConfiguration value)
            {
                myConsoleConfiguration = value;
            }

            public ManagedObject ManagedObject
            {
                get { return myManagedObject; }
            }

            public void SetManagedObject(ManagedObject value)
            {
                myManagedObject = value;
            }

            public Func<string> GetItemValueFunc
            {
                get { return myGetItemValueFunc; }
            }

            public void SetGetItemValueFunc(Func<string> value)
            {
                myGetItemValueFunc = value;
            }

            public ILicenseManager LicenseManager
            {
                get { return myLicenseManager; }
            }

            public void SetLicenseManager(ILicenseManager value)
            {
                myLicenseManager = value;
            }

            public IManagedObjectNode GetManagedObjectNode()
            {
                return myManagedObjectNode;
            }

            public void SetManagedObjectNode(IManagedObjectNode value)
            {
                ReplaceDisposable(ref myManagedObjectNode, value);
            }

            public IEventLogWriter GetEventLogWriter()
            {
                return myEventLogWriter;
            }

            public void SetEventLogWriter(IEventLogWriter value)
            {
                ReplaceDisposable(ref myEventLogWriter, value);
            }

            public EventLogAdapter GetEventLogAdapter()
            {
                return myEventLogAdapter;
            }

            public void SetEventLogAdapter(EventLogAdapter value)
            {
                ReplaceDisposable(ref myEventLogAdapter, value);
            }

            public IHealthDataProvider HealthProvider
            {
                get { return myHealthProvider; }
            }

            public void SetHealthProvider(IHealthDataProvider value)
            {
                ReplaceDisposable(ref myHealthProvider, value);
            }

            public IFileDataSetWriter<Event> AuditEventWriter
            {
                get { return myAuditEventWriter; }
            }

            public void SetAuditEventWriter(IFileDataSetWriter<Event> value)
            {
                ReplaceDisposable(ref myAuditEventWriter, value);
            }

            public IFileDataSetWriter<SecurityEvent> SecurityEventWriter
            {
                get { return mySecurityEventWriter; }
            }

            public void SetSecurityEventWriter(IFileDataSetWriter<SecurityEvent> value)
            {
                ReplaceDisposable(ref mySecurityEventWriter, value);
            }

            public IFileDataSetWriter<ViewEvent> ViewEventWriter
            {
                get { return myViewEventWriter; }
            }

            public void SetViewEventWriter(IFileDataSetWriter<ViewEvent> value)
            {
                ReplaceDisposable(ref myViewEventWriter, value);
            }

            public AuditArchiveDataFactory AuditArchiveDataFactory
            {
                get { return myAuditArchiveDataFactory; }
            }

            public void SetAuditArchiveDataFactory(AuditArchiveDataFactory value)
            {
                myAuditArchiveDataFactory = value;
            }

            public CacheDataManager CacheDataManager
            {
                get { return myCacheDataManager; }
            }

            public void SetCacheDataManager(CacheDataManager value)
            {
                ReplaceDisposable(ref myCacheDataManager, value);
            }

            public IBackgroundTaskManager GetBackgroundTaskManager()
            {
                return myBackgroundTaskManager;
            }

            public void SetBackgroundTaskManager(IBackgroundTaskManager value)
            {
                ReplaceDisposable(ref myBackgroundTaskManager, value);
            }

            public HostItemKey ItemKey
            {
                get { return myItemKey; }
            }

            public void SetItemKey(HostItemKey value)
            {
                myItemKey = value;
            }

            public HostConfigurationManager<HostItemKey, SpaServiceConfiguration> HostConfigurationManager
            {
                get { return myHostConfigurationManager; }
            }

            public void SetHostConfigurationManager(HostConfigurationManager<HostItemKey, SpaServiceConfiguration> value)
            {
                myHostConfigurationManager = value;
            }

            public ICollectStatus GetCollectStatus()
            {
                return myCollectStatus;
            }

            public void SetCollectStatus(ICollectStatus value)
            {
                myCollectStatus = value;
            }

            public IHolder<TimeSpan> GetActualPeriodHolder()
            {
                return myActualPeriodHolder;
            }

            public void SetActualPeriodHolder(IHolder<TimeSpan> value)
            {
                myActualPeriodHolder = value;
            }

            public IProvider<LogEventLevel> GetLogLevelProvider()
            {
                return myLogLevelProvider;
            }

            public void SetLogLevelProvider(IProvider<LogEventLevel> value)
            {
                myLogLevelProvider = value;
            }

            /// <summary>
            /// Releases members by setting each to null: disposable members are disposed through
            /// their setters, while the others are simply dropped. The background task manager goes
            /// first, and the event log adapter goes before the event log writer it was built over.
            /// The collect status, period holder, log level provider, item value func and service
            /// name are left as they are.
            /// </summary>
            public void Dispose()
            {
                SetBackgroundTaskManager(null);
                SetCacheDataManager(null);
                SetSecurityEventWriter(null);
                SetAuditEventWriter(null);
                SetViewEventWriter(null);
                SetAuditArchiveDataFactory(null);
                SetHealthProvider(null);
                SetEventLogAdapter(null);
                SetEventLogWriter(null);
                SetConsoleConfiguration(null);
                SetManagedObjectConfiguration(null);
                SetManagedObject(null);
                SetLicenseManager(null);
                SetManagedObjectNode(null);
                SetRootNode(null);
                SetItemKey(null);
                SetHostConfigurationManager(null);
            }

            /// <summary>
            /// Disposes the current value before storing the new one, without checking that they
            /// differ. Setting the same instance again therefore leaves a disposed object in the
            /// field, so callers pass only new instances or null.
            /// </summary>
            private static void ReplaceDisposable<T>(ref T field, T value) where T : class, IDisposable
            {
                DisposeIfNotNull(field);
                field = value;
            }

            private static void DisposeIfNotNull<T>(T value) where T : class, IDisposable
            {
                value?.Dispose();
            }
        }
    }
}

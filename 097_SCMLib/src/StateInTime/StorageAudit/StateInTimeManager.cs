/*
 * Runs the state-in-time work for one audited system, identified by the collector id. Start builds
 * a service that pairs an AuditedSystemStateInTimeManager with an
 * UpdateStateInTimeCommandSubscription for the same id. Starting the manager and subscribing
 * happen in a thread-pool work item, so Start returns before either is running. When the
 * subscription raises its command event, the matching service is found by id and a Refresh of its
 * manager is queued to the thread pool. Dispose, also reached through Stop, stops each manager,
 * detaches and unsubscribes its subscription, and then disposes the configuration provider.
 */
namespace SCMLib.StateInTime.StorageAudit
{
    using global::SCMLib.ConfServer;
    using global::SCMLib.StateInTime.Library.Common.Configuration;
    using global::SCMLib.StateInTime.Library.Common.ConfigurationProvider;
    using global::SCMLib.StateInTime.Library.Common.Threading;
    using global::SCMLib.StateInTime.Library.EllavanLogging;
    using global::SCMLib.StateInTime.Library.SnapshotSync;
    using global::SCMLib.StateInTime.SessionProvider;
    using global::SCMLib.StaticReports;
    using Ellavan.AuditCore;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;

    public class StateInTimeManager : IDisposable
    {
        private readonly IConfigServer configServer;
        private readonly ITraceLogger trace;
        private readonly IHealthLogger logger;

        /// <summary>
        /// Set to true at the very end of Dispose, after every service is stopped and the
        /// configuration provider is disposed.
        /// </summary>
        private volatile bool isDispose = false;

        private readonly IBulkStateManagerProvider bulkStateManagerProvider;
        private readonly IAuditDatabaseSnapshotReader auditDatabaseSnapshotReader;
        private readonly IRefrashableConfigurationProvider configurationProvider;
        /// <summary>
        /// This factory is not called here. It is passed into LongTermArchiveSnapshotReader, which
        /// receives archive settings and uses them to get a sessions provider.
        /// </summary>
        private readonly Func<IAuditArchiveSettings, IAuditedSystemSitSessionsProvider> remoteSitSessionsProviderFactory;
        /// <summary>
        /// Null until Start runs, and a one-element array afterwards.
        /// </summary>
        private IEnumerable<AuditedSystemStateInTimeManagerService> siTManagerServices;

        public StateInTimeManager(
            IAuditDatabaseSnapshotReader auditDatabaseSnapshotReader,
            IRefrashableConfigurationProvider configurationProvider,
            IBulkStateManagerProvider bulkStateManagerProvider,
            IConfigServer configServer,
            IHealthLogger logger,
            ITraceLogger trace,
            Func<IAuditArchiveSettings, IAuditedSystemSitSessionsProvider> remoteSitSessionsProviderFactory)
        {
            this.trace = trace;
            this.logger = logger;
            this.configurationProvider = configurationProvider;
            this.bulkStateManagerProvider = bulkStateManagerProvider;
            this.auditDatabaseSnapshotReader = auditDatabaseSnapshotReader;
            this.remoteSitSessionsProviderFactory = remoteSitSessionsProviderFactory;

            this.configServer = configServer;
        }

        private IEnumerable<AuditedSystemStateInTimeManagerService> SiTManagerServices
        {
            get
            {
                return this.siTManagerServices;
            }
        }

        private void SetSiTManagerServices(IEnumerable<AuditedSystemStateInTimeManagerService> value)
        {
            this.siTManagerServices = value;
        }

        #region Public Methods
        public void Start()
        {
            this.InitiailizeSiTManagerServices();
        }

        public void Stop()
        {
            this.Dispose();
        }

        /// <summary>
        /// Start must have run first, because the service list is null before that.
        /// </summary>
        public void UpdateDisplayState()
        {
            foreach (var siTManagerService in this.SiTManagerServices)
            {
                siTManagerService.AuditedSystemSitManager.UpdateDisplayState();
            }
        }
        #endregion

        #region Private Methods
        private void InitiailizeSiTManagerServices()
        {
            this.SetSiTManagerServices(
                new[]
                {
                    this.CreateSitService(
                        GetCollectorId(),
                        CreateLongTermArchiveSnapshotReader(this.remoteSitSessionsProviderFactory),
                        this.CreateDatabaseSnapshotReaderFactory())
                });
        }

        private AuditedSystemStateInTimeManagerService CreateSitService(string auditedSystemId, ILongTermArchiveSnapshotReader longTermSnapshotReader, Func<IContainerConfiguration, IAuditDatabaseSnapshotReader> databaseSnapshotReaderFactory)
        {
            var newSitService = new AuditedSystemStateInTimeManagerService
            {
                AuditedSystemId = auditedSystemId,
                AuditedSystemSitManager = new AuditedSystemStateInTimeManager(
                        this.configServer,
                        auditedSystemId,
                        longTermSnapshotReader,
                        databaseSnapshotReaderFactory,
                        this.logger,
                        this.trace,
                        this.configurationProvider,
                        this.bulkStateManagerProvider),
                UpdateCommandSubscription = new UpdateStateInTimeCommandSubscription(this.configServer, auditedSystemId)
            };

            // The handler is attached before initialization is queued, so it is already in place
            // when Initialize subscribes.
            newSitService.UpdateCommandSubscription.CommandRaisedEvent += this.OnUpdateCommandRaised;

            //Инициализация SiT
            ThreadPool.QueueUserWorkItem(o => this.Initialize(newSitService));

            return newSitService;
        }

        private string GetMutexName(string auditedSystemId)
        {
            return SynchronizationHelper.CreateGlobalWaitHandleName(auditedSystemId);
        }

        private void Initialize(AuditedSystemStateInTimeManagerService taskItem)
        {
            taskItem.AuditedSystemSitManager.Start();

            taskItem.UpdateCommandSubscription.Subscribe();
        }

        private void AsyncTrigger(AuditedSystemStateInTimeManagerService taskItem)
        {
            // A null item means no service matched the id from the command, and that command is
            // ignored.
            if (taskItem == null)
            {
                return;
            }

            // Обработка изменений
            ThreadPool.QueueUserWorkItem(o => this.Trigger(taskItem.AuditedSystemSitManager));
        }

        private void Trigger(IAuditedSystemStateInTimeManager taskItem)
        {
            taskItem.Refresh();
        }

        private void OnUpdateCommandRaised(string auditedSystemId)
        {
            // The match ignores case, so an id of "ABC" from the command selects a service with id
            // "abc".
            var taskItemSit = this.SiTManagerServices.FirstOrDefault(item => item.AuditedSystemId.Equals(auditedSystemId, StringComparison.OrdinalIgnoreCase));
            this.AsyncTrigger(taskItemSit);
        }

        private void Dispose(AuditedSystemStateInTimeManagerService sitService)
        {
            // The manager is stopped first, and only then is the handler detached and the
            // subscription removed.
            sitService.AuditedSystemSitManager.Stop();

            sitService.UpdateCommandSubscription.CommandRaisedEvent -= this.OnUpdateCommandRaised;
            sitService.UpdateCommandSubscription.Unsubscribe();
        }

        public void Dispose()
        {
            // на всякий случай фиксируем
            var siTServices = this.SiTManagerServices?.ToList();

            if (siTServices != null)
            {
                siTServices.ForEach(sitService =>
                {
                    this.Dispose(sitService);
                    // After disposing a service whose manager still reports IsRunning, the code
                    // pauses once for 100 ms. It does not wait in a loop until IsRunning becomes
                    // false.
                    if (sitService.AuditedSystemSitManager.IsRunning)
                    {
                        Thread.Sleep(100);
                    }
                });
            }

            // The configuration provider is disposed even when Start never ran.
            this.configurationProvider.Dispose();

            this.isDispose = true;
        }
        #endregion

        private Func<IContainerConfiguration, IAuditDatabaseSnapshotReader> CreateDatabaseSnapshotReaderFactory()
        {
            // The container configuration is ignored, so every container gets the same reader
            // instance that was passed to the constructor.
            return containerConfiguration => this.auditDatabaseSnapshotReader;
        }

        private static string GetCollectorId()
        {
            // The audited system id is the collector guid as a string, which is the only id
            // OnUpdateCommandRaised can match.
            return CollectorConfigLoader.CollectorGuid.ToString();
        }

        private static ILongTermArchiveSnapshotReader CreateLongTermArchiveSnapshotReader(Func<IAuditArchiveSettings, IAuditedSystemSitSessionsProvider> sitSessionsProviderFactory)
        {
            return new LongTermArchiveSnapshotReader(sitSessionsProviderFactory);
        }
    }
}

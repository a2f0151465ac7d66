/*
 * Runs the service host as a Windows service. Start work is handed to a separate thread, which
 * initializes the startup utilities, logs product details, opens a host management service and
 * then runs the base start. Stop and shutdown run the base stop and then close the management
 * service. One lock makes start, stop, shutdown and the error handlers run one at a time. The
 * service host itself is not built here: the base class gets a creation policy that builds a
 * ServiceHostProxy on demand from host configuration, event log factories, ping settings, the
 * shared command provider and the cancellation token.
 */
using System;
using Common.Logging;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Common.Core.Logging;
using Ellavan.Spa.Core;
using Ellavan.Spa.Core.Configurations;
using Ellavan.Spa.Core.Services;
using Ellavan.Spa.Services.SpaServiceHost.HostManagement;
using Ellavan.Spa.Services.SpaServiceHost.Services;
using Ellavan.Spa.Core.Logging;

namespace Ellavan.Spa.Services.SpaServiceHost
{
    class HostWindowsService : WindowsService
    {
        /// <summary>
        /// Used to open the management service, and cast to IHostManagementCommandProvider for each
        /// ServiceHostProxy the creation policy builds.
        /// </summary>
        private readonly HostManagementCommandProvider _commandProvider;
        /// <summary>
        /// Held by every lifecycle method and error handler, so a stop or shutdown cannot begin
        /// while the background start is still inside its lock.
        /// </summary>
        private readonly object _lock = new object();

        /// <summary>
        /// Null until a management service opens, and set back to null when opening fails.
        /// </summary>
        private HostManagementService _hostManagementService;
        /// <summary>
        /// Filled lazily by Logger. StartManagementService and StopManagementService read it
        /// directly, which works because ProcessStart and the stop paths read Logger before calling
        /// them.
        /// </summary>
        private static ILog _logger;
        private System.ComponentModel.IContainer _components;

        public HostWindowsService(HostManagementCommandProvider commandProvider, ILockPolicy lockPolicy, CancellationTokenSource cancellation)
            : base(Create(commandProvider, lockPolicy, cancellation.Token), cancellation)
        {
            _commandProvider = commandProvider;

            InitializeComponent();
        }

        protected override void OnStartCore(string[] args)
        {
            // Start work runs on its own thread so this call returns without waiting for
            // initialization; ProcessStart catches its own failures.
            System.Threading.Thread thread = new System.Threading.Thread(() => ProcessStart(args));
            thread.Start();
        }

        void ProcessStart(string[] args)
        {
            try
            {
                lock (_lock)
                {
                    StartUtils.Init();

                    Logger.InfoFormat(GetAppNameString());

                    SystemInfoLogger.LogCommonInfo(ProductInfo.Get());

                    StartManagementService(_commandProvider);

                    base.OnStartCore(args);

                    Logger.Info(GetStartPassedString());
                }
            }
            catch (Exception exception)
            {
                // No exception leaves this thread, so a failed start is logged here and Stop is
                // called so the service does not stay running after the failure.
                ExceptionHelper.LogException(Logger, exception, GetStartFailString());
                Stop();
            }
        }

        protected override bool HandleStartError(string[] args, Exception exception)
        {
            lock (_lock)
            {
                ExceptionHelper.LogException(Logger, exception, GetStartFailString());
                return false;
            }
        }

        protected override void OnStopCore()
        {
            lock(_lock)
            {
                Logger.Info(GetStopAppNameString());
                // The base stop runs before the management service closes, the reverse of the
                // start order.
                base.OnStopCore();
                StopManagementService();
                Logger.Info(GetStopPassedString());
            }
        }

        protected override void HandleStopError(Exception exception)
        {
            lock (_lock)
            {
                ExceptionHelper.LogException(Logger, exception, GetStopFailString());
            }
        }

        protected override void OnShutdownCore()
        {
            lock (_lock)
            {
                Logger.Info(GetStopAppNameString());
                // Same sequence as OnStopCore, run on system shutdown instead of a service stop.
                base.OnShutdownCore();
                StopManagementService();
                Logger.Info(GetStopPassedString());
            }
        }

        private static string GetAppNameString()
        {
            return "Service host start";
        }

        private static string GetStartFailString()
        {
            return GetAppNameString() + " failed.";
        }

        private static string GetStartPassedString()
        {
            return GetAppNameString() + " completed.";
        }

        private static string GetStopAppNameString()
        {
            return "Service host stop";
        }

        private static string GetStopFailString()
        {
            return GetStopAppNameString() + " failed.";
        }

        private static string GetStopPassedString()
        {
            return GetStopAppNameString() + " completed.";
        }

        private static ICreationPolicy<IServiceHost> Create(HostManagementCommandProvider commandProvider, ILockPolicy lockPolicy, CancellationToken token)
        {
            // Only a delegate is passed, so configuration is read and the proxy is built when the
            // adapter invokes it, not while the constructor runs.
            return new CreationPolicyAdapter<IServiceHost>(() => CreateServiceHost(commandProvider, lockPolicy, token));
        }

        private static IServiceHost CreateServiceHost(HostManagementCommandProvider commandProvider, ILockPolicy lockPolicy, CancellationToken token)
        {
            var configurationManager = StartUtils.GetHostConfigurationManager(lockPolicy);
            var throtlingInterval = StartUtils.GetErrorsThrotlingInterval();
            // The same throttling interval goes to the event log factory and to the proxy below.
            var eventLogFactory = StartUtils.GetEventLogFactory(throtlingInterval);
            var sitEventLogFactory = StartUtils.GetSitEventLogFactory();
            var servicePingConfiguration = StartUtils.GetTaskServicePingConfiguration();

            return new ServiceHostProxy(configurationManager, eventLogFactory, sitEventLogFactory, servicePingConfiguration, (IHostManagementCommandProvider)commandProvider, throtlingInterval, token);
        }

        private void StartManagementService(HostManagementCommandProvider commandProvider)
        {
            try
            {
                HostManagementParams managementParams = new HostManagementParams(commandProvider);
                _hostManagementService = new HostManagementService(managementParams);
                // Opening waits at most five seconds. A failure is only logged as a warning, so
                // the base start still runs without host management.
                _hostManagementService.Open(TimeSpan.FromSeconds(5));
            }
            catch (Exception exception)
            {
                _logger.Warn(string.Format("Failed to open host management service: {0}", exception));
                _hostManagementService = null;
            }
        }

        private void StopManagementService()
        {
            try
            {
                HostManagementService service = _hostManagementService;
                // Null when the management service never opened, so there is nothing to close.
                // Close failures are logged and not rethrown, which lets the stop sequence go on
                // to its completion message.
                if (service != null)
                {
                    service.Close(TimeSpan.FromSeconds(5));
                }
            }
            catch (Exception exception)
            {
                _logger.Warn(string.Format("Failed to close host management service: {0}", exception));
            }
        }

        private static ILog Logger
        {
            get
            {
                // Copies the static field to a local so the null check and the return use the same
                // reference; the first call stores the class logger for later reads.
                ILog logger = _logger;
                if (logger == null)
                {
                    logger = LogManager.GetCurrentClassLogger();
                    _logger = logger;
                }
                return logger;
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Releases the container created in InitializeComponent before the base disposal.
            if (disposing && _components != null)
            {
                _components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates the container that Dispose releases and sets the name the service control
        /// manager uses for this service.
        /// </summary>
        private void InitializeComponent()
        {
            _components = new System.ComponentModel.Container();
            ServiceName = "SpaServiceHost";
        }
    }
}

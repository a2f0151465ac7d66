/*
 * Starts the service host for one named instance, either as a Windows service or in a console
 * window. Main parses the arguments and prepares the process environment. It then builds a host
 * configuration manager over XML file storage and picks out the instance's configuration. It also
 * reads the error throttling interval before running. The data path resolver is stored in a static
 * property that the logs path and trace steps read, so it must be set first. Any exception
 * reaching Main is logged as fatal and not rethrown.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.Globalization;
using System.ServiceModel;
using System.ServiceProcess;
using Common.Logging;
using Ellavan.Common.DataPathResolver;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Common.Core.Configurations;
using Ellavan.Spa.Common.Core.Logging;
using Ellavan.Spa.Common.Core.Services.Wrappers;
using Ellavan.Spa.Common.Core.Storage;
using Ellavan.Spa.Core;
using Ellavan.Spa.Core.Configurations;
using Ellavan.Spa.Services.SpaService.Configurations;
using ProductConfigurationHelper = Ellavan.Spa.Common.Core.ProductConfigurationHelper;
using ConfigurationManager = System.Configuration.ConfigurationManager;

namespace Ellavan.Spa.Services.SpaService
{
	internal static class Program
	{
		private static void Main(string[] args) {
            try {
                // The instance name from the arguments drives both the environment variable and
                // the configuration lookup below.
                var startupOptions = StartupOptions.Parse(args);
                var instanceName = startupOptions.InstanceName;
                InitializeEnvironment(instanceName);

                var defaultLockPolicy = HostConfigurationManagerFactory.GetDefaultLockPolicy();

                // The lock policy is disposed only after the host has finished running, so it
                // covers the whole lifetime of the manager built from it.
                using (defaultLockPolicy) {
                    var manager = CreateDefaultHostConfigurationManager(defaultLockPolicy);
                    // An unknown instance name throws here, before any host is created, and ends
                    // up in the fatal log below.
                    var configuration = GetConfiguration(manager, instanceName);
                    TimeSpan errorsThrottlingInterval = GetErrorsThrottlingInterval();

                    // The same cancellation source is passed into whichever host runs and is
                    // disposed once that run returns.
                    using (var cts = new CancellationTokenSource()) {
                        if (!startupOptions.IsConsole) {
                            RunAsService(configuration, manager, errorsThrottlingInterval, cts);
                        } else {
                            RunAsConsoleApplication(configuration, manager, errorsThrottlingInterval, cts);
                        }
                    }
                }

            } catch (Exception ex) {
                LogManager.GetLogger(ResourceStrings.Lookup(-710957867))
                    .Fatal(ResourceStrings.Lookup(-710958032), ex);
            }
        }

        /// <summary>
        /// A TimeoutException or CommunicationException from opening or closing the host is printed
        /// and followed by a key wait so the message stays readable. Any other exception goes on to
        /// Main's handler.
        /// </summary>
        private static void RunAsConsoleApplication(SpaServiceConfiguration configuration, HostConfigurationManager<HostItemKey, SpaServiceConfiguration> hostConfigurationManager, TimeSpan throttlingInterval, CancellationTokenSource cts) {
		    using (var consoleWindow = new ConsoleWindow()) {
		        consoleWindow.Open();
                using (var serviceHost = new ServiceHostProxy(configuration, hostConfigurationManager, throttlingInterval, cts.Token)) {
		            try {
		                serviceHost.Open();
                        Console.WriteLine(Ellavan.Spa.Common.Core.Properties.Resources.PressAnyKeyMessage);
		                Console.ReadKey();
		                // The token is cancelled before Close, so work that watches it can stop
		                // while the host is closing.
		                cts.Cancel();
		                // Close gets at most 30 seconds; a TimeoutException it raises is handled
		                // by the catch below.
		                serviceHost.Close(TimeSpan.FromSeconds(30));
		            } catch (System.TimeoutException exception) {
		                Console.WriteLine(exception.Message);
		                Console.ReadKey();
		            } catch (CommunicationException exception) {
		                Console.WriteLine(exception.Message);
		                Console.ReadKey();
		            }
		        }
		    }
		}

        private static void RunAsService(SpaServiceConfiguration spaServiceConfiguration, HostConfigurationManager<HostItemKey, SpaServiceConfiguration> hostConfigurationManager, TimeSpan throttlingInterval, CancellationTokenSource cts) {
            // AutoLog set to false stops ServiceBase from writing its automatic start and stop
            // entries to the Application event log.
            var servicesToRun = new ServiceBase[] { new SpaWindowsService(spaServiceConfiguration, hostConfigurationManager, throttlingInterval, cts) { AutoLog = false } };

            // ServiceBase.Run blocks until the service stops, and only then does Main dispose the
            // cancellation source and lock policy.
            ServiceBase.Run(servicesToRun);
        }

        /// <summary>
        /// The order is required, because the logs path and the trace messages both read the
        /// resolver set in the second step.
        /// </summary>
        private static void InitializeEnvironment(string instanceName) {
            InitInstanceEnviromentVariable(instanceName);
            InitDataPathResolver();
            InitLogsPathEnvironmentVariable();
            TraceDataPaths();
        }

	    public static void InitInstanceEnviromentVariable(string instanceName) {
	        // Process scope changes only this process's environment, not the user or machine
	        // settings.
	        Environment.SetEnvironmentVariable("InstanceName", instanceName, EnvironmentVariableTarget.Process);
	    }

        private static void InitDataPathResolver() {
            ProductConfigurationHelper.DataPathResolver = RegistryDataPathResolver.CreateInstance();
        }

        private static void InitLogsPathEnvironmentVariable() {
            // The Logs well-known path is extended with a looked-up separator and the product
            // folder name, then resolved to a full path.
            var logsPath = ProductConfigurationHelper.DataPathResolver.ResolveDataPath(WellKnownDataPath.Logs + ResourceStrings.Lookup(-710958066) + ProductInfo.Get().FolderName);
            Environment.SetEnvironmentVariable(ResourceStrings.Lookup(-710957962), logsPath);
        }

        /// <summary>
        /// Tracing is diagnostic only, so a resolver failure is caught and traced as an error and
        /// startup continues.
        /// </summary>
        private static void TraceDataPaths() {
            try {
                var baseDataPathMessage = ResourceStrings.Lookup(-710957978) + ProductConfigurationHelper.DataPathResolver.GetBaseDataPath() + ResourceStrings.Lookup(-710957986);
                Trace.TraceInformation(baseDataPathMessage);

                var logsPathMessage = WellKnownDataPath.Logs + ResourceStrings.Lookup(-710958010) + ProductConfigurationHelper.DataPathResolver.ResolveDataPath(WellKnownDataPath.Logs) + ResourceStrings.Lookup(-710957986);
                Trace.TraceInformation(logsPathMessage);

                var shortTermPathMessage = WellKnownDataPath.ShortTerm + ResourceStrings.Lookup(-710958010) + ProductConfigurationHelper.DataPathResolver.ResolveDataPath(WellKnownDataPath.ShortTerm) + ResourceStrings.Lookup(-710957986);
                Trace.TraceInformation(shortTermPathMessage);
            } catch (Exception ex) {
                Trace.TraceError(string.Format(ResourceStrings.Lookup(-710957646), ResourceStrings.Lookup(-710957686), Environment.NewLine, ex));
            }
        }

        private static SpaServiceConfiguration GetConfiguration(
            HostConfigurationManager<HostItemKey, SpaServiceConfiguration> manager,
            string instanceName)
        {
            // A null result means no configured instance has a folder matching the name.
            var item = manager.TryGetItemByFolder(instanceName);

            if (item == null)
            {
                throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "Instance with name is not found: {0}.", instanceName));
            }

            return item;
        }

        public static TimeSpan GetErrorsThrottlingInterval()
        {
            // The configured value is taken as milliseconds, so 5000 becomes 00:00:05. If the
            // section is missing, GetSection returns null and the member access throws, which Main
            // logs as fatal.
            var throttlingInterval = TimeSpan.FromMilliseconds(((ConfigSectionHandler)ConfigurationManager.GetSection(ResourceStrings.Lookup(-710957771))).ErrorsThrottling.ThrottlingInterval);
            LogManager.GetLogger(ResourceStrings.Lookup(-710957867)).Info($"Errors throttling interval: {throttlingInterval}");
            return throttlingInterval;
        }

        private static HostConfigurationManager<HostItemKey, SpaServiceConfiguration> CreateDefaultHostConfigurationManager(ILockPolicy lockPolicy) {
            var fileName = HostConfigurationManagerFactory.GetDefaultFileName();
            // The XML file storage is wrapped in a decorator bound to the default file name, and
            // the manager receives it together with the lock policy.
            var storage = new ContextStorageDecorator<string, HostConfiguration<SpaServiceConfiguration>>(new XmlFileContextStorage<HostConfiguration<SpaServiceConfiguration>>(), fileName);
            return new HostConfigurationManager<HostItemKey, SpaServiceConfiguration>(lockPolicy, storage);
        }

	}
}

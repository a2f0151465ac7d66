/*
 * Static startup helpers for the service host. Init must run first: it installs a registry-backed
 * data path resolver on ProductConfigurationHelper, uses that resolver to work out the product's
 * logs folder and publish it as a process environment variable, then logs the resolved paths. The
 * other helpers read the host's configuration section to build the error throttling interval, the
 * task service ping settings and the event log writer factories. They also open the host
 * configuration file, creating it when absent.
 */
namespace Ellavan.Spa.Services.SpaServiceHost
{
    using System;
    using System.Configuration;
    using System.IO;
    using System.Net.Security;
    using System.Security.Authentication;
    using System.Security.Cryptography.X509Certificates;
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    using System.ServiceModel.Description;
    using System.ServiceProcess;
    using global::Common.Logging;
    using Ellavan.Spa.Common;
    using Ellavan.Spa.Common.Configurations;
    using Ellavan.Spa.Common.Core;
    using Ellavan.Spa.Common.Core.Configurations;
    using Ellavan.Spa.Common.Core.Logging;
    using Ellavan.Spa.Core;
    using Ellavan.Spa.Core.Configurations;
    using Ellavan.Spa.Services.SpaServiceHost.Configurations;

    using Ellavan.Spa.Common.Core.Configurations.Interfaces;
    using Ellavan.Common.DataPathResolver;
    using ConfigurationManager = System.Configuration.ConfigurationManager;
    using ProductConfigurationHelper = Ellavan.Spa.Common.Core.ProductConfigurationHelper;
    internal static class StartUtils
    {
        /// <summary>
        /// Filled in on the first read of Log and reused after that.
        /// </summary>
        private static ILog ms_Log;

        private static ILog Log
        {
            get
            {
                if (ms_Log == null)
                    ms_Log = LogManager.GetCurrentClassLogger();
                return ms_Log;
            }
        }

        #region " private members"

        /// <summary>
        /// The order matters: InitLogPathResolver and PrintSystemConfiguration both read the
        /// resolver that InitDataPathResolver assigns.
        /// </summary>
        public static void Init()
        {
            InitDataPathResolver();
            InitLogPathResolver();
            PrintSystemConfiguration();
        }

        private static void InitDataPathResolver()
        {
            ProductConfigurationHelper.DataPathResolver = RegistryDataPathResolver.CreateInstance();
        }
        private static void InitLogPathResolver()
        {
            // Resolves the sub-path made of WellKnownDataPath.Logs, a backslash and the product's
            // folder name, so each product gets its own folder under the logs location.
            var logName = ProductConfigurationHelper.DataPathResolver.ResolveDataPath(WellKnownDataPath.Logs
                + "\\" + ProductInfo.Get().FolderName);
            // Set only for the current process, so any later reader of SpaServiceHostLogsPathToken
            // in this process sees the resolved folder.
            Environment.SetEnvironmentVariable("SpaServiceHostLogsPathToken", logName);
        }
        private static void PrintSystemConfiguration()
        {
            // Any failure while resolving paths is logged at Info level and swallowed, so startup
            // goes on.
            try
            {
                Log.Info("IMAgent Data Path = " + ProductConfigurationHelper.DataPathResolver.GetBaseDataPath());
                Log.Info(WellKnownDataPath.Logs + " path = " + ProductConfigurationHelper.DataPathResolver.ResolveDataPath(WellKnownDataPath.Logs));
                Log.Info(WellKnownDataPath.ShortTerm + " path = " + ProductConfigurationHelper.DataPathResolver.ResolveDataPath(WellKnownDataPath.ShortTerm));
            }
            catch (Exception ex)
            {
                // The placeholders are filled in this order: {0} is the root registry path, {1} a
                // line break, {2} the exception text.
                Log.Info(string.Format("Registry does not contain keys for data paths: {0}{1}Using default data path {2}",
                    Ellavan.Spa.Common.Core.ProductConfigurationHelper.RootRegistryPath,
                    Environment.NewLine, ex));
                return;
            }
        }
        #endregion

        #region "public members"

        public static TimeSpan GetErrorsThrotlingInterval()
        {
            // The configured value is read as milliseconds, so a setting of 5000 gives 00:00:05.
            TimeSpan result = TimeSpan.FromMilliseconds(((ConfigSectionHandler)ConfigurationManager.GetSection(ConfigSectionHandler.ConfigSectionName)).ErrorsThrottling.ThrottlingInterval);
            Log.Info(string.Format("Start: GetErrorThrottlingInterval = {0}", result));
            return result;
        }

        public static Ellavan.Spa.Common.ICreationPolicy<Ellavan.Spa.Common.IEventLogWriter> GetEventLogFactory(TimeSpan errorsThrotlingInterval)
        {
            // The interval comes in as a parameter, so callers can pass the value returned by
            // GetErrorsThrotlingInterval.
            var result = new ThrottlingEventLogWriterFactory(errorsThrotlingInterval, 2010, Ellavan.Spa.Core.ProductInfo.Get());
            return result;
        }

        public static Ellavan.Spa.Common.ICreationPolicy<Ellavan.Spa.Common.IEventLogWriter> GetSitEventLogFactory()
        {
            // Unlike GetEventLogFactory, this takes no interval and builds a plain
            // EventLogWriterFactory.
            return new EventLogWriterFactory(Ellavan.Spa.Core.ProductInfo.Get());
        }

        public static IServicePingConfiguration GetTaskServicePingConfiguration()
        {
            var section = (ConfigSectionHandler)ConfigurationManager.GetSection(ConfigSectionHandler.ConfigSectionName);
            var pingAttempts = section.TaskServicePing.Attempts;
            var pingSleepTimeout = section.TaskServicePing.AttemptInterval;
            Log.Info(string.Format("Task service ping attempts {0}, ping timeout {1} ms", pingAttempts, pingSleepTimeout));
            // AttemptInterval becomes SleepTimeout and is logged in milliseconds.
            return new ServicePingConfiguration() { Attempts = pingAttempts, SleepTimeout = pingSleepTimeout };
        }

        public static HostConfigurationManager<HostItemKey, SpaServiceConfiguration> GetHostConfigurationManager(ILockPolicy lockPolicy)
        {
            HostConfigurationManager<HostItemKey, SpaServiceConfiguration> configurationManager = null;
            var filePath = HostConfigurationManagerFactory.GetDefaultFileName();
            configurationManager = HostConfigurationManagerFactory.Create(filePath, lockPolicy);
            // A missing file is created through the manager. An existing file is kept as it is.
            if (!File.Exists(filePath))
                configurationManager.Create();

            return configurationManager;
        }
        #endregion "public members"

    }
}

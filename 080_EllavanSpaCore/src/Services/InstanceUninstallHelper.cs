/*
 * Tears down one service instance described by a SpaServiceConfiguration: it resets audit
 * settings, stops and deletes the Windows service, deletes the instance's managed-object
 * configuration and removes its health data folder from disk. Each public step is a separate call,
 * so the caller chooses the order. The instance methods share the configuration passed to the
 * constructor and the managed-objects path read once at construction. Stopping tolerates one
 * timeout error code so that deletion can still go ahead. Audit clearing reports failure through a
 * bool instead of throwing.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using Common.Logging;
using Ellavan.Common.DataPathResolver;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core.Configurations.Interfaces;
using Ellavan.Spa.Core.Configurations;
using Ellavan.Spa.Services.Interfaces;
using CommonServiceHelper = Ellavan.Spa.Common.ServiceHelper;
using CredentialsType = Ellavan.Spa.Common.Core.Configurations.Nodes.CredentialsType;
using IACNode = Ellavan.AuditCore.IACNode;
using IManagedObjectNode = Ellavan.Spa.Core.Common.Configurations.Nodes.IManagedObjectNode;

namespace Ellavan.Spa.Core.Services
{
    public class InstanceUninstallHelper
    {
        /// <summary>
        /// Native Win32 error code that StopServiceAndCatchError logs and swallows; any other code
        /// is rethrown.
        /// </summary>
        private const int ServiceRequestTimeoutError = 1053;

        private readonly SpaServiceConfiguration _serviceConfig;
        private readonly string _managedObjectsConfigurationPath;

        public InstanceUninstallHelper(SpaServiceConfiguration configuration)
        {
            if (configuration == null)
            {
                throw new ArgumentNullException("configuration");
            }

            _serviceConfig = configuration;
            // Resolved once here; DeleteManagedObjectConfiguration opens a new
            // ConfigurationManager on this path each time it runs.
            this._managedObjectsConfigurationPath = ProductConfigurationHelper.GetManagedObjectsConfigurationPath();
        }

        private static readonly ILog _logger = LogManager.GetCurrentClassLogger();

        #region Public methods

        /// <summary>
        /// Returns true if either the service-side or the collector-side settings were reset.
        /// Because || short-circuits, the collector is only tried when the service reset returned
        /// false, and false comes back only after both failures have been logged. The parameters
        /// are read through the given manager using a placeholder node, so manager must not be
        /// null.
        /// </summary>
        public bool TryClearAuditConfiguration(ConfigurationManager manager, Account account, Func<string, CustomResourceWrapper<IConfigurationService>> configurationServiceFactory)
        {
            ManagedObjectConfiguration.Parameters configurationParameters = manager.GetItemConfigurationParameters(new DummyManagedObjectNode(), _serviceConfig);
            return TryClearServiceAuditConfiguration(configurationParameters, configurationServiceFactory) ||
                TryClearCollectorAuditConfiguration(configurationParameters, account);
        }

        /// <summary>
        /// Removes inctance Windows Service
        /// </summary>
        public void RemoveService()
        {
            // Uses the name stored in the configuration, so it must match the name the service was
            // installed under.
            RemoveService(_serviceConfig.ServiceName);
        }

        /// <summary>
        /// Does nothing when no service of that name exists; otherwise it stops the service first
        /// and then deletes it.
        /// </summary>
        public static void RemoveService(string serviceName)
        {
            if (CommonServiceHelper.ServiceExists(serviceName))
            {
                // A stop timeout is logged and ignored, so deletion still runs for a service that
                // hangs; other stop errors propagate and skip the deletion.
                StopServiceAndCatchError(serviceName);

                CommonServiceHelper.DeleteServiceIfExists(serviceName);
            }
        }

        /// <summary>
        /// Stop instance service
        /// </summary>
        public static void StopService(string serviceName)
        {
            // Waits up to ServiceConfiguration.DefaultStopTimeout (120*1000) for the stop.
            CommonServiceHelper.StopServiceIfStarted(serviceName, ServiceConfiguration.DefaultStopTimeout);
        }

        /// <summary>
        /// Delete instance configuration
        /// </summary>
        public void DeleteManagedObjectConfiguration()
        {
            var configurationManager = new ConfigurationManager(this._managedObjectsConfigurationPath);
            configurationManager.DeleteManagedObjectConfiguration(this._serviceConfig.Key.ContainerId, this._serviceConfig);
        }

        /// <summary>
        /// Delete instance audit data, agent/service collector data and alerts data.
        /// </summary>
        public void RemoveHealthData(IDataPathResolver dataPathResolver)
        {
            // The folder lies under the default repository's StoreDataPath, in the item folder
            // named by the configuration's FolderName.
            string healthDataFolder = this.GetHealthDataFolder(dataPathResolver);

            if (Directory.Exists(healthDataFolder))
            {
                // The recursive delete removes all files and subfolders; a folder that is already
                // gone is skipped rather than raising.
                Directory.Delete(healthDataFolder, true);
            }
        }

        #endregion

        #region Private methods

        private static void StopServiceAndCatchError(string serviceName)
        {
            try
            {
                StopService(serviceName);
            }
            catch (Win32Exception exception)
            {
                // Any Win32 error other than the timeout code is rethrown with its original stack
                // through the bare throw.
                if (exception.NativeErrorCode != ServiceRequestTimeoutError)
                {
                    throw;
                }

                _logger.Error(string.Format(CultureInfo.InvariantCulture, @"Failed to stop service: {0}", exception));
            }
        }

        private string GetHealthDataFolder(IDataPathResolver dataPathResolver)
        {
            // Builds the item data path from the repository store path and FolderName, then asks
            // ConsoleConfigurationHelper for the health data folder beneath it.
            return ConsoleConfigurationHelper.GetHealthDataFolder(ConsoleConfigurationHelper.GetItemDataPath(GetDefaultRepository(dataPathResolver).StoreDataPath, _serviceConfig.FolderName));
        }

        private static RepositoryConfiguration GetDefaultRepository(IDataPathResolver dataPathResolver)
        {
            return Ellavan.Spa.Common.Core.Configurations.CommonConfigurationHelper.GetRepositoryConfiguration(dataPathResolver);
        }

        /// <summary>
        /// Removes service audit settings
        /// </summary>
        private static bool TryClearServiceAuditConfiguration(ManagedObjectConfiguration.Parameters parameters, Func<string, CustomResourceWrapper<IConfigurationService>> configurationServiceFactory)
        {
            try
            {
                // The factory receives the provider config file name from the parameters; the
                // using block disposes the wrapper even if the call throws.
                using (var configurationService = configurationServiceFactory(parameters.ProviderConfigFileName))
                {
                    // Writes a new AuditConfiguration stamped with the current version, replacing
                    // the service's audit settings.
                    configurationService.Get().SetAuditConfiguration(new AuditConfiguration(AuditConfiguration.GetCurrentVersion()), true);
                }
                return true;
            }
            catch (Exception exception)
            {
                // Every exception, including one thrown by the factory itself, is logged and
                // turned into false so TryClearAuditConfiguration can fall back to the collector
                // path.
                _logger.Error("Failed to clear server configuration", exception);
                return false;
            }
        }

        private static bool TryClearCollectorAuditConfiguration(ManagedObjectConfiguration.Parameters parameters, Account account)
        {
            // Removes collector audit settings
            try
            {
                // Connects with the service config file name from the parameters and the given
                // account's user name and password.
                using (var configurationService = ServiceHelper.GetSharePointServiceProvider(parameters.ServiceConfigFileName, account).GetConfigurationService())
                {
                    // Passes newly constructed default AuditConfiguration objects for both
                    // configuration arguments.
                    configurationService.Get().SetAuditConfiguration(new SharePoint.Audit.Services.Interfaces.AuditConfiguration(), true, new SharePoint.Audit.Services.Interfaces.AuditConfiguration());
                }
                return true;
            }
            catch (Exception exception)
            {
                _logger.Error("Failed to clear server configuration", exception);
                return false;
            }
        }

        #endregion

        #region Nested types

        /// <summary>
        /// Placeholder node used only to obtain configuration parameters: every node getter and
        /// ManagedObjectName return null, GetCredentialsType returns None, and Dispose does
        /// nothing.
        /// </summary>
        private sealed class DummyManagedObjectNode : IManagedObjectNode
        {
            public IACNode GetNode()
            {
                return null;
            }

            public CredentialsType GetCredentialsType()
            {
                return CredentialsType.None;
            }

            public IACNode GetAccountInfoNode()
            {
                return null;
            }

            public IACNode GetAppAccountInfoNode()
            {
                return null;
            }

            public IACNode GetRootNode()
            {
                return null;
            }

            public IACNode GetEmailsNode()
            {
                return null;
            }

            public IACNode GetSummaryNotificationNode()
            {
                return null;
            }

            public void Dispose()
            {
            }

            public string ManagedObjectName => null;
            public IACNode GetMembershipNode()
            {
                return null;
            }

            public IACNode GetSpaCollectorNode()
            {
                return null;
            }

            public IACNode TryGetSpaCollectorNode()
            {
                return null;
            }

            public IACNode GetReportingSettingsNode()
            {
                return null;
            }
        }

        #endregion
    }
}

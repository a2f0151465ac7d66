/*
 * Installs and controls the Windows service for one managed-object instance, identified by the
 * ServiceName in a SpaServiceConfiguration. CreateConfiguration writes the instance's item
 * configuration through ConfigurationManager, and InstallService registers the host executable as
 * a service. The remaining methods start, stop, query or reconfigure that same service. Every
 * service call resolves the name through GetServiceName, so all of them act on whatever name the
 * configuration holds. Both constructor arguments are required, and the managed-objects path is
 * read once at construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Reflection;
using System.ServiceProcess;
using Common.Logging;
using System.Globalization;
using Ellavan.Spa.Common;
using Ellavan.Spa.Core.Configurations;
using Ellavan.Spa.Core.Common.Configurations.Nodes;
using Ellavan.Spa.Core.Properties;
using Ellavan.Spa.Core.Common;
using CommonServiceHelper = Ellavan.Spa.Common.ServiceHelper;

namespace Ellavan.Spa.Core.Services
{
    public class IntanceInstallHelper : IInstanceInstallHelper
    {
        private readonly IManagedObjectNode _managedObjectNode;
        private readonly SpaServiceConfiguration _serviceConfig;
        private readonly string _managedObjectsConfigurationPath;

        public IntanceInstallHelper(IManagedObjectNode managedObjectNode, SpaServiceConfiguration configuration)
        {
            if (managedObjectNode == null)
            {
                throw new ArgumentNullException("managedObjectNode");
            }

            if (configuration == null)
            {
                throw new ArgumentNullException("configuration");
            }

            _managedObjectNode = managedObjectNode;
            _serviceConfig = configuration;
            _managedObjectsConfigurationPath = ProductConfigurationHelper.GetManagedObjectsConfigurationPath();
        }

        private static readonly ILog _logger = LogManager.GetCurrentClassLogger();

        #region Public methods

        public IManagedObjectConfiguration CreateConfiguration()
        {
            _logger.InfoFormat(CultureInfo.InvariantCulture, @"Creating item configuration...");
            var manager = new ConfigurationManager(_managedObjectsConfigurationPath);
            // Creates the item configuration from the node and the service configuration, passing
            // a NoLockPolicy instance as the lock policy.
            return manager.CreateItemConfiguration(_managedObjectNode, _serviceConfig, new NoLockPolicy());
        }

        public void InstallService()
        {
            // Defaults the install folder to the directory of the running assembly, so the service
            // executable is expected to sit beside it.
            var dataPath = Utils.GetAssemblyDirectoryName(Assembly.GetExecutingAssembly());
            InstallService(dataPath);
        }

        public void InstallService(string basePath)
        {
            string serviceName = GetServiceName();
            _logger.InfoFormat(CultureInfo.InvariantCulture,
                @"Installing service {0}", serviceName);

            // The new service is registered to depend on PrerequisitesAgentService.
            var serviceDependsAfter = new string[] { @"PrerequisitesAgentService" };
            // The instance's FolderName is the only entry passed to CreateService as additional
            // data.
            var additionalData = new List<string> { _serviceConfig.FolderName };
            // Service name and display name are the same value. The binary path is basePath joined
            // with ServiceInfo's file name, so a basePath of D:\App gives
            // D:\App\SpaHostService.exe.
            CommonServiceHelper.CreateService(serviceName,
                serviceName,
                Resources.WindowsServiceDescription,
                Path.Combine(basePath, ServiceInfo.Get().ServiceFileName),
                null,
                null,
                additionalData.ToArray(),
                serviceDependsAfter);
        }

        private static void ActivateDependentServices(IEnumerable<string> dependentServices)
        {
            string serviceName = null;
            foreach (var service1 in from service in dependentServices.Where(service => CommonServiceHelper.GetServiceStartMode(service) == ServiceStartMode.Disabled)
                                     select service)
            {
                serviceName = service1;

                _logger.WarnFormat(CultureInfo.InvariantCulture,
                    @"Set up {0} service to start automatically. To exclude dependency on this service from the product, remove its 'depend=' parameter from the service settings via 'sc' command",
                    serviceName);
                CommonServiceHelper.SetServiceStartMode(serviceName, ServiceStartMode.Manual);
            }
        }

        /// <summary>
        /// Start instance service
        /// </summary>
        public void StartService()
        {
            _logger.InfoFormat(CultureInfo.InvariantCulture,
                @"Starting {0} service...", ServiceInfo.Get().ServiceModuleName);
            // Waits up to ServiceConfiguration.DefaultStartTimeout (30*1000). The log line names
            // the product module rather than this instance's service.
            CommonServiceHelper.StartService(GetServiceName(), null, ServiceConfiguration.DefaultStartTimeout);
        }

        /// <summary>
        /// Stop instance service
        /// </summary>
        public void StopService()
        {
            _logger.InfoFormat(CultureInfo.InvariantCulture,
                @"Stopping {0} service...", ServiceInfo.Get().ServiceModuleName);
            // Does nothing if the service is not running; otherwise waits up to
            // DefaultStopTimeout.
            CommonServiceHelper.StopServiceIfStarted(GetServiceName(), ServiceConfiguration.DefaultStopTimeout);
        }

        /// <summary>
        /// Sets the log-on account and password of this instance's service.
        /// </summary>
        public void UpdateServiceCredentials(string user, string password)
        {
            CommonServiceHelper.UpdateServiceCredentials(GetServiceName(), user, password);
        }

        public string GetServiceAccount()
        {
            return CommonServiceHelper.GetServiceAccountName(GetServiceName());
        }

        public IEnumerable<string> GetServiceDependencies()
        {
            return CommonServiceHelper.GetServiceDependencies(GetServiceName());
        }

        public void SetServiceDependencies(IEnumerable<string> dependencies)
        {
            CommonServiceHelper.SetServiceDependencies(GetServiceName(), dependencies);
        }

        public bool IsServiceInstalled()
        {
            return CommonServiceHelper.ServiceExists(GetServiceName());
        }

        public bool IsServiceStarted()
        {
            return CommonServiceHelper.ServiceIsStarted(this.GetServiceName());
        }

        public ServiceControllerStatus GetServiceStatus()
        {
            return CommonServiceHelper.GetServiceStatus(this.GetServiceName());
        }
        #endregion

        /// <summary>
        /// The single source of the service name for every method in this class.
        /// </summary>
        private string GetServiceName() => _serviceConfig.ServiceName;
    }
}

/*
 * Runs the state-in-time task for a managed object. It validates, refreshes and logs the
 * configuration, then takes a locked copy of the common configuration. When the preconditions
 * pass, it deploys the agent, checks the farm id and makes sure the SIT data folder exists. A
 * CommunicationException in that stage is logged and reported to health data rather than thrown.
 * Unlike ConfigurationTask, validation here runs before the configuration refresh.
 */
using System;
using System.ServiceModel;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Common.Core.Configurations;
using Ellavan.Spa.Common.Core.Health;
using Ellavan.Spa.Common.Core.License;
using Ellavan.Spa.Common.Core.Logging;
using Ellavan.Spa.Common.Core.Services;
using Ellavan.Spa.Common.Data;
using Ellavan.Spa.Core;
using Ellavan.Spa.Core.Audit;
using Ellavan.Spa.Core.Configurations;
using Ellavan.Spa.Core.Logging;
using Ellavan.Spa.Core.Services;
using Ellavan.Spa.Services.Interfaces;
using Ellavan.SharePoint.Audit.Services.Interfaces;
using Ellavan.SharePoint.Audit.Services.Interfaces.StateInTime;
using System.IO;
using IStateInTimeService = Ellavan.SharePoint.Audit.Services.Interfaces.StateInTime.IStateInTimeService;
using ServiceHelper = Ellavan.Spa.Core.Services.ServiceHelper;


namespace Ellavan.Spa.Services.SpaService.Tasks.SynchronizationTask
{
    class StateInTimeTask : SynchronizationTask
    {
        /// <summary>
        /// Supplies SitDataPath, the folder that ExecuteSnapshottingOfData prepares.
        /// </summary>
        private readonly IConsoleConfiguration consoleConfiguration;

        public StateInTimeTask(IManagedObject managedObject, IManagedObjectConfiguration configuration, IConsoleConfiguration consoleConfiguration,
            ISharePointServiceProvider service, IAgentManager agentManager, ILicenseManager licenseManager,
            IHealthDataProvider healthDataProvider, HostItemKey hostKey, HostConfigurationManager<HostItemKey, SpaServiceConfiguration> hostConfigurationManager,
            CancellationToken ct)
            : base(managedObject, configuration, service, agentManager, licenseManager, healthDataProvider, hostKey, hostConfigurationManager, ct)
        {
            this.consoleConfiguration = consoleConfiguration;
        }

        protected override void ExecuteCore()
        {
            logger.Info("StateInTimeTask ExecuteCore starting");
            ValidateConfiguration();
            TryUpdateConfiguration();

            ConfigurationLogger.Log(managedObject.DisplayName, configuration, logger);
            var commonConfiguration = Utils.ExecuteWithLock(configuration, CloneCommonConfiguration);

            if (ExecutePreConditions(commonConfiguration.IsProviderEnabled))
            {
                DeployAgentIfNeeded();

                try
                {
                    ValidateFarmId();
                    logger.Info("StateInTimeTask ExecuteSnapshottingOfData Starting");
                    ExecuteSnapshottingOfData();
                }
                catch (CommunicationException e)
                {
                    ExceptionHelper.LogException(logger, e, "Configuration synchronization task error");
                    Ellavan.Spa.Core.Logging.HostLogUtils.LogUnexpectedError(healthDataProvider, e);
                }
            }

            logger.Info("StateInTimeTask ExecuteCore Completed");
        }
        /// <summary>
        /// Casts the shared SharePoint service provider factory with "as", so the result is null
        /// when that factory does not implement this nested creation policy for the state-in-time
        /// service.
        /// </summary>
        private ICreationPolicy<ICreationPolicy<CustomResourceWrapper<IStateInTimeService>>> GetStateInTimeServiceProviderFactory()
        {
            return ServiceHelper.GetSharePointServiceProviderFactory(configuration) as
                ICreationPolicy<ICreationPolicy<CustomResourceWrapper<IStateInTimeService>>>;
        }

        /// <summary>
        /// Same cast as above, this time for the paged group member lookup service; it likewise
        /// yields null when the interface is not implemented.
        /// </summary>
        private ICreationPolicy<ICreationPolicy<CustomResourceWrapper<IGroupMembersPagedAsyncLookupService>>> GetGroupLookupServiceProviderFactory()
        {
            return ServiceHelper.GetSharePointServiceProviderFactory(configuration) as
                ICreationPolicy<ICreationPolicy<CustomResourceWrapper<IGroupMembersPagedAsyncLookupService>>>;
        }

        /// <summary>
        /// The snapshot step consists only of making sure the SIT data folder from the console
        /// configuration exists.
        /// </summary>
        private void ExecuteSnapshottingOfData()
        {
            EnsureSitDataPathExists(consoleConfiguration.SitDataPath);
        }

        private void EnsureSitDataPathExists(string sitDataPath)
        {
            // Directory.CreateDirectory also creates any missing parent folders; the Exists check
            // skips the call when the folder is already there.
            if (!Directory.Exists(sitDataPath))
            {
                var di = Directory.CreateDirectory(sitDataPath);
            }
        }

        /// <summary>
        /// Appends a backslash, a fixed prefix and the local time to the second to path. For
        /// example, at 14:05:09 the name ends in _&lt;yyyyMMdd&gt;_140509.txt, so two calls within
        /// the same second give the same name.
        /// </summary>
        private string GetAuditDataSummaryPath(string path)
        {
            return path + @"\Spa_SIT_Audit_DBGen_Summary_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + @".txt";
        }

        /// <summary>
        /// Copies the common configuration; ExecuteCore calls this while the configuration lock is
        /// held.
        /// </summary>
        private CommonConfiguration CloneCommonConfiguration()
        {
            return new CommonConfiguration(configuration.CommonConfiguration);
        }
    }
}

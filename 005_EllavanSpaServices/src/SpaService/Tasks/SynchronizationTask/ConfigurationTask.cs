/*
 * Runs one pass of configuration synchronization for a managed object, using the steps shared
 * through SynchronizationTask. ExecuteCore first refreshes and logs the configuration, takes a
 * locked copy of the common configuration and updates the event exclude filter. Only when the
 * preconditions pass does it deploy the agent, check the farm id and call the synchronizer.
 * Configuration validation runs after that branch either way. Communication failures are logged
 * and reported to health data, while other synchronization errors become unexpected-error events.
 */
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Common.Core.Configurations;
using Ellavan.Spa.Common.Core.Health;
using Ellavan.Spa.Common.Core.License;
using Ellavan.Spa.Common.Core.Logging;
using Ellavan.Spa.Common.Core.Services;
using Ellavan.Spa.Common.Data;
using Ellavan.Spa.Core;
using Ellavan.Spa.Core.Configurations;
using Ellavan.Spa.Core.Logging;
using Ellavan.Spa.Core.Services;
using Ellavan.Spa.Services.Interfaces;

namespace Ellavan.Spa.Services.SpaService.Tasks.SynchronizationTask
{
    class ConfigurationTask : SynchronizationTask
    {
        private readonly IConfigurationSynchronizer _synchronizer;

        public ConfigurationTask(IManagedObject managedObject, IManagedObjectConfiguration configuration, ISharePointServiceProvider service,
            IAgentManager agentManager, ILicenseManager licenseManager, IConfigurationSynchronizer synchronizer, IHealthDataProvider healthDataProvider,
            HostItemKey hostKey, HostConfigurationManager<HostItemKey, SpaServiceConfiguration> hostConfigurationManager, CancellationToken ct)
            : base(managedObject, configuration, service, agentManager, licenseManager, healthDataProvider, hostKey, hostConfigurationManager, ct)
        {
            _synchronizer = synchronizer;
        }

        protected override void ExecuteCore()
        {
            logger.Info("ConfigurationTask ExecuteCore starting");

            TryUpdateConfiguration();

            ConfigurationLogger.Log(managedObject.DisplayName, configuration, logger);
            // Later checks work on a copy taken while the configuration lock is held, not on the
            // shared object.
            var commonConfiguration = Utils.ExecuteWithLock(configuration, CloneCommonConfiguration);

            UpdateEventExcludeFilter();

            if (ExecutePreConditions(commonConfiguration.IsProviderEnabled))
            {
                DeployAgentIfNeeded();

                // Only CommunicationException is caught here, whether it comes from ValidateFarmId
                // or is rethrown by the error handler in ExecuteSynchronization.
                try
                {
                    ValidateFarmId();

                    ExecuteSynchronization();
                }
                catch (System.ServiceModel.CommunicationException e)
                {
                    ExceptionHelper.LogException(logger, e, "Configuration synchronization task error");
                    Ellavan.Spa.Core.Logging.HostLogUtils.LogUnexpectedError(healthDataProvider, e);
                }
            }

            ValidateConfiguration();

            logger.Info("ConfigurationTask ExecuteCore Completed");
        }

        /// <summary>
        /// Runs the synchronizer through ExecuteNoThrowAction, passing the operation-canceled
        /// exception type as the last argument. The handler logs each failure, rethrows
        /// CommunicationException to ExecuteCore, and records any other error as an
        /// unexpected-error event instead of throwing.
        /// </summary>
        private void ExecuteSynchronization()
        {
            ActionHelper.ExecuteNoThrowAction(
             () =>
             {
                 _synchronizer.Synchronize();
             },
             (e) =>
             {
                 ExceptionHelper.LogException(logger, e, "Configuration synchronization task error");

                 if (e is System.ServiceModel.CommunicationException)
                     throw e;//it's caught up in ExecuteCore

                 Ellavan.Spa.Common.Core.Logging.LogUtils.LogEvent(healthDataProvider, EventsHelper.GetUnexpectedError(e.Message));
             },
             ExceptionHelper.OperationCanceledExceptionType);
        }

        /// <summary>
        /// Builds a new CommonConfiguration from the current one; ExecuteCore calls this through
        /// Utils.ExecuteWithLock.
        /// </summary>
        private CommonConfiguration CloneCommonConfiguration()
        {
            return new CommonConfiguration(configuration.CommonConfiguration);
        }
    }
}

/*
 * Runs one synchronization pass for a monitored SharePoint item: subclasses supply the work in
 * ExecuteCore, and Execute wraps it. Agent, deployment, version and unexpected failures become
 * health events and are rethrown, while a farm-already-audited conflict and cancellation are only
 * logged. Protected helpers give subclasses steps to build a pass from: refresh and validate
 * configuration, copy excluded event IDs into the health filter, check license and farm state,
 * deploy the agent, and record the farm ID while rejecting a farm already claimed by another item.
 * Members of the shared configuration object are read or changed only inside
 * configuration.ExecuteWithLock.
 */
using System;

using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Common.Core.Configurations;
using Ellavan.Spa.Common.Core.Health;
using Ellavan.Spa.Common.Core.License;
using Ellavan.Spa.Common.Core.Logging;
using Ellavan.Spa.Core;
using Ellavan.Spa.Core.Configurations;
using Ellavan.Spa.Core.Logging;
using Ellavan.Spa.Core.Services;
using Ellavan.Spa.Services.Interfaces;

using Common.Logging;
using Ellavan.Spa.Services.SpaService.Properties;
using System.Linq;

namespace Ellavan.Spa.Services.SpaService.Tasks.SynchronizationTask
{
    internal abstract class SynchronizationTask
    {
        /// <summary>
        /// Static, so one logger is shared by every task instance and subclass.
        /// </summary>
        protected static readonly ILog logger = LogManager.GetCurrentClassLogger();

        protected readonly IManagedObject               managedObject;
        protected readonly IManagedObjectConfiguration  configuration;
        protected readonly ISharePointServiceProvider   serviceProvider;
        protected readonly IAgentManager                agentManager;
        protected readonly ILicenseManager              licenseManager;
        protected readonly IHealthDataProvider          healthDataProvider;
        protected readonly HostItemKey                  itemKey;
        protected readonly HostConfigurationManager<HostItemKey, SpaServiceConfiguration>   hostConfigurationManager;

        /// <summary>
        /// Passed to the agent manager when deploying, so a long deployment can be interrupted.
        /// </summary>
        protected readonly Common.CancellationToken      cancellationToken;

        /// <summary>
        /// Subclass hook holding the actual synchronization steps; exceptions it throws are
        /// classified by Execute.
        /// </summary>
        protected abstract void ExecuteCore();

        public SynchronizationTask(
            IManagedObject             managedObject,
            IManagedObjectConfiguration configuration,
            ISharePointServiceProvider  serviceProvider,
            IAgentManager               agentManager,
            ILicenseManager             licenseManager,
            IHealthDataProvider         healthDataProvider,
            HostItemKey                 itemKey,
            HostConfigurationManager<HostItemKey, SpaServiceConfiguration> hostConfigurationManager,
            Common.CancellationToken    CancellationToken)
        {
            this.managedObject = managedObject;
            this.configuration = configuration;
            this.serviceProvider = serviceProvider;
            this.agentManager = agentManager;
            this.licenseManager = licenseManager;
            this.healthDataProvider = healthDataProvider;
            this.itemKey = itemKey;
            this.hostConfigurationManager = hostConfigurationManager;
            this.cancellationToken = CancellationToken;
        }

        /// <summary>
        /// Entry point for one pass; the order of catch blocks matters because the final catch of
        /// Exception would otherwise absorb the specific cases above it.
        /// </summary>
        public void Execute()
        {
            CommonConfiguration configurationCopy = null;

            try
            {
                ExecuteCore();
            }
            catch (AgentNotFoundException)
            {
                // Copies the common configuration under the lock so the event is built from a
                // consistent snapshot rather than from fields another thread may be changing.
                configurationCopy = configuration.ExecuteWithLock(() =>
                {
                    return new CommonConfiguration(configuration.CommonConfiguration);
                });

                healthDataProvider.LogEvent(EventsHelper.GetAgentNotFoundEvent(configurationCopy.CentralAdministrationUrl));
                // Rethrows with the original stack after recording the health event, so callers
                // still see the failure.
                throw;
            }
            catch (DeployAgentException ex)
            {
                configurationCopy = configuration.ExecuteWithLock(() =>
                {
                    return new CommonConfiguration(configuration.CommonConfiguration);
                });

                healthDataProvider.LogEvent(EventsHelper.GetDeployAgentEvent(
                    ex.Message,
                    configurationCopy.DeployConfiguration.TargetComputer,
                    configurationCopy.CentralAdministrationUrl));
                throw;
            }
            catch (VersionMismatchException ex)
            {
                healthDataProvider.LogEvent(EventsHelper.GetVersionMismatchEvent(ex.ExpectedVersion, ex.ActualVersion));
                throw;
            }
            catch (Ellavan.SharePoint.Audit.Services.Interfaces.Exceptions.FarmAlreadyAuditingException ex)
            {
                // Not rethrown: a farm already audited by another item ends the pass normally
                // after a warning event and a log entry.
                healthDataProvider.LogEvent(HostEventsHelper.GetDuplicateItemWarning(ex.AuditingFarmServer));

                logger.Warn(String.Format(Resources.CouldNotAddFarmAsItIsAlreadyAuditing,
                                          ex.AuditingFarmServer,
                                          ex.AuditingFarmContainer,
                                          ex.FarmId));

            }
            catch (OperationCanceledException)
            {
                // Cancellation is treated as a normal stop and is not reported as an error.
                logger.LogOperationCanceled();
            }
            catch (Exception ex)
            {
                HostLogUtils.LogUnexpectedError(healthDataProvider, ex);
                throw;
            }
        }

        /// <summary>
        /// Always rethrows on failure; a health record is added only when the error is recognised
        /// as the core configuration service being unreachable.
        /// </summary>
        protected void TryUpdateConfiguration()
        {
            try
            {
                configuration.ExecuteWithLock(() => configuration.UpdateConfiguration());
            }
            catch (Exception exception)
            {
                if (CoreUtils.IsCoreServiceUnavailableError(exception))
                {
                    logger.Error(Resources.CouldNotConnectToConfigurationService);
                    healthDataProvider.AppendRecord(EventsHelper.GetConfigurationServiceCommunicationError(exception.Message));
                }
                throw;
            }
        }

        protected void UpdateEventExcludeFilter()
        {
            var excludeFilter = healthDataProvider.ExcludeFilter;
            // Builds the set inside the lock, which also drops duplicate event IDs.
            var tempList = configuration.ExecuteWithLock(() => configuration.ExcludedEventLogIds.ToHashSet());

            excludeFilter.ExcludeEvents.Assign(tempList);
            // Assigns the filter back to the property after changing its contents, so the
            // provider's setter receives the updated filter.
            healthDataProvider.ExcludeFilter = excludeFilter;
        }

        /// <summary>
        /// Returns true when the pass may continue. The local flag is true when a check fails; for
        /// example, a valid license with isFarmConfigured false sets it, removes the SharePoint
        /// configuration and returns false. The license is checked first, so an invalid license
        /// alone decides the outcome.
        /// </summary>
        protected bool ExecutePreConditions(bool isFarmConfigured)
        {
            bool conditionsMet = false;

            if (!IsLicenseValid())
            {
                logger.Debug(Resources.LicenseIsNotValid);
                conditionsMet = true;
            }
            else if (!isFarmConfigured)
            {
                logger.Debug(Resources.FarmIsNotConfigured);
                conditionsMet = true;
            }

            if (conditionsMet)
                RemoveConfigurationFromSharePoint();

            return !conditionsMet;
        }

        protected bool IsLicenseValid()
        {
            // Expired and unavailable licenses are both treated as invalid.
            if (licenseManager.GetLicense().IsExpired)
                return false;

            return !licenseManager.GetLicense().IsUnavailable;
        }

        protected void RemoveConfigurationFromSharePoint()
        {
            try
            {
                // The using block disposes the wrapper even when removal throws; the failure is
                // then logged and rethrown.
                using (var service = new ConfigurationService(serviceProvider.GetConfigurationService(),
                                                              configuration, healthDataProvider))
                {
                    service.RemoveConfigurationFromSharePoint();
                }
            }
            catch (Exception exception)
            {
                logger.LogException(exception, Resources.FailedToRemoveConfigurationFromSharePoint);
                throw;
            }
        }

        protected void DeployAgentIfNeeded()
        {
            agentManager.DeployAgentIfNeeded(cancellationToken);
        }

        /// <summary>
        /// Reads the current farm ID, then passes each configuration item given to the UpdateItems
        /// callback through UpdateSpaSeviceConfiguration, so the farm ID is stored on this item or
        /// a conflict is raised.
        /// </summary>
        protected void ValidateFarmId()
        {
            var farmId = GetFarmId();

            hostConfigurationManager.UpdateItems((key, spaConfig) =>
            {
                return UpdateSpaSeviceConfiguration(spaConfig, itemKey, farmId);
            });
        }

        protected Guid GetFarmId()
        {
            // The data service is disposed once the farm ID has been read.
            using (var service = serviceProvider.GetDataService())
            {
                var farmId = service.Get().GetFarm().Id;

                return farmId;
            }
        }

        /// <summary>
        /// Example: with items A (this task's key) and B, where B already has FarmId F, calling
        /// with farm F sets A.FarmId to F but throws FarmAlreadyAuditingException when B is
        /// checked.
        /// </summary>
        protected static SpaServiceConfiguration UpdateSpaSeviceConfiguration(SpaServiceConfiguration spaConfig, HostItemKey itemKey, Guid farmId)
        {
            if (spaConfig.Key.Equals(itemKey))
            {
                // Current call is for this item, so we need to update the farmId
                spaConfig.FarmId = farmId;
            }
            else
            {
                // Current call is not for this item, so we need to verify that no other
                // is already auditing the farm with the specified farmId

                if (spaConfig.FarmId == farmId)
                    throw new Ellavan.SharePoint.Audit.Services.Interfaces.Exceptions.FarmAlreadyAuditingException(
                        spaConfig.FarmId, 
                        spaConfig.Key.ContainerId, 
                        spaConfig.Key.ItemValue);
            }

            // Returns the same instance that was passed in, changed only when its key matches.
            return spaConfig;
        }

        protected void ValidateConfiguration()
        {
            // Validation runs under the configuration lock, like the other configuration access in
            // this class.
            configuration.ExecuteWithLock(() => configuration.ValidateConfiguration());
        }
    }
}

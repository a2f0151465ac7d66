/*
 * Runs a service that reads and writes the audit configuration of the local SharePoint farm, with
 * each operation under elevated privileges. The constructor builds a ConfigurationManager and a
 * ConfigurationHolder over one shared SharePointObjectManager. The synchronous and background
 * paths both apply a configuration through a ConfigurationMediator built fresh for each call. The
 * background path keeps a single operation in static fields shared by every instance: a caller
 * starts it, polls its state, then collects the result, which returns the state to Ready.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.Threading;
using Common.Logging;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Client.Services;

using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Services;
using Ellavan.SharePoint.Audit.Configurations;
using Ellavan.SharePoint.Audit.Services.Interfaces;

namespace Ellavan.SharePoint.Audit.Services
{
    [BasicHttpBindingServiceMetadataExchangeEndpointAttribute]
    [AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Required)]
    [ErrorHandlerBehavior(
        typeof (ErrorHandler<SharePointLogManager>),
        DefaultExceptionType = typeof (EllaVan.SharePoint.Audit.Services.Interfaces.ServerRuntimeException))
    ]
    public class ConfigurationService : IConfigurationService
    {
        #region Fields

        /// <summary>
        /// Static, so every service instance shares one background operation slot, moving Ready,
        /// Starting, Working, Finished, then back to Ready on collection.
        /// </summary>
        private static AsyncState setAuditOperationState = AsyncState.Ready;

        /// <summary>
        /// Written by the worker thread outside the lock, and read by
        /// GetAsyncSetAuditOperationResult only once the state is Finished, which the worker sets
        /// after writing.
        /// </summary>
        static AuditConfigurationUpdateResult setAuditOperationResult;
        static Exception setAuditOperationError;
        static Thread setAuditOperationThr;
        /// <summary>
        /// Guards the state and the start and collect steps; Monitor locks are reentrant, so the
        /// state property locking again inside these blocks does not deadlock.
        /// </summary>
        private static readonly object syncSetAuditOperation = new object();

        private readonly ConfigurationManager configurationManager;
        private readonly ConfigurationHolder configurationHolder;

        private static readonly ILog logger = SharePointLogManager.GetCurrentClassLogger();

        #endregion

        #region Construct

        public ConfigurationService()
        {
            logger.Debug("Creating Configuration Service");
            // The elevated object manager is shared by the manager and the holder, so both work
            // against the same farm access.
            var spObjectMgr = SecurityUtils.RunWithElevatedPrivileges(
                () => new SharePointObjectManager(SharePointObjectManager.GetLocalFarm()),
                logger
            );
            configurationManager = new ConfigurationManager(spObjectMgr);
            configurationHolder = new ConfigurationHolder(new PropertyStorageModel(spObjectMgr));
            logger.Debug("Configuration service creating finished.");
        }

        #endregion

        #region IConfigurationService Members

        public void SetEventServiceConfiguration(string configuration)
        {
            logger.Debug("Set event service configuration");

            SecurityUtils.RunWithElevatedPrivileges(
                () => { configurationHolder.EventServiceConnection = configuration; }, logger
            );
        }

        public AuditConfiguration GetAuditConfiguration()
        {
            logger.Debug("Get current audit configuration");
            return SecurityUtils.RunWithElevatedPrivileges(
                () => configurationHolder.GetConfiguration(),
                logger
            );
        }

        public AuditConfigurationUpdateResult SetAuditConfiguration(
            AuditConfiguration configuration, bool force, AuditConfiguration removedConfiguration)
        {
            return SetAuditConfigurationInternal(
                    configuration, force, removedConfiguration
                );
        }

        public AsyncState SetAuditConfigurationAsync(
            AuditConfiguration configuration, bool force, AuditConfiguration removedConfiguration)
        {
            // The check and the move to Starting happen under one lock, so two concurrent callers
            // cannot both start a thread.
            lock (syncSetAuditOperation)
            {
                // A call made while Starting or Working gets the current state back and its
                // arguments are dropped; Finished counts as free, so a result nobody collected is
                // discarded by the new start.
                if (SetAuditOperationState != AsyncState.Ready 
                    && SetAuditOperationState != AsyncState.Finished)
                    return SetAuditOperationState;

                SetAuditOperationState = AsyncState.Starting;
                // Clears the previous run's outcome so a stale error or result cannot be returned
                // for this run.
                setAuditOperationError = null;
                setAuditOperationResult = null;
                setAuditOperationThr =
                    new Thread(
                        () => SetAuditConfigurationAsyncInternal(
                                configuration, force, removedConfiguration
                            )
                    );
                setAuditOperationThr.Start();
                logger.Info("Set audit configuration async start");
                return AsyncState.Starting;
            }
        }

        public AsyncState GetAsyncSetAuditOpeationState()
        {
            return SetAuditOperationState;
        }

        public AuditConfigurationUpdateResult GetAsyncSetAuditOperationResult()
        {
            lock (syncSetAuditOperation)
            {
                // Returns null while the work is still running and also when nothing was started,
                // such as in the Ready state.
                if (SetAuditOperationState != AsyncState.Finished)
                    return null;

                // The state is reset before a stored error is rethrown, so the error is reported
                // once and a new start is allowed.
                SetAuditOperationState = AsyncState.Ready;
                if (setAuditOperationError != null)
                {
                    throw setAuditOperationError;
                }

                return setAuditOperationResult;
            }
        }
        #endregion

        #region Methods

        private AsyncState SetAuditOperationState
        {
            get
            {
                lock (syncSetAuditOperation)
                {
                    logger.DebugFormat("Get SetAuditOperationState, value = {0}", setAuditOperationState);
                    return setAuditOperationState;
                }
            }
            set
            {
                lock (syncSetAuditOperation)
                {
                    logger.DebugFormat("Set SetAuditOperationState, value = {0}", value);
                    setAuditOperationState = value;
                }
            }
        }

        private void SetAuditConfigurationAsyncInternal(
            AuditConfiguration configuration, bool force, AuditConfiguration removedConfiguration)
        {
            // Set on the new thread, so a poll made right after the start can still see Starting.
            SetAuditOperationState = AsyncState.Working;
            try
            {
                setAuditOperationResult =
                    SetAuditConfigurationInternal(
                        configuration, 
                        force, 
                        removedConfiguration);
            }
            catch (Exception exception)
            {
                // Stored for GetAsyncSetAuditOperationResult to rethrow, instead of escaping on
                // the background thread.
                setAuditOperationError = exception;
                logger.Error("Error set audit configuration", exception);
            }
            // Reached after either the result or the error is stored, so a collector that sees
            // Finished finds the outcome in place.
            SetAuditOperationState = AsyncState.Finished;
        }

        private AuditConfigurationUpdateResult SetAuditConfigurationInternal(
            AuditConfiguration configuration, 
            bool force, 
            AuditConfiguration removedConfiguration)
        {
            logger.Info("Set audit configuration start");

            // A new mediator is built on each call over the shared manager and holder, so
            // mediators keep no state between calls.
            var configurationMed = new ConfigurationMediator(configurationManager, configurationHolder);
            var result = 
                configurationMed.SetConfiguration(
                    configuration, 
                    force, 
                    removedConfiguration
                );

            logger.Info("Set audit configuration end");

            return result;
        }

        #endregion
    }
}

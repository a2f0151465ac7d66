/*
 * Exposes the audit configuration over WCF and carries it between the locally stored managed
 * configuration and a remote SharePoint audit configuration service. Getters and setters read or
 * replace parts of the stored configuration under its ExecuteWithLock. Pushing a configuration
 * converts the farm tree into a SharePoint audit configuration and sends it, either directly or by
 * starting an async operation, polling its state and fetching the result. The outcome then flows
 * back: each stored item's last-update result and state are rewritten, and failures are logged as
 * events. Remote calls run outside the configuration lock, which is held only for short reads and
 * writes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;

using Common.Logging;

using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Data;
using Ellavan.Spa.Common.Services;
using Ellavan.Spa.Core.Audit;
using Ellavan.Spa.Core.Configurations;
using Ellavan.Spa.Core.Services;
using Ellavan.Spa.Services.Interfaces;
using Ellavan.Spa.Services.SpaService;
using Ellavan.Spa.Services.SpaService.Properties;
using Ellavan.Spa.Core.Logging;
using Ellavan.Spa.Common.Core.Health;

using AuditConfiguration = Ellavan.Spa.Services.Interfaces.AuditConfiguration;
using IConfigurationService = Ellavan.Spa.Services.Interfaces.IConfigurationService;
using SpaAuditOperation = Ellavan.Spa.Services.Interfaces.AuditOperation;
using SpaAuditOperationStatus = Ellavan.Spa.Services.Interfaces.AuditOperationStatus;

using SharePointAuditConfiguration = Ellavan.SharePoint.Audit.Services.Interfaces.AuditConfiguration;
using ISharePointConfigurationService = Ellavan.SharePoint.Audit.Services.Interfaces.IConfigurationService;
using SharePointAuditOperation = Ellavan.SharePoint.Audit.Services.Interfaces.AuditOperation;
using SharePointAuditOperationStatus = Ellavan.SharePoint.Audit.Services.Interfaces.AuditOperationStatus;
using Ellavan.SharePoint.Audit.Services.Interfaces;
using Ellavan.Spa.Common.Core.Logging;
using IManagedObjectConfiguration = Ellavan.Spa.Core.Configurations.IManagedObjectConfiguration;
using ServiceHelper = Ellavan.Spa.Core.Services.ServiceHelper;

namespace Ellavan.Spa.Services
{
    /// <summary>
    /// Unhandled exceptions from service operations go through ErrorHandler, with
    /// ServerRuntimeException as the default type; Multiple concurrency lets WCF run calls on one
    /// instance in parallel, so shared state is read and written only under locks.
    /// </summary>
    [ErrorHandlerBehavior(typeof(ErrorHandler<DefaultLogManager>), DefaultExceptionType = typeof(ServerRuntimeException))]
    [ServiceBehavior(ConcurrencyMode = ConcurrencyMode.Multiple)]
    internal sealed class ConfigurationService : IConfigurationService, IPingService, IDisposable
    {
        #region Fields

        /// <summary>
        /// Holds the proxy to the remote SharePoint configuration service; each remote call takes
        /// the proxy through Get(), and Dispose releases the wrapper.
        /// </summary>
        private CustomResourceWrapper<ISharePointConfigurationService> wrapper;

        /// <summary>
        /// Shared managed configuration; every read or write of its audit, common, delivery,
        /// real-time and selected-item settings goes through its ExecuteWithLock.
        /// </summary>
        private IManagedObjectConfiguration configuration;
        /// <summary>
        /// Sink for audit events written through LogUtils.LogEvent when remote updates fail or
        /// report per-site errors.
        /// </summary>
        private IDataSetWriter<LogEventInfo> logDataService;

        #endregion

        #region Static Fields

        /// <summary>
        /// Static, so one monitor serializes host parameter lookups across all instances of this
        /// service.
        /// </summary>
        private static readonly ILockPolicy lockPolicy = new MonitorResourceLock();

        private static readonly ILog logger = LogManager.GetCurrentClassLogger();

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Used by WCF hosting; it needs OperationContext.Current to locate the host's
        /// configuration and health data provider.
        /// </summary>
        public ConfigurationService()
        {
            this.Initialize(OperationContext.Current);
        }

        /// <summary>
        /// Takes the dependencies directly, with no operation context involved.
        /// </summary>
        public ConfigurationService(
            CustomResourceWrapper<ISharePointConfigurationService> configurationService,
            IManagedObjectConfiguration configuration,
            IDataSetWriter<LogEventInfo> logDataService)
        {
            this.Initialize(configurationService, configuration, logDataService);
        }
        #endregion

        #region Public Methods and Operators

        private void Initialize(OperationContext operationContext)
        {
            logger.Trace("ConfigurationService instance is initializing...");
            // Only the host parameter lookup runs under the static lock; the anonymous object
            // carries the two values needed after the lock is released.
            var parameters = lockPolicy.ExecuteWithLock(() =>
            {
                var hostParameters = CustomServiceHostBase.GetParameters(operationContext, true);

                return new
                {
                    hostParameters.Configuration,
                    hostParameters.HealthDataProvider
                };
            });

            // The SharePoint service provider is chosen from the host configuration, and it
            // supplies the wrapped configuration service proxy.
            var sharePointServiceProvider = ServiceHelper.GetSharePointServiceProvider(parameters.Configuration);
            // A fresh log data writer is created from the health data provider for each service
            // instance.
            this.Initialize(sharePointServiceProvider.GetConfigurationService(), parameters.Configuration, parameters.HealthDataProvider.Create());
        }

        private void Initialize(
            CustomResourceWrapper<ISharePointConfigurationService> configurationService,
            IManagedObjectConfiguration managedObject,
            IDataSetWriter<LogEventInfo> logDataService)
        {
            wrapper = configurationService;
            this.configuration = managedObject;
            this.logDataService = logDataService;
        }

        /// <summary>
        /// Returns a new AuditConfiguration built from the stored one under the lock, not the
        /// stored instance itself.
        /// </summary>
        public AuditConfiguration GetAuditConfiguration()
        {
            return this.configuration.ExecuteWithLock(this.GetMonitoredConfigurationInternal);
        }

        /// <summary>
        /// Re-pushes the stored audit configuration to SharePoint and saves the resulting statuses
        /// back into the stored configuration.
        /// </summary>
        public void ApplyCurrentConfiguration(bool asynchronousSetAudit)
        {
            logger.Debug("ApplyCurrentConfiguration invoking...");

            // The clone is taken under the lock so the long remote update below works on a
            // snapshot while other calls may change the stored value.
            var configuration = this.configuration.ExecuteWithLock(() => this.configuration.AuditConfiguration.Clone());
            this.SetAuditConfigurationInternal(configuration, asynchronousSetAudit, true);

            logger.Debug("ApplyCurrentConfiguration successfully.");
        }

        /// <summary>
        /// Skips all remote work when the stored farm already shows nothing added and no removal
        /// errors for every site.
        /// </summary>
        public void RemoveConfigurationFromSharePoint()
        {
            var configuration = this.configuration.ExecuteWithLock(() => this.configuration.AuditConfiguration.Clone());
            if (!IsConfigurationRemoved(configuration))
            {
                logger.Info("RemoveConfigurationFromSharePoint invoking...");

                // The removal set is computed from the stored farm, so everything currently
                // configured is asked to be removed.
                var configurationToRemove = this.configuration.ExecuteWithLock(() => AuditConfigurationHelper.GetRemovedConfiguration(this.configuration.AuditConfiguration.MonitoredConfiguration.Farm));
                
                // An empty configuration of the current version is what gets converted and sent as
                // the configuration to set, alongside the removal set; the update is requested
                // asynchronously and statuses are saved.
                var emptyConfig = new AuditConfiguration(AuditConfiguration.GetCurrentVersion());
                this.SetAuditConfigurationInternal(emptyConfig, true, configurationToRemove, true);

                logger.Info("RemoveConfigurationFromSharePoint successfully.");
            }    
        }

        /// <summary>
        /// True when every site has no added operations in its last update result and no removed
        /// operation with error messages; a farm with no sites counts as removed.
        /// </summary>
        private static bool IsConfigurationRemoved(AuditConfiguration configuration)
        {
            return configuration
                .MonitoredConfiguration
                .Farm
                .ToList()
                .Sites
                .Values
                .All(item =>
                    item.Status.LastUpdateResult.AddedConfiguration.Operations.Count == 0 &&
                    item.Status.LastUpdateResult.RemovedConfiguration.Operations.All(operation => operation.ErrorMessages.Count == 0));

        }

        /// <summary>
        /// Stores the incoming configuration, then pushes it to SharePoint and writes the update
        /// outcome back into the stored copy.
        /// </summary>
        public void SetAuditConfiguration(AuditConfiguration configuration, bool asynchronousSetAudit)
        {
            logger.Debug("SetAuditConfiguration invoking...");

            // A null configuration is rejected before anything is stored or sent.
            if (configuration == null)
            {
                throw new ArgumentNullException(Resources.SetAuditExceptionMessage);
            }

            this.configuration.ExecuteWithLock(
                () =>
                {
                    // Runs while the stored configuration is still the old one, so the helper sees
                    // both the stored and the incoming monitored configurations.
                    AuditHelper.UpdateLastEventTime(this.configuration.AuditConfiguration.MonitoredConfiguration, configuration.MonitoredConfiguration);
                    // Stores a clone so later changes the caller makes to its own object do not
                    // reach the stored configuration; the flush persists it.
                    this.configuration.AuditConfiguration = configuration.Clone();
                    this.configuration.FlushAuditConfiguration();
                });

            this.SetAuditConfigurationInternal(configuration, asynchronousSetAudit, true);
        }

        public CustomAuditItems GetSelectedAuditItems()
        {
            return this.configuration.ExecuteWithLock(this.GetCustomAuditItemsInternal);
        }

        public void SetSelectedAuditItems(CustomAuditItems customAuditItems)
        {
            // Stores a clone of the caller's items under the lock.
            this.configuration.ExecuteWithLock(() => this.configuration.SelectedAuditItems = customAuditItems.Clone());
        }

        #endregion

        #region Methods

        /// <summary>
        /// Derives the removal set from the same farm being pushed and delegates to the full
        /// overload.
        /// </summary>
        private void SetAuditConfigurationInternal(AuditConfiguration spaConfiguration, bool async, bool saveConfiguration)
        {
            var configurationToRemove = AuditConfigurationHelper.GetRemovedConfiguration(spaConfiguration.MonitoredConfiguration.Farm);
            SetAuditConfigurationInternal(spaConfiguration, async, configurationToRemove, saveConfiguration);
        }

        /// <summary>
        /// Converts the farm, strips detailed settings when automatic audit configuration is off,
        /// sends it, and then records the outcome in the stored configuration and in the event log.
        /// </summary>
        private void SetAuditConfigurationInternal(
            AuditConfiguration spaConfiguration,
            bool async,
            SharePointAuditConfiguration configurationToRemove,
            bool saveConfiguration)
        {

            // Inside the lambda, configuration is the field, not the spaConfiguration parameter;
            // the flag is read under the lock before the remote call.
            var isDetailedMonitoringSettingsOff = this.configuration.ExecuteWithLock(() => !configuration.CommonConfiguration.AutomaticAuditConfiguration);
            AuditConfigurationUpdateResult result = null;
            Exception error = null;
            // Conversion works on a clone of the farm, so the passed configuration itself is not
            // modified here.
            var configToSet = ConvertConfiguration(spaConfiguration.MonitoredConfiguration.Farm);
            DisableAuditSettingsIfNeeded(configToSet, isDetailedMonitoringSettingsOff);

            try
            {
                // Called outside the configuration lock, since the async path can wait several
                // minutes.
                result = this.UpdateSharePointAuditConfiguration(configToSet, async, configurationToRemove);
            }
            catch (CommunicationException exception)
            {
                logger.Error("Cannot update share point configuration.", exception);

                // Connection and timeout failures, including the TimeoutException thrown while
                // waiting for the async state, are not rethrown: an empty result plus the saved
                // error lets the status update mark items as failed.
                result = new AuditConfigurationUpdateResult();
                error = exception;
            }
            catch (TimeoutException exception)
            {
                logger.Error("Cannot update share point configuration.", exception);

                result = new AuditConfigurationUpdateResult();
                error = exception;
            }
            catch (Exception exception)
            {
                logger.Error("Cannot update share point configuration.", exception);
                // Any other exception, such as the InvalidOperationException after three empty
                // async results, is logged and propagates to the caller without touching stored
                // statuses.
                throw;
            }

            if (saveConfiguration)
            {
                // Statuses are applied to a clone of the currently stored configuration, which is
                // then stored and flushed, so concurrent readers never see a half-updated tree.
                this.configuration.ExecuteWithLock(
                    () =>
                    {
                        var auditConfiguration = configuration.AuditConfiguration.Clone();
                        UpdateStatus(auditConfiguration.MonitoredConfiguration.Farm, result, error);
                        this.configuration.AuditConfiguration = auditConfiguration;
                        this.configuration.FlushAuditConfiguration();
                    });
            }

            if (error == null)
            {
                // Per-site errors are only logged when the call itself succeeded; a transport
                // failure produces a single event carrying its message instead.
                SaveConfiguration(configToSet, result);
            }
            else
            {
                LogUtils.LogEvent(logDataService, EventsHelper.GetSetRemoteConfigurationError(error.Message));
            }
        }

        /// <summary>
        /// Sends the configuration either with one synchronous call or, when AsyncSetAudit is
        /// enabled in the common configuration, through the start, poll and fetch protocol of the
        /// remote service.
        /// </summary>
        private AuditConfigurationUpdateResult UpdateSharePointAuditConfiguration(
            SharePointAuditConfiguration updatedConfiguration,
            bool useAsyncSetAuditConfiguration,
            SharePointAuditConfiguration configurationToRemove)
        {
            var result = new AuditConfigurationUpdateResult();
            var isAsyncSetAuditEnabled = this.configuration.ExecuteWithLock(() => this.configuration.CommonConfiguration.AsyncSetAudit);
            var asyncSetAuditConfigurationTimeout = this.configuration.ExecuteWithLock(() => this.configuration.CommonConfiguration.AsyncSetAuditTimeout);
            if (isAsyncSetAuditEnabled)
            {
                // Used as the Thread.Sleep interval, which is in milliseconds, so each poll is one
                // minute apart.
                const int TimeInMinutes = 60000;
                // Integer division: a configured timeout of 300000 gives maxTimeout 5, and
                // anything under 60000 gives 0, meaning a single state check with no waiting.
                var maxTimeout = asyncSetAuditConfigurationTimeout / TimeInMinutes;
                bool updated = false;

                // Up to three attempts; an attempt counts only when the fetched result is not
                // null.
                for (int retryNumber = 0; retryNumber < 3; ++retryNumber)
                {
                    // Waits for any previous async operation to finish before starting a new one.
                    WaitForNotBusyAsyncState(
                        new[] { AsyncState.Finished, AsyncState.FinishedError },
                        TimeInMinutes,
                        maxTimeout);

                    wrapper.Get().SetAuditConfigurationAsync(
                        updatedConfiguration,
                        useAsyncSetAuditConfiguration,
                        configurationToRemove);

                    // Waits for the operation just started to reach Finished or FinishedError
                    // before its result is read.
                    WaitForNotBusyAsyncState(
                        new[] { AsyncState.Finished, AsyncState.FinishedError },
                        TimeInMinutes,
                        maxTimeout);

                    result = wrapper.Get().GetAsyncSetAuditOperationResult();

                    if (result != null)
                    {
                        updated = true;
                        logger.Info("Configuration has been updated.");
                        break;
                    }
                }

                // After three null results the update is treated as failed and an
                // InvalidOperationException is thrown.
                if (!updated)
                {
                    logger.Error("Current user has no rights to change audit configuration");
                    throw new InvalidOperationException("Current user has no rights to change audit configuration");
                }
            }
            else
            {
                // The synchronous call returns the update result directly.
                result = wrapper.Get().SetAuditConfiguration(updatedConfiguration, useAsyncSetAuditConfiguration, configurationToRemove);
            }

            return result;
        }

        /// <summary>
        /// Polls the remote operation state until it is one of notBusyStates, sleeping
        /// sleepInterval milliseconds between polls and throwing TimeoutException once polls are
        /// exhausted.
        /// </summary>
        private void WaitForNotBusyAsyncState(AsyncState[] notBusyStates, int sleepInterval, int retriesCount)
        {
            // One proxy instance is reused for every poll of this wait.
            var proxy = wrapper.Get();
            var retry = 0;
            Exception lastException = null;
            while (true)
            {
                try
                {
                    // The counter rises before the check, so with retriesCount 5 there are up to
                    // six polls and five sleeps; with 0 there is one poll.
                    retry++;
                    var state = proxy.GetAsyncSetAuditOpeationState();
                    if (notBusyStates.Any(item => item == state))
                    {
                        logger.Info(string.Format("Configuration state is {0}. Procceed to SetAuditConfiguration", state));
                        break;
                    }
                }
                catch (CommunicationException exception)
                {
                    lastException = exception;
                }
                catch (TimeoutException exception)
                {
                    lastException = exception;
                }
                catch
                {
                    throw;
                }

                if (retry > retriesCount)
                {
                    logger.Error(
                        string.Format(
                            @"Cannot wait the state of configuration changing is in {0} states. Wait interval = {1}, retries count = {2}",
                            string.Join(",", notBusyStates.Select(item => item.ToString()).ToArray()),
                            sleepInterval,
                            retriesCount));
                    // Reports the last transient error, if there was one, before the timeout is
                    // thrown.
                    if (lastException != null)
                    {
                        logger.Error(string.Format("Error: {0}", lastException));
                    }

                    throw new TimeoutException(Resources.AsyncSetAuditConfigurationTimeoutExceptionMessage);
                }

                Thread.Sleep(sleepInterval);
            }
        }

        /// <summary>
        /// Logs the errors contained in the specified <see cref="AuditConfigurationUpdateResult"/>.
        /// </summary>
        /// <param name="updatedConfiguration">The updated configuration.</param>
        /// <param name="result">The result of setting audit configuration.</param>
        private void SaveConfiguration(SharePointAuditConfiguration updatedConfiguration, AuditConfigurationUpdateResult result)
        {
            // Selects sites being set that are absent from the added results but present in the
            // removed results.
            var configsWithError =
                updatedConfiguration.SiteConfigurations.Where(
                    item => !result.AddedConfiguration.SiteItems.ContainsKey(item.Id) &&
                            result.RemovedConfiguration.SiteItems.ContainsKey(item.Id));
            // Each such site gets its own event, built by CannotAddSiteConfigurationEvent with the
            // delete-error resource message.
            EnumerableExtensions.ForEach(
                configsWithError,
                item => LogUtils.LogEvent(logDataService, EventsHelper.CannotAddSiteConfigurationEvent(item.Id, Resources.CannotDeleteSiteCollectionConfigurationErrorMessage)));

            // Added and removed results are checked separately, so one site can produce both an
            // add event and a remove event.
            this.LogIfStatusContainsError(result.AddedConfiguration.SiteItems, EventsHelper.CannotAddSiteConfigurationEvent, EventsHelper.CannotAddSiteOperationsEvent);
            this.LogIfStatusContainsError(result.RemovedConfiguration.SiteItems, EventsHelper.CannotRemoveSiteConfigurationEvent, EventsHelper.CannotRemoveSiteOperationsEvent);
        }

        /// <summary>
        /// Checks the specified site statuses and logs errors if needed.
        /// </summary>
        /// <param name="siteItems">The statuses of sites</param>
        /// <param name="objectErrorEvent">The function creating the object error event</param>
        /// <param name="operationsErrorEvent">The function creating the operations error event</param>
        private void LogIfStatusContainsError(
            IEnumerable<KeyValuePair<SiteKey, MonitoredItemStatus>> siteItems,
            Func<SiteKey, string, LogEventInfo> objectErrorEvent,
            Func<SiteKey, string, LogEventInfo> operationsErrorEvent)
        {
            // Emits at most one event per site: an object error event, or one operations event
            // that joins every operation's errors.
            foreach (var pair in siteItems)
            {
                var status = pair.Value;
                // An object error takes precedence, and that site's operation errors are not
                // reported.
                if (status.IsObjectError())
                {
                    LogUtils.LogEvent(logDataService, objectErrorEvent(pair.Key, status.ObjectError));
                    continue;
                }

                if (status.Operations.Any(item => item.Value.Errors.Any()) ||
                    status.SecurityOperations.Any(item => item.Value.Errors.Any()) ||
                    (status.ViewOperation != null && status.ViewOperation.Status.Errors.Any()) ||
                    (status.AuditLogRetention != null && status.AuditLogRetention.Status.Errors.Any()))
                {
                    // Gathers every status, including ones without errors; only their error texts
                    // are used, so error-free entries add nothing.
                    var errors = status.Operations
                        .Select(item => item.Value)
                        .Concat(status.SecurityOperations.Select(item => item.Value))
                        .ToList();

                    CheckOperationStatus(status.ViewOperation, errors);
                    CheckOperationStatus(status.AuditLogRetention, errors);

                    var errorString = string.Join(Environment.NewLine, GetErrorMessages(errors));

                    // Falls back to the common message when the joined text is empty, for example
                    // when the only error strings are empty.
                    LogUtils.LogEvent(logDataService, operationsErrorEvent(pair.Key, string.IsNullOrEmpty(errorString) ? Resources.CommonSetRemoteConfigurationErrorMessage : errorString));
                }
            }
        }

        /// <summary>
        /// Checks the operation status.
        /// </summary>
        /// <typeparam name="T">The type of operation status info</typeparam>
        /// <param name="operation">The operation status info</param>
        /// <param name="errors">The destination error list</param>
        private static void CheckOperationStatus<T>(SingleOperationStatus<T> operation, ICollection<SharePointAuditOperationStatus> errors)
        {
            if (operation != null)
            {
                errors.Add(operation.Status);
            }
        }

        /// <summary>
        /// Flattens all error strings and drops duplicates through a hash set, so the same message
        /// from several operations appears once.
        /// </summary>
        private static string[] GetErrorMessages(IEnumerable<SharePointAuditOperationStatus> statuses)
        {
            return statuses.SelectMany(item => item.Errors).ToHashSet().ToArray();
        }
        
        /// <summary>
        /// Builds a SPA operation status from a converted SharePoint operation and copies the error
        /// strings into it.
        /// </summary>
        private static SpaAuditOperationStatus CovertToSpaOperationStatus(SharePointAuditOperation operation, SharePointAuditOperationStatus status)
        {
            var opStatus = new SpaAuditOperationStatus(AuditOperationConverter.ConvertOperation(operation));
            opStatus.ErrorMessages.Assign(status.Errors);

            return opStatus;
        }

        /// <summary>
        /// Same copy of error strings, for statuses whose value is not an audit operation, such as
        /// the view or log retention setting.
        /// </summary>
        private static OperationStatus<T> CovertToSpaOperationStatus<T>(T value,SharePointAuditOperationStatus status)
        {
            var opStatus = new OperationStatus<T>(value);
            opStatus.ErrorMessages.Assign(status.Errors);

            return opStatus;
        }

        /// <summary>
        /// Collects every ParentWebId first, then removes only webs no other web points to that are
        /// also inactive and empty; if web B's parent is A and B is inactive and empty, B goes
        /// while A stays this pass because its id was in the set.
        /// </summary>
        private static void TrimRemovedWebs(SiteAuditItem item)
        {
            var webIdList = item.Webs.Select(web => web.ParentWebId).ToHashSet();
            item.Webs.RemoveWhere(web => !webIdList.Contains(web.Id) && IsEmptyItem(web));
        }

        /// <summary>
        /// Only items already in the Inactive state can count as empty for removal; active or
        /// failing items are always kept.
        /// </summary>
        private static bool IsEmptyItem(MonitoredAuditItem item)
        {
            if (item.Status.State == AuditItemState.Inactive)
            {
                // Remove only webs which will be inactive if will not be removed
                return item.IsEmpty;
            }
            return false;
        }

        /// <summary>
        /// A monitored child of exactly the given type is never removed; the comparison uses
        /// GetType(), so derived types are not matched. Any other monitored child goes only if
        /// inactive and empty, and a non-monitored child goes when empty.
        /// </summary>
        private static bool RemoveChildIf(AuditItem child, Type type)
        {
            var monitoredItem = child as MonitoredAuditItem;
            if (monitoredItem != null)
            {
                return monitoredItem.GetType() != type && IsEmptyItem(monitoredItem);
            }

            return child.IsEmpty;
        }

        /// <summary>
        /// Returns <see cref="AuditConfiguration"/> which contains current audit configuration.
        /// </summary>
        private AuditConfiguration GetMonitoredConfigurationInternal()
        {
            // Builds a new instance from the stored configuration; callers run it inside
            // ExecuteWithLock.
            return new AuditConfiguration(this.configuration.AuditConfiguration);
        }

        /// <summary>
        /// Returns <see cref="CustomAuditItems"/> which contains selected audit items.
        /// </summary>
        private CustomAuditItems GetCustomAuditItemsInternal()
        {
            return new CustomAuditItems(this.configuration.SelectedAuditItems);
        }

        /// <summary>
        /// Gets the data delivery settings.
        /// </summary>
        /// <returns>The data delivery settings.</returns>
        public DeliverySettings GetDeliverySettings()
        {
            // The returned settings are a new instance built under the lock.
            return this.configuration.ExecuteWithLock(this.GetDeliverySettingsInternal);
        }

        /// <summary>
        /// Sets the data delivery settings.
        /// </summary>
        /// <param name="deliverySettings">The data delivery settings.</param>
        public void SetDeliverySettings(DeliverySettings deliverySettings)
        {
            if (deliverySettings == null)
            {
                throw new ArgumentNullException(Resources.SetDeliverySettingExceptionMessage);
            }

            // Stores the caller's instance itself, unlike the audit configuration setters, which
            // store clones.
            this.configuration.ExecuteWithLock(() => this.configuration.DeliverySettings = deliverySettings);
        }

        /// <summary>
        /// Writes an update outcome into a stored farm tree: clears old results, records the error
        /// message, sets per-item results and states, and then prunes emptied children.
        /// </summary>
        private static void UpdateStatus(
            FarmAuditItem spaItem,
            AuditConfigurationUpdateResult result,
            Exception error)
        {
            var exceptionMessage = error == null ? null : error.GetMessage();

            // With no farm there is nothing to mark, so an error is only logged as a warning.
            if (spaItem == null)
            {
                if (error != null)
                {
                    logger.WarnFormat("Error has occurred while update configuration: {0}", exceptionMessage);
                }

                return;
            }

            Reset(spaItem);

            if (error != null)
            {
                // After Reset, LastUpdateResult is null for success; an error with no message
                // still gets an empty string so the failure remains visible.
                if (exceptionMessage == null)
                {
                    exceptionMessage = string.Empty;
                }
            }

            spaItem.LastUpdateResult = exceptionMessage;

            // The transport error flag is passed down so every item is marked failed even when the
            // empty result has no per-item entries.
            UpdateStatus(result, spaItem.ToList(), error != null);

            // Children that became inactive and empty are removed, except items whose type is
            // exactly WebAuditItem, which TrimRemovedWebs handles per site.
            spaItem.RemoveChildIf<AuditItem>(item => RemoveChildIf(item, typeof(WebAuditItem)));

            spaItem.Traverse<SiteAuditItem>(TrimRemovedWebs);
        }

        /// <summary>
        /// Clears the farm-level message and the last update result of every monitored item before
        /// new results are applied.
        /// </summary>
        private static void Reset(FarmAuditItem spaItem)
        {
            spaItem.LastUpdateResult = null;
            spaItem.Traverse<MonitoredAuditItem>(item => item.Status.LastUpdateResult.Clear());
        }

        /// <summary>
        /// Matches each site, web, list and list item in the flattened container against the added
        /// and removed results by key; a key absent from a result yields null and leaves that side
        /// untouched.
        /// </summary>
        private static void UpdateStatus(AuditConfigurationUpdateResult result, AuditConfigurationList container, bool containsError)
        {
            Func<SiteKey, MonitoredItemStatus> getInRemovingItems = id => result.RemovedConfiguration.SiteItems.TryGetValue(id, null);
            Func<SiteKey, MonitoredItemStatus> getInAddingItems = id => result.AddedConfiguration.SiteItems.TryGetValue(id, null);
            Func<WebSiteKey, MonitoredItemStatus> getInRemovingWebItems = id => result.RemovedConfiguration.WebItems.TryGetValue(id, null);
            Func<WebSiteKey, MonitoredItemStatus> getInAddingWebItems = id => result.AddedConfiguration.WebItems.TryGetValue(id, null);
            Func<ListKey, MonitoredItemStatus> getInRemovingListItems = id => result.RemovedConfiguration.ListItems.TryGetValue(id, null);
            Func<ListKey, MonitoredItemStatus> getInAddingListItems = id => result.AddedConfiguration.ListItems.TryGetValue(id, null);
            Func<ListItemKey, MonitoredItemStatus> getInRemovingListItemItems = id => result.RemovedConfiguration.ListItemItems.TryGetValue(id, null);
            Func<ListItemKey, MonitoredItemStatus> getInAddingListItemItems = id => result.AddedConfiguration.ListItemItems.TryGetValue(id, null);

            foreach (var item in container.Sites)
            {
                UpdateStatus(item, getInRemovingItems, getInAddingItems, containsError);
            }

            foreach (var item in container.WebSites)
            {
                UpdateStatus(item, getInRemovingWebItems, getInAddingWebItems, containsError);
            }

            foreach (var item in container.Lists)
            {
                UpdateStatus(item, getInRemovingListItems, getInAddingListItems, containsError);
            }

            foreach (var item in container.ListItems)
            {
                UpdateStatus(item, getInRemovingListItemItems, getInAddingListItemItems, containsError);
            }

            if (container.Snapshot != null)
            {
                // The snapshot is not in any result map, and it gets false, so only its own last
                // update result can move it to an error state.
                UpdateStatus(container.Snapshot, false);
            }
        }

        /// <summary>
        /// Copies whatever removed and added statuses exist for the key into the item's last update
        /// result, then recomputes the item's state.
        /// </summary>
        private static void UpdateStatus<TKey, TValue>(KeyValuePair<TKey, TValue> pair, Func<TKey, MonitoredItemStatus> getInRemovingItems, Func<TKey, MonitoredItemStatus> getInAddingItems, bool containsError)
            where TValue : MonitoredAuditItem
        {
            var itemKey = pair.Key;
            var item = pair.Value;
            var removedStatus = getInRemovingItems(itemKey);
            if (removedStatus != null)
            {
                CopyStatus(removedStatus, item.Status.LastUpdateResult.RemovedConfiguration);
            }
            var addedStatus = getInAddingItems(itemKey);
            if (addedStatus != null)
            {
                CopyStatus(addedStatus, item.Status.LastUpdateResult.AddedConfiguration);
            }

            UpdateStatus(item, containsError);
        }

        /// <summary>
        /// Items that end up Inactive lose their monitored operations so nothing for them is sent
        /// on the next push.
        /// </summary>
        private static void UpdateStatus(MonitoredAuditItem item, bool containsError)
        {
            var state = GetState(item, containsError);

            if (state == AuditItemState.Inactive)
            {
                item.ClearMonitoredOperations();
            }

            item.Status.State = state;
        }

        /// <summary>
        /// State transitions after an update: Active and Monitored become Error on any error,
        /// Active otherwise becomes Monitored, Error recovers to Monitored, Removing becomes
        /// RemovingError or Inactive, and RemovingError becomes Inactive once clean; other states
        /// stay unchanged.
        /// </summary>
        private static AuditItemState GetState(MonitoredAuditItem item, bool containsError)
        {
            var state = item.Status.State;

            // An item counts as failed if the whole update failed or its own last update result
            // holds an error.
            containsError = containsError || item.Status.LastUpdateResult.IsContainsError();
            switch (item.Status.State)
            {
                case AuditItemState.Monitored :
                    if (containsError)
                    {
                        state = AuditItemState.Error;
                    }
                    break;
                case AuditItemState.Active :
                    state = containsError ? AuditItemState.Error : AuditItemState.Monitored;
                    break;
                case AuditItemState.Error :
                    if (!containsError)
                    {
                        state = AuditItemState.Monitored;
                    }
                    break;
                case AuditItemState.Removing :
                    state = containsError ? AuditItemState.RemovingError : AuditItemState.Inactive;
                    break;
                case AuditItemState.RemovingError :
                    if (!containsError)
                    {
                        state = AuditItemState.Inactive;
                    }
                    break;
            }
            return state;
        }

        /// <summary>
        /// Converts SPA configuration to SharePoint Audit configuration
        /// </summary>
        /// <param name="spaConfiguration">The configuration of item</param>
        /// <returns>Configuration of SharePoint Audit service</returns>
        public static SharePointAuditConfiguration ConvertConfiguration(FarmAuditItem spaConfiguration)
        {
            if (spaConfiguration != null)
            {
                // The farm is cloned so clearing operations and removing children do not touch the
                // caller's tree.
                var item = spaConfiguration.Clone();
                // Items being removed or inactive get their operations cleared and site log
                // retention set to 0, so they are sent with no auditing.
                item.Traverse<SharePointAuditItem>(sharePointItem => SetSharePointItemState(sharePointItem, 0));
                item.RemoveEmptySharePointChilds();
                // The filter keeps every web, every item not in a removing state, and removing
                // items that still have content; only empty removing items other than webs are
                // left out of the conversion.
                var converter = new AuditConfigurationConverter(
                    item,
                    spaItem => spaItem is WebAuditItem ||
                               !(spaItem.Status.State == AuditItemState.Removing ||
                                 spaItem.Status.State == AuditItemState.RemovingError) ||
                               !spaItem.IsEmpty)
                                    {
                                        EmptyAuditLogRetention = 0
                                    };
                return converter.Convert();
            }

            return new SharePointAuditConfiguration();
        }

        /// <summary>
        /// Clears the monitored operations of SharePoint Audit item which is not monitored.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="auditLogTrimmingRetention">The audit log trimming retention to set for sites.</param>
        private static void SetSharePointItemState(SharePointAuditItem item, int auditLogTrimmingRetention)
        {
            // Only Removing, RemovingError and Inactive items are changed; monitored items keep
            // their operations.
            if (item.Status.State == AuditItemState.Removing ||
                item.Status.State == AuditItemState.RemovingError ||
                item.Status.State == AuditItemState.Inactive)
            {
                item.ClearMonitoredOperations();
                if (item is SiteAuditItem)
                {
                    ((SiteAuditItem) item).AuditLogTrimmingRetention = auditLogTrimmingRetention;
                }
            }
        }

        /// <summary>
        /// When automatic audit configuration is off, detailed settings are nulled on every site
        /// and its webs before sending.
        /// </summary>
        private static void DisableAuditSettingsIfNeeded(SharePointAuditConfiguration configToSave, bool isDetailedMonitoringSettingsOff)
        {
            if (isDetailedMonitoringSettingsOff)
            {
                foreach (SiteAuditConfiguration siteAuditConfiguration in configToSave.SiteConfigurations)
                {
                    DisableSiteAuditSettingsIfNeeded(siteAuditConfiguration);
                }
            }
        }

        private static void DisableSiteAuditSettingsIfNeeded(SiteAuditConfiguration siteAuditConfiguration)
        {
            // Site security operations and log trimming retention are set to null, along with the
            // audit view of each web in WebConfigurations.
            siteAuditConfiguration.SecurityOperations = null;
            siteAuditConfiguration.AuditLogTrimmingRetention = null;
            //for subsites
            foreach (var webSiteAuditConfiguration in siteAuditConfiguration.WebConfigurations)
            {
                DisableWebSiteAuditSettingsIfNeeded(webSiteAuditConfiguration);
            }
        }

        private static void DisableWebSiteAuditSettingsIfNeeded(WebAuditConfiguration webSiteAuditConfiguration)
        {
            webSiteAuditConfiguration.AuditView = null;
        }

        /// <summary>
        /// Sets the common configuration.
        /// </summary>
        /// <param name="commonConfiguration">The common configuration.</param>
        public void SetCommonConfiguration(CommonConfiguration commonConfiguration)
        {
            logger.Debug("SetCommonConfiguration method invoking...");

            // The incoming configuration is logged before it replaces the stored one.
            ConfigurationLogger.LogCommonConfig(commonConfiguration, logger);

            // Stores the caller's instance as is under the lock.
            this.configuration.ExecuteWithLock(() => this.configuration.CommonConfiguration = commonConfiguration);
        }

        /// <summary>
        /// Gets the common configuration.
        /// </summary>
        /// <returns></returns>
        public CommonConfiguration GetCommonConfiguration()
        {
            logger.Debug("GetCommonConfiguration method invoking...");
            // Returns a new CommonConfiguration built from the stored one under the lock.
            return this.configuration.ExecuteWithLock(this.GetCommonConfigurationInternal);
        }

        /// <summary>
        /// Starts provider
        /// </summary>
        public void StartAudit()
        {
            logger.Debug("StartAudit invoking...");

            // The provider-enabled event is logged before the stored flag changes.
            LogUtils.LogEvent(logDataService, EventsHelper.GetProviderEnabledEvent());
            // Changes only the stored IsProviderEnabled flag; nothing is sent to SharePoint here.
            this.SetIsProviderEnabled(true);
        }

        /// <summary>
        /// Stops provider.
        /// </summary>
        public void StopAudit()
        {
            logger.Debug("StopAudit invoking...");
            LogUtils.LogEvent(logDataService, EventsHelper.GetProviderDisabledEvent());
            this.SetIsProviderEnabled(false);
        }

        /// <summary>
        /// Performes update of SharePoint event service configuration
        /// </summary>
        public void UpdateEventServiceConnection()
        {
            // Reads the whole event receiver config file while holding the lock; a missing or
            // unreadable file throws and nothing is sent.
            var connectionString = this.configuration.ExecuteWithLock(() =>
            {
                var configFileName = this.configuration.EventReceiverConfigFile;
                logger.DebugFormat("EventReceiverConfigFilePath = {0}", configFileName);
                var text = System.IO.File.ReadAllText(configFileName);
                return text;
            });

            // The file's text is sent to the remote service as the event service configuration.
            wrapper.Get()
                .SetEventServiceConfiguration(connectionString);
        }

        /// <summary>
        /// Does no work beyond a trace, so a successful call only shows the service is reachable.
        /// </summary>
        void IPingService.Ping()
        {
            logger.Trace("Ping invoking...");
        }

        /// <summary>
        /// Copies the specified operation status info into the status of audit item.
        /// </summary>
        /// <param name="info">The operation status info</param>
        /// <param name="status">The status of audit item</param>
        private static void CopyStatus(MonitoredItemStatus info, AuditConfigurationItemStatus status)
        {
            // Replaces the previous contents of the target status: lists are cleared, and
            // single-value statuses become null when the source has none.
            status.ObjectError = info.ObjectError;
            status.Operations.Clear();
            status.SecurityOperations.Clear();
            status.ViewOperation = null;
            status.AuditLogRetention = null;

            info.Operations.ForEach(item => status.Operations.Add(CovertToSpaOperationStatus(item.Key, item.Value)));
            // Security operation keys pass through AuditOperationConverter before the status is
            // built.
            info.SecurityOperations.ForEach(item => status.SecurityOperations.Add(CovertToSpaOperationStatus(AuditOperationConverter.ConvertOperation(item.Key), item.Value)));
            status.ViewOperation = info.ViewOperation != null
                                       ? CovertToSpaOperationStatus(info.ViewOperation.Value, info.ViewOperation.Status)
                                       : null;
            status.AuditLogRetention = info.AuditLogRetention != null
                                           ? CovertToSpaOperationStatus(info.AuditLogRetention.Value, info.AuditLogRetention.Status)
                                           : null;
        }

        /// <summary>
        /// Disposes all service resources.
        /// </summary>
        public void Dispose()
        {
            // Releases the wrapped SharePoint proxy.
            wrapper.Dispose();
        }

        #region SetIsProviderEnabled

        private void SetIsProviderEnabled(bool isProviderEnable)
        {
            // Builds a new CommonConfiguration from the stored one, logs it before the flag is
            // set, and assigns the result, all under the lock.
            this.configuration.ExecuteWithLock(() =>
                                           {
                                               CommonConfiguration config = new CommonConfiguration(this.configuration.CommonConfiguration);
                                               ConfigurationLogger.LogCommonConfig(config, logger);
                                               config.IsProviderEnabled = isProviderEnable;
                                               this.configuration.CommonConfiguration = config;
                                           });
        }

        #endregion

        #region GetManagedObjectConfigurationInternal

        private AuditConfiguration GetRealTimeConfigurationInternal()
        {
            // Builds a new instance from the stored real-time configuration; callers run it inside
            // ExecuteWithLock.
            return new AuditConfiguration(configuration.RealTimeConfiguration);
        }

        private CommonConfiguration GetCommonConfigurationInternal()
        {
            return new CommonConfiguration(this.configuration.CommonConfiguration);
        }

        private DeliverySettings GetDeliverySettingsInternal()
        {
            return new DeliverySettings(this.configuration.DeliverySettings);
        }

        #endregion

        public AuditConfiguration GetRealTimeConfiguration()
        {
            return this.configuration.ExecuteWithLock(GetRealTimeConfigurationInternal);
        }

        /// <summary>
        /// Refreshes the event service connection first, then stores the real-time configuration
        /// and sends its converted farm with the async flag set and an empty removal set.
        /// </summary>
        public void SetRealTimeConfiguration(AuditConfiguration configuration)
        {
            UpdateEventServiceConnection();
            var spaConfig = ConvertConfiguration(configuration.MonitoredConfiguration.Farm);
            // Stores the caller's instance itself under the lock; the remote call below runs after
            // the lock is released.
            this.configuration.ExecuteWithLock(() => this.configuration.RealTimeConfiguration = configuration);
            wrapper.Get()
                .SetAuditConfiguration(spaConfig, true, new SharePointAuditConfiguration());
        }

        #endregion
    }
}

/*
 * Runs one synchronization pass that copies audit, security and view events from SharePoint site
 * collections into local storage, then optionally takes a repository snapshot and hands group
 * memberships to the audit archive manager. ExecuteCore refreshes configuration and, when
 * preconditions pass, calls StoreEvents. StoreEvents builds one storage manager per event kind and
 * runs StoreDataForSite for each site's filters on a bounded pool of delegate workers. After all
 * sites finish, the group and role caches are reconciled with the monitored farm and flushed.
 * CommunicationException is rethrown from the error handlers so it stops the pass and is logged in
 * ExecuteCore; other failures become health events.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.ServiceModel;
using Common.Logging;
using Ellavan.SharePoint.Audit.Services.Interfaces;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Common.Core.Configurations;
using Ellavan.Spa.Common.Core.Configurations.Interfaces;
using Ellavan.Spa.Common.Core.Health;
using Ellavan.Spa.Common.Core.License;
using Ellavan.Spa.Common.Data;
using Ellavan.Spa.Core;
using Ellavan.Spa.Core.Audit;
using Ellavan.Spa.Core.AuditArchive;
using Ellavan.Spa.Core.Configurations;
using Ellavan.Spa.Core.Logging;
using Ellavan.Spa.Core.Membership;
using Ellavan.Spa.Core.Reports;
using Ellavan.Spa.Core.Services;
using Ellavan.Spa.Services.Interfaces;
using Ellavan.SharePoint.Audit.Services.Interfaces;
using Ellavan.Spa.Core.Configurations;
using LogEventInfo = Ellavan.Spa.Common.Core.Logging.LogEventInfo;
using AuditConfiguration = Ellavan.Spa.Services.Interfaces.AuditConfiguration;
using ServiceHelper = Ellavan.Spa.Core.Services.ServiceHelper;
using LogUtils = Ellavan.Spa.Common.Core.Logging.LogUtils;

namespace Ellavan.Spa.Services.SpaService.Tasks.SynchronizationTask
{
    /// <summary>
    /// Synchronization task that stores events for one managed object, using the services and
    /// cancellation token passed to the base constructor.
    /// </summary>
    class StoreEventsTask : SynchronizationTask
    {
        /// <summary>
        /// When true, ExecuteCore also stores memberships after event collection, even if that
        /// collection ended with a CommunicationException.
        /// </summary>
        private readonly bool includeGroupMembers;
        private readonly IConsoleConfiguration consoleConfiguration;
        /// <summary>
        /// Holds the persisted group and role caches: their site keys are read before sites run,
        /// and the caches are reconciled and flushed afterwards.
        /// </summary>
        private readonly ICacheDataManager cacheDataManager;
        /// <summary>
        /// Supplies the separate content, security and view writers that the three storage managers
        /// write into.
        /// </summary>
        private readonly EventWriterHolder eventWriterHolder;
        private readonly IAuditArchiveManager auditArchiveManager;
        /// <summary>
        /// Used only by the repository report builder when a snapshot is created.
        /// </summary>
        private readonly ILockPolicy storageLockPolicy;

        public StoreEventsTask(bool includeGroupMembers, IManagedObject managedObject, IManagedObjectConfiguration configuration, IConsoleConfiguration consoleConfiguration, ICacheDataManager cacheDataManager, ISharePointServiceProvider serviceProvider, EventWriterHolder eventWriterHolder, IAuditArchiveManager auditArchiveManager, IAgentManager agentManager, ILicenseManager licenseManager, IHealthDataProvider healthDataProvider, HostItemKey hostItemKey, HostConfigurationManager<HostItemKey, SpaServiceConfiguration> configurationManager, ILockPolicy storageLockPolicy, CancellationToken cancellationToken)
            : base(managedObject, configuration, serviceProvider, agentManager, licenseManager, healthDataProvider, hostItemKey, configurationManager, cancellationToken)
        {
            this.includeGroupMembers = includeGroupMembers;
            this.consoleConfiguration = consoleConfiguration;
            this.cacheDataManager = cacheDataManager;
            this.eventWriterHolder = eventWriterHolder;
            this.auditArchiveManager = auditArchiveManager;
            this.storageLockPolicy = storageLockPolicy;
        }

        /// <summary>
        /// The order matters: configuration is refreshed and logged before the common settings are
        /// copied, so the copy reflects the refreshed values.
        /// </summary>
        protected override void ExecuteCore()
        {
            logger.Info("Starting storing events...");

            TryUpdateConfiguration();

            ConfigurationLogger.Log(managedObject.DisplayName, configuration, logger);

            // Copies the common settings under the configuration lock, so the provider, snapshot
            // and membership flags used below stay fixed for the whole pass.
            var cfg = configuration.ExecuteWithLock(() => new CommonConfiguration(configuration.CommonConfiguration));
            UpdateEventExcludeFilter();

            // When preconditions fail, no events, snapshot or memberships are processed, but
            // ValidateConfiguration still runs.
            if (ExecutePreConditions(cfg.IsProviderEnabled))
            {
                DeployAgentIfNeeded();
                try
                {
                    ValidateFarmId();
                    StoreEvents();

                    if (cfg.CollectSnapshot)
                    {
                        CreateSnapshot();
                    }
                }
                catch (CommunicationException ex)
                {
                    ExceptionHelper.LogException(logger, ex, "Cannot process search request from SharePoint.");
                    HostLogUtils.LogUnexpectedError(healthDataProvider, ex);
                }

                if (includeGroupMembers)
                {
                    StoreAllMemberships(cfg.CollectGroupMemberships);
                }
            }

            // Runs whether or not the preconditions passed or the event block failed.
            ValidateConfiguration();

            logger.Info("End of storing events...");
        }

        /// <summary>
        /// Every worker shares the three storage managers and the securityStorageUpdated flag; the
        /// caches are reconciled only after all workers have ended.
        /// </summary>
        private void StoreEvents()
        {
            logger.Info("- Starting collecting events -");
            // The event processor lives for the whole using block, so every site worker started
            // below writes content events through this single instance.
            using (var eventProcessor = new EventProcessorFactory(configuration, eventWriterHolder.ContentWriter).Create())
            {
                var auditStorageManager = new AuditStorageManager(configuration, eventProcessor, healthDataProvider, GetSharePointServiceProviderFactory(), cancellationToken);
                var securityStorageManager = new SecurityStorageManager(configuration, cacheDataManager, eventWriterHolder.SecurityWriter, healthDataProvider, GetSharePointServiceProviderFactory(), cancellationToken);
                var viewEventStorageManager = new ViewEventStorageManager(configuration, eventWriterHolder.ViewWriter, healthDataProvider, GetSharePointServiceProviderFactory(), new DateTimeProvider(), cancellationToken);
                var consoleSiteCollectionFactory = GetSharePointServiceProviderFactory();
                // Groups the filters of all three managers by site; each resulting SiteFilters
                // value becomes one unit of work for a worker.
                var allFilters = SynchronizationTaskHelper.GetAllFilters(auditStorageManager, securityStorageManager,
                        viewEventStorageManager, consoleSiteCollectionFactory.Create());
                var auditedSiteCollections = SynchronizationTaskHelper.GetAuditedSiteCollections(configuration);
                // Reads the retention period and the site thread limit together under one lock, so
                // both come from the same configuration state.
                var retentionConfig = configuration.ExecuteWithLock(() => new ThreadedRetention<SharePointEventRetention, uint>(new SharePointEventRetention(configuration.CommonConfiguration.SharePointEventRetention), configuration.CommonConfiguration.MaxThreadsForSites));

                // Starts true and is only ever cleared by security storage results; when any site
                // clears it, the cache reconciliation below is skipped.
                var securityStorageUpdated = true;
                // Snapshots which sites already have cached groups and roles before any site runs;
                // reconciliation later loads only sites missing from these snapshots.
                var groupSiteKeys = CollectGroupsCollection<string, SharePointGroup>(cacheDataManager.GetGroups());
                var roleSiteKeys = CollectGroupsCollection<long, SharePointRole>(cacheDataManager.GetRoles());

                var maxThreads = retentionConfig.MaxThreads;
                // A limit of 0 is treated as 1, so sites are processed one at a time instead of
                // never being started.
                if (maxThreads == 0)
                {
                    maxThreads = 1;
                }
                var currentThreads = 0U;

                logger.Info($"Trying to run maxThreads={maxThreads} threads ...");
                
                // Wait until all site collections processed

		        var filters = new Queue<SiteFilters>(allFilters.Values);
		        // Maps each running site to its pending delegate call; the loop ends only when
		        // both the queue and this map are empty.
		        var asyncResults = new Dictionary<SiteKey, IAsyncResult>();
                // The lambda captures the local flag, so every worker passes the same variable by
                // ref and any worker's failure clears it.
                Action<SiteFilters> action = f => 
                    StoreDataForSite(f, auditStorageManager, securityStorageManager, viewEventStorageManager, consoleSiteCollectionFactory, auditedSiteCollections, retentionConfig.Retention.Period, ref securityStorageUpdated);
                while (filters.Count > 0 || asyncResults.Count > 0)
                {
                    // On cancellation, EndInvoke blocks until each running site ends, and the
                    // break then leaves queued sites unstarted.
                    if (cancellationToken.IsCancellationRequested)
                    {
                        foreach (var r in asyncResults)
                        {
                            action.EndInvoke(r.Value);
                        }
                        break;
                    }
                    // Fills only the free slots: with maxThreads 4, three workers still running
                    // and 10 queued sites, one site is started; currentThreads never exceeds
                    // maxThreads, so the unsigned subtraction stays non-negative.
                    var cnt = Math.Min(maxThreads - currentThreads, filters.Count);
                    for (var i = 0; i < cnt; i++)
                    {
                        var f = filters.Dequeue();
                        asyncResults.Add(f.SiteKey, action.BeginInvoke(f, null, null));
                        currentThreads++;
                    }
                    // Polls every 100 ms instead of waiting on handles, so a finished site frees
                    // its slot within about one interval.
                    System.Threading.Thread.Sleep(100);

                    // ToArray copies the completed entries first, because removing from the
                    // dictionary while enumerating it would throw; EndInvoke also rethrows any
                    // exception that escaped a worker.
                    foreach (var r in asyncResults.Where(x => x.Value.IsCompleted).ToArray())
                    {
                        action.EndInvoke(r.Value);
                        asyncResults.Remove(r.Key);
                        currentThreads--;
                    }
                }

                if (securityStorageUpdated)
                {
                    // Analyze data stored in cache collections and delete SharePoint groups and roles which no more exist
                    if (!cancellationToken.IsCancellationRequested)
                    {
                        // A CommunicationException is rethrown out of the handler; other errors
                        // are logged and reported as a health event.
                        ActionHelper.ExecuteNoThrowAction(() => UpdateSecurityCacheCollections(cacheDataManager, groupSiteKeys, roleSiteKeys), e =>
                        {
                            ExceptionHelper.LogException(logger, e, "Cannot update security cache collections");
                            if (e is CommunicationException)
                            {
                                throw e;
                            }
                            LogUtils.LogEvent(healthDataProvider, EventsHelper.CannotUpdateSecurityCacheEvent(e.Message));
                        }, ExceptionHelper.OperationCanceledExceptionType);
                    }
                }
            }

            // Flush caches, so changes are available for next tasks
            FlushAuditConfiguration();
            // These flushes sit outside the using block, so an exception surfacing from EndInvoke
            // or reconciliation skips both of them.
            FlushSecurityCaches();

            logger.Info("- Finished collecting events -");
        }

        /// <summary>
        /// Runs on a worker thread, once per site. Within a site, security, view and audit filters
        /// run in that order, and retention runs only when every step reported success.
        /// </summary>
        private void StoreDataForSite(SiteFilters filters, AuditStorageManager auditStorageManager, SecurityStorageManager securityStorageManager, ViewEventStorageManager viewEventStorageManager, ICreationPolicy<ICreationPolicy<CustomResourceWrapper<ISharePointDataService>>> consoleSiteCollectionFactory, IDictionary<SiteKey, SiteAuditItem> auditedSiteCollections, TimeSpan retentioPeriod, ref bool securityStorageUpdated)
        {
            // Starts empty so both catch blocks can still log if reading the site key itself
            // fails.
            string siteId = string.Empty;
            try
            {
                // Set by any storage manager that logged a change; when true, the audit
                // configuration is refreshed once after all of this site's filters.
                var changesLogged = false;
                siteId = filters.SiteKey.Id.ToString();

                logger.Info($"[{siteId}] Starting collecting events for site");

                var isSuccess = true;
                foreach (var securityFilter in filters.SecurityFilters)
                {
                    // Writes the shared flag, so one failed security filter clears it for the rest
                    // of the pass and blocks cache reconciliation.
                    securityStorageUpdated &= ActionHelper.ExecuteNoThrowFunction(() => securityStorageManager.StoreEvents(securityFilter, ref changesLogged), ex =>
                    {
                        ExceptionHelper.LogException(logger, ex, "Cannot get security events");
                        if (ex is CommunicationException)
                        {
                            throw ex;
                        }
                        LogUtils.LogEvent(healthDataProvider, EventsHelper.GetCollectSecurityEventsUnexpectedError(ex.Message));
                    },
                    false, ExceptionHelper.OperationCanceledExceptionType);

                    // Because the shared flag is only ever cleared, isSuccess here also reflects
                    // security failures from sites that ran earlier in the pass.
                    isSuccess &= securityStorageUpdated;
                    logger.Debug($"[{siteId}] IsSuccess={isSuccess}");
                }
                foreach (var viewFilter in filters.ViewFilters)
                {
                    isSuccess &= ActionHelper.ExecuteNoThrowFunction(() => viewEventStorageManager.StoreEvents(viewFilter, ref changesLogged), ex =>
                    {
                        ExceptionHelper.LogException(logger, ex, "Cannot get view events");
                        if (ex is CommunicationException)
                        {
                            throw ex;
                        }
                        LogUtils.LogEvent(healthDataProvider, EventsHelper.GetCollectViewEventsUnexpectedError(ex.Message));
                    },
                    false, ExceptionHelper.OperationCanceledExceptionType);

                    logger.Debug($"[{siteId}] IsSuccess={isSuccess}");
                }
                foreach (var auditFilter in filters.AuditFilters)
                {
                    isSuccess &= ActionHelper.ExecuteNoThrowFunction(() => auditStorageManager.StoreEvents(auditFilter, ref changesLogged), ex =>
                    {
                        ExceptionHelper.LogException(logger, ex, "Cannot get audit events");
                        if (ex is CommunicationException)
                        {
                            throw ex;
                        }
                        LogUtils.LogEvent(healthDataProvider, EventsHelper.GetCollectContentEventsUnexpectedError(ex.Message));
                    },
                    false, ExceptionHelper.OperationCanceledExceptionType);

                    logger.Debug($"[{siteId}] IsSuccess={isSuccess}");
                }

                // Retention needs both full success and an audit item for the site; a site missing
                // from auditedSiteCollections is never pruned.
                if (isSuccess && auditedSiteCollections.TryGetValue(filters.SiteKey, out var auditItem))
                {
                    // The outer wrapper passes HandleRethentionException a second time, around
                    // RetentionSharePointEventsNoThrow, which already wraps the deletion with the
                    // same handler.
                    ActionHelper.ExecuteNoThrowAction(() => RetentionSharePointEventsNoThrow(filters.SiteKey, auditItem, retentioPeriod), ex => HandleRethentionException(filters.SiteKey, ex), ExceptionHelper.OperationCanceledExceptionType);
                    logger.Debug($"[{siteId}] Retention");
                }

                if (changesLogged)
                {
                    RefreshAuditConfiguration();
                }
                logger.Info($"[{siteId}] Finished collecting events for site");
            }
            catch (OperationCanceledException)
            {
                logger.Info($"[{siteId}] Canceling : Waiting for site collection");
                return;
            }
            catch (Exception ex)
            {
                logger.Error($"[{siteId}] ERROR: " + ex);
                HandleUnexpectedException(ex);
            }
        }

        /// <summary>
        /// Builds a membership provider factory from the current configuration and passes it to the
        /// archive helper, which handles its own failures.
        /// </summary>
        private void StoreAllMemberships(bool collectGroupMemberships)
        {
            var mailProviderFactory = AuditArchiveHelper.GetMembershipProviderFactory(serviceProvider, consoleConfiguration, configuration, healthDataProvider, collectGroupMemberships);
            AuditArchiveHelper.MoveNoThrowException(auditArchiveManager, mailProviderFactory, healthDataProvider, cancellationToken);
        }

        private void RefreshAuditConfiguration()
        {
            // Applies AuditConfigurationUpdateHandler while holding the configuration lock; worker
            // threads call this, so the lock serializes them.
            configuration.ExecuteWithLock<AuditConfiguration>(AuditConfigurationUpdateHandler);
        }

        private void FlushAuditConfiguration()
        {
            // Called once, after all site workers have ended, so changes recorded during the pass
            // are saved for later tasks.
            configuration.ExecuteWithLock(UpdateAuditConfiguration);
        }

        /// <summary>
        /// Flushes roles first, then groups; both run after reconciliation, whether or not it took
        /// place.
        /// </summary>
        private void FlushSecurityCaches()
        {
            cacheDataManager.GetRoles().Flush();
            cacheDataManager.GetGroups().Flush();
        }

        #region Helper methods

        /// <summary>
        /// Copies the keys while holding the collection's own lock, so the set is a stable snapshot
        /// even if the collection changes later.
        /// </summary>
        private static HashSet<SiteKey> CollectGroupsCollection<TValueId, T>(IPersistentKeyedValueCollection<SiteKey, TValueId, T> dataCollection)
            => dataCollection.ExecuteWithLock(() => dataCollection.Keys).ToHashSet();

        /// <summary>
        /// Takes the two key snapshots from before site processing. A cloned monitored
        /// configuration with a farm triggers reconciliation; with no farm, both caches are cleared
        /// and saved.
        /// </summary>
        private void UpdateSecurityCacheCollections(ICacheDataManager cacheDataManager, HashSet<SiteKey> groupSiteKeys, HashSet<SiteKey> roleSiteKeys)
        {
            logger.Debug("Starting checking of security cache collections");
            // Clones under the lock, so later reads of the farm and its sites do not need the
            // configuration lock.
            var monitoredConfiguration = configuration.ExecuteWithLock(() => configuration.AuditConfiguration.MonitoredConfiguration.Clone());
            if (monitoredConfiguration.Farm != null)
            {
                var siteKeysForCheck = monitoredConfiguration.Farm.ToList().Sites.Keys.ToHashSet();
                // A single data service handle serves both the group and role loads for every
                // site.
                using (var sp = serviceProvider.GetDataService())
                {
                    UpdateSecurityCacheCollection<SharePointGroup, string>(siteKeysForCheck, groupSiteKeys,
                        cacheDataManager.GetGroups(),
                        siteKey => GetGroupsFromCredentials(siteKey, sp.Get()),
                        cacheDataManager.GetGroupsCollectionName());
                    UpdateSecurityCacheCollection<SharePointRole, long>(siteKeysForCheck, roleSiteKeys,
                        cacheDataManager.GetRoles(),
                        siteKey => GetRolesFromCredentials(siteKey, sp.Get()),
                        cacheDataManager.GetRolesCollectionName());
                }
            }
            else
            {
                FlushSecurityCacheCollection(cacheDataManager.GetGroups(),
                    cacheDataManager.GetGroupsCollectionName(), healthDataProvider);
                FlushSecurityCacheCollection(cacheDataManager.GetRoles(),
                    cacheDataManager.GetRolesCollectionName(), healthDataProvider);
            }

        }

        /// <summary>
        /// Empties the whole collection and saves it while holding its lock, so no reader sees a
        /// cleared collection before it is saved.
        /// </summary>
        private static void FlushSecurityCacheCollection<T, TValueId>(IPersistentKeyedValueCollection<SiteKey, TValueId, T> dataCollection, string name, IDataSetWriter<LogEventInfo> healthDataProvider)
        {
            using (new AutoLock(dataCollection))
            {
                dataCollection.Clear();
                dataCollection.TrySave(healthDataProvider, name);
            }

        }

        /// <summary>
        /// Example: monitored sites {A, B, C}, start snapshot {A, D}: B and C are loaded and added,
        /// D is removed as no longer monitored, and the collection is saved once. The result is the
        /// save outcome, or true when nothing changed.
        /// </summary>
        private bool UpdateSecurityCacheCollection<T, TValueId>(HashSet<SiteKey> siteKeysForCheck, HashSet<SiteKey> siteKeysForClearOutgrouped, IPersistentKeyedValueCollection<SiteKey, TValueId, T> dataCollection, Func<SiteKey, ICollection<T>> loadValues, string name)
        {
            var changed = false;
            using (new AutoLock(dataCollection))
            {
                siteKeysForCheck.ForEach(siteKey =>
                {
                    // Checked before each site load, so cancellation stops reconciliation between
                    // sites and leaves the collection unsaved.
                    cancellationToken.ThrowIfCancellationRequested();

                    if (!siteKeysForClearOutgrouped.Contains(siteKey))
                    {
                        var data = loadValues(siteKey);
                        // Null comes from a failed SharePoint call; that site is skipped and left
                        // for a later pass.
                        if (data != null)
                        {
                            dataCollection.Add(siteKey, data);
                            changed = true;
                        }
                    }
                });

                // Materialized into a set before removal, so the collection is not modified while
                // its keys are enumerated.
                var outgroupedKeys = dataCollection.Keys
                    .Where(k => !siteKeysForCheck.Contains(k))
                    .ToHashSet();
                outgroupedKeys.ForEach(siteKey =>
                {
                    dataCollection.Remove(siteKey);
                });
                changed |= outgroupedKeys.Count > 0;

                var success = true;
                if (changed)
                {
                    success = dataCollection.TrySave(healthDataProvider, name);
                }

                return success;
            }
        }

        /// <summary>
        /// Only a CommunicationException is turned into null plus a log entry and health event;
        /// other exceptions reach the caller.
        /// </summary>
        private ICollection<SharePointGroup> GetGroupsFromCredentials(SiteKey siteKey, ISharePointDataService sp)
        {
            try
            {
                return sp.GetGroups(siteKey);
            }
            catch (CommunicationException e)
            {
                logger.Error(
                    $"Cannot obtain information about SharePoint groups for the WebApp with Id={siteKey.Id}", e);
                LogUtils.LogEvent(healthDataProvider,
                    EventsHelper.CannotGetSharePointGroupsEvent(siteKey, e.Message));
                return null;
            }
        }

        /// <summary>
        /// Same contract as GetGroupsFromCredentials: null after a CommunicationException, other
        /// exceptions propagate.
        /// </summary>
        private ICollection<SharePointRole> GetRolesFromCredentials(SiteKey siteKey, ISharePointDataService sp)
        {
            try
            {
                return sp.GetRoles(siteKey);
            }
            catch (CommunicationException e)
            {
                logger.Error(
                    $"Cannot obtain information about SharePoint roles for the WebApp with Id={siteKey.Id}", e);
                LogUtils.LogEvent(healthDataProvider,
                    EventsHelper.CannotGetSharePointRolesEvent(siteKey, e.Message));
                return null;
            }
        }

        /// <summary>
        /// Builds the repository snapshot with a fresh data service; non-communication failures
        /// become a health event and never stop the task.
        /// </summary>
        private void CreateSnapshot()
        {
            ActionHelper.ExecuteNoThrowAction(() =>
            {
                using (var consoleSiteCollectionFactory = GetSharePointServiceProvider().GetDataService())
                {
                    var builder = new RepositoryReportBuilder(consoleConfiguration, healthDataProvider, cancellationToken, storageLockPolicy, new LogEventFactory());
                    builder.CreateSnapshot(consoleSiteCollectionFactory.Get(), false);
                }
            }, e =>
            {
                ExceptionHelper.LogException(logger, e, "Cannot create snapshot");
                if (e is CommunicationException)
                {
                    throw e;
                }
                LogUtils.LogEvent(healthDataProvider, EventsHelper.CannotCollectSnapshotEvent(e.Message));
            }, ExceptionHelper.OperationCanceledExceptionType);
        }

        private ISharePointServiceProvider GetSharePointServiceProvider()
        {
            return ServiceHelper.GetSharePointServiceProvider(configuration);
        }

        private ICreationPolicy<ICreationPolicy<CustomResourceWrapper<ISharePointDataService>>> GetSharePointServiceProviderFactory()
        {
            return ServiceHelper.GetSharePointServiceProviderFactory(configuration);
        }

        /// <summary>
        /// Wraps deletion so errors for one site are logged against that site key instead of ending
        /// the worker.
        /// </summary>
        private void RetentionSharePointEventsNoThrow(SiteKey siteKey, SiteAuditItem item, TimeSpan retentionPeriod)
        {
            ActionHelper.ExecuteNoThrowAction(() => RetentionSharePointEvents(siteKey, item, retentionPeriod), ex => HandleRethentionException(siteKey, ex));
        }

        /// <summary>
        /// Deletes a site's SharePoint events older than the retention window, counted back from
        /// its newest stored event of any kind.
        /// </summary>
        private void RetentionSharePointEvents(SiteKey siteKey, SiteAuditItem item, TimeSpan retentionPeriod)
        {
            using (var sp = GetSharePointServiceProvider().GetDataService())
            {
                var lastEventTime = GetLastTime(item);
                // Example: with a newest event at 10:00 UTC on a given day and a 30-day period,
                // events before 10:00 UTC thirty days earlier are deleted.
                var boundaryTime = lastEventTime.Subtract(retentionPeriod);

                logger.InfoFormat(CultureInfo.InvariantCulture, "[{0}] Trying to delete SharePoint events before {1} and later...", siteKey.Id, boundaryTime.ToUniversalTime().ToString(CultureInfo.InvariantCulture));
                var cnt = sp.Get().DeleteEvents(siteKey, boundaryTime);
                logger.InfoFormat(CultureInfo.InvariantCulture, "[{0}] {1} SharePoint events were deleted", siteKey.Id, cnt);
            }
        }

        /// <summary>
        /// Converts all three last-event times to UTC before taking the maximum, so values stored
        /// in different kinds compare correctly.
        /// </summary>
        private static DateTime GetLastTime(SiteAuditItem item)
        {
            var auditTime = item.LastAuditEventTime;
            return TimeUtils.Max(TimeUtils.Max(auditTime.ToUniversalTime(), item.LastSecurityEventTime.ToUniversalTime()), item.LastViewEventTime.ToUniversalTime());
        }

        /// <summary>
        /// Used by the per-site catch: a CommunicationException goes up to the caller, anything
        /// else becomes a health event.
        /// </summary>
        private void HandleUnexpectedException(Exception ex)
        {
            ExceptionHelper.LogException(logger, ex, "Collecting events failed");
            if (ex is CommunicationException)
            {
                throw ex;
            }
            LogUtils.LogEvent(healthDataProvider, EventsHelper.GetUnexpectedError(ex.Message));
        }

        /// <summary>
        /// Logged and reported per site key; a CommunicationException is rethrown like in the other
        /// handlers.
        /// </summary>
        private void HandleRethentionException(SiteKey siteKey, Exception ex)
        {
            ExceptionHelper.LogException(logger, ex, "Cannot delete outdated SharePoint security events");
            if (ex is CommunicationException)
            {
                throw ex;
            }
            LogUtils.LogEvent(healthDataProvider, EventsHelper.CannotDeleteSharePointEvents(siteKey, ex.Message));
        }

        /// <summary>
        /// Reads the current audit configuration, assigns that same instance back through the
        /// property setter, and returns it; callers invoke this under the configuration lock.
        /// </summary>
        private AuditConfiguration AuditConfigurationUpdateHandler()
        {
            var prevCfg = configuration.AuditConfiguration;
            configuration.AuditConfiguration = prevCfg;
            return prevCfg;
        }

        /// <summary>
        /// Runs under the lock taken by FlushAuditConfiguration, which calls it only after all site
        /// workers have finished.
        /// </summary>
        private void UpdateAuditConfiguration()
        {
            configuration.FlushAuditConfiguration();
        }

        #endregion
    }
}

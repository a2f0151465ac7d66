/*
 * Builds the audit configuration that should be in effect, checks it against the stored
 * configuration and against each site collection's live SharePoint settings, and pushes it through
 * a configuration service when needed. Synchronize clones the stored AuditConfiguration and
 * derives a "pure" copy whose farm tree is rebuilt from the selected items, the common flags and
 * the exclusion lists by several tree builders. A chain of change and error checks then decides
 * whether the pure copy is sent. After a send, site collections that left the farm tree lose their
 * view event cache. In these methods, every read of the shared managed-object configuration
 * happens inside ExecuteWithLock, and the cancellation token is checked between the costly steps.
 */
using Common.Logging;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core.Configurations;
using Ellavan.Spa.Common.Core.Logging;
using Ellavan.Spa.Common.Data;
using Ellavan.Spa.Common.Services;
using Ellavan.Spa.Core.Audit;
using Ellavan.Spa.Core.Configurations;
using Ellavan.Spa.Core.Logging;
using Ellavan.Spa.Core.Services;
using Ellavan.Spa.Services.Interfaces;
using Ellavan.SharePoint.Audit.Services.Interfaces;
using Ellavan.SharePoint.Audit.Services.Interfaces.Omits;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.ServiceModel;
using System.Text;
using AuditConfiguration = Ellavan.Spa.Services.Interfaces.AuditConfiguration;
using IConfigurationService = Ellavan.Spa.Services.Interfaces.IConfigurationService;
using SecurityOperations = Ellavan.Spa.Services.Interfaces.SecurityOperations;

// ReSharper disable RedundantNameQualifier

namespace Ellavan.Spa.Services.SpaService
{
    /// <summary>
    /// Implements IConfigurationSynchronizer. The two boolean properties must be set before
    /// Synchronize is called, because they steer whether the configuration is sent and how it is
    /// sent.
    /// </summary>
    internal class ConfigurationSynchronizer : IConfigurationSynchronizer
    {
        #region Constants

        // ReSharper disable once InconsistentNaming
        private readonly static ILog s_logger = LogManager.GetCurrentClassLogger();

        #endregion

        #region Private Fields

        /// <summary>
        /// When true, Synchronize sends the configuration only if one of its checks fires. When
        /// false, which is the constructor default, every call sends it.
        /// </summary>
        private bool m_synchronizeOnlyWhenChanged;
        /// <summary>
        /// Passed unchanged as the second argument of SetAuditConfiguration. The constructor sets
        /// it to false.
        /// </summary>
        private bool m_forceUpdateConfiguration;
        /// <summary>
        /// Shared, lock-guarded source of the stored audit configuration, the common settings, the
        /// selected items and the exclusion lists.
        /// </summary>
        private readonly IManagedObjectConfiguration m_managedObjectConfiguration;
        /// <summary>
        /// Used both directly and as the creation policy for data-service wrappers that the tree
        /// builders and the per-site checks open and dispose.
        /// </summary>
        private readonly ISharePointServiceProvider m_sharePointServiceProvider;
        private readonly ICacheDataManager m_cacheDataManager;
        private readonly IDataSetWriter<LogEventInfo> m_logEventWriter;
        /// <summary>
        /// Produces disposable configuration-service wrappers for UpdateSPAConfiguration. The short
        /// constructor supplies the nested ConfigurationServicePolicy here.
        /// </summary>
        private readonly ICreationPolicy<CustomResourceWrapper<IConfigurationService>> m_configurationServiceCreationPolicy;
        /// <summary>
        /// Checked in Synchronize and once per checked site, so a cancellation stops the work by
        /// throwing out of Synchronize.
        /// </summary>
        private readonly CancellationToken m_cancellationToken;

        #endregion

        /// <summary>
        /// The configuration task's form: the SPA configuration is set through this host's own
        /// ConfigurationService over the farm's SharePoint configuration service.
        /// </summary>
        public ConfigurationSynchronizer(
            IManagedObjectConfiguration managedObjectConfiguration,
            ISharePointServiceProvider sharePointServiceProvider,
            ICacheDataManager cacheDataManager, IDataSetWriter<LogEventInfo> logEventWriter,
            CancellationToken cancellationToken)
            : this(managedObjectConfiguration, sharePointServiceProvider,
                new ConfigurationServicePolicy(sharePointServiceProvider, managedObjectConfiguration, logEventWriter),
                cacheDataManager, logEventWriter, cancellationToken)
        {
        }

        /// <summary>
        /// Lets the caller supply the configuration-service policy instead of the nested one, which
        /// is useful when the send step has to be replaced.
        /// </summary>
        public ConfigurationSynchronizer(
            IManagedObjectConfiguration managedObjectConfiguration,
            ISharePointServiceProvider sharePointServiceProvider,
            ICreationPolicy<CustomResourceWrapper<IConfigurationService>> configurationServiceCreationPolicy,
            ICacheDataManager cacheDataManager, IDataSetWriter<LogEventInfo> logEventWriter,
            CancellationToken cancellationToken)
        {
            m_managedObjectConfiguration = managedObjectConfiguration;
            m_sharePointServiceProvider = sharePointServiceProvider;
            m_configurationServiceCreationPolicy = configurationServiceCreationPolicy;
            m_cacheDataManager = cacheDataManager;
            m_logEventWriter = logEventWriter;
            m_cancellationToken = cancellationToken;
            SynchronizeOnlyWhenChanged = false;
            ForceUpdateConfiguration = false;
        }

        public bool SynchronizeOnlyWhenChanged
        {
            get { return m_synchronizeOnlyWhenChanged; }
            set { m_synchronizeOnlyWhenChanged = value; }
        }

        public bool ForceUpdateConfiguration
        {
            get { return m_forceUpdateConfiguration; }
            set { m_forceUpdateConfiguration = value; }
        }

        public void Synchronize()
        {
            s_logger.Debug("Start synchronize configuration");

            // The stored configuration is cloned while the lock is held, so every later comparison
            // works on one snapshot rather than on the live shared object.
            var mngObjectConfig = m_managedObjectConfiguration.ExecuteWithLock(() => m_managedObjectConfiguration.AuditConfiguration.Clone());
            // A second clone whose farm is replaced or merged with the freshly built tree. The
            // send step sends this copy and never sends mngObjectConfig.
            var pureConfig = CreatePureStructure(mngObjectConfig);

            m_cancellationToken.ThrowIfCancellationRequested();

            // Both common values are read in one locked call, so they come from the same state of
            // the shared configuration.
            var commonConfiguration = m_managedObjectConfiguration.ExecuteWithLock(() =>
                new
                {
                    AutomaticAuditConfiguration = m_managedObjectConfiguration.CommonConfiguration.AutomaticAuditConfiguration,
                    m_managedObjectConfiguration.CommonConfiguration.DefaultSiteCollectionLogRetention
                });

            // MonitoredConfigurationEquals is evaluated before the && check, so its per-site
            // SharePoint queries and warning events run on every call, even when automatic audit
            // is off. The flag becomes true only when some site check fails and automatic audit is
            // on. With AutomaticAuditConfiguration false, the flag stays false whatever the sites
            // report.
            bool automaticAuditConfigurationChanged = !MonitoredConfigurationEquals(pureConfig.MonitoredConfiguration,
                mngObjectConfig.MonitoredConfiguration, commonConfiguration.AutomaticAuditConfiguration,
                m_sharePointServiceProvider, commonConfiguration.DefaultSiteCollectionLogRetention) &&
                commonConfiguration.AutomaticAuditConfiguration;


            // Because && binds tighter than ||, the last two terms form one condition: the stored
            // and pure configurations differ and no stored item is in ViewSnapshotError. The chain
            // short-circuits. If SynchronizeOnlyWhenChanged is false, no later check runs.
            // IsNeedUpdateWebAppProxyList, which opens a service connection, runs only when every
            // earlier term is false.
            if (!SynchronizeOnlyWhenChanged ||
                automaticAuditConfigurationChanged ||
                HasManagedErrors(mngObjectConfig.MonitoredConfiguration) ||
                HasManagedErrorsAudited(mngObjectConfig.MonitoredConfiguration) ||
                IsNeedUpdateWebAppProxyList(pureConfig, m_sharePointServiceProvider) ||
                !ConfigurationIsEquals(mngObjectConfig, pureConfig) &&
                !HasManagedErrorsViewAudited(mngObjectConfig.MonitoredConfiguration))
            {
                s_logger.Debug("Synchronizing configuration.");
                m_cancellationToken.ThrowIfCancellationRequested();
                // The cache is cleared only after this call returns. If sending throws, no view
                // cache is deleted in that run.
                UpdateSPAConfiguration(pureConfig);
                ClearViewEventCache(mngObjectConfig, pureConfig);
            }
        }

        /// <summary>
        /// Deletes the view event cache of every site key that is in the stored farm but not in the
        /// pure farm. For example, stored {A, B} and pure {B, C} leave {A}, so only A's cache is
        /// deleted and C is ignored.
        /// </summary>
        private void ClearViewEventCache(AuditConfiguration mngObjectConfig, AuditConfiguration pureConfig)
        {
            //Delete data of View Cache when WebSite is removed from audited items
            var pureSiteKeys = CreateSiteKeySet(pureConfig.MonitoredConfiguration.Farm);
            var mngSiteKeys = CreateSiteKeySet(mngObjectConfig.MonitoredConfiguration.Farm);
            // ExceptWith shrinks mngSiteKeys in place, leaving only the keys that are absent from
            // the pure configuration.
            mngSiteKeys.ExceptWith(pureSiteKeys);
            if (mngSiteKeys.Any())
            {
                DeleteViewEventCache(mngSiteKeys);
            }
        }

        /// <summary>
        /// A null farm gives an empty set. If the pure farm is null, every stored site is selected
        /// for deletion. If the stored farm is null, nothing is. Each key combines the site id with
        /// its web app id.
        /// </summary>
        private static HashSet<SiteKey> CreateSiteKeySet(FarmAuditItem farmAuditItem)
        {
            return farmAuditItem == null
                ? new HashSet<SiteKey>()
                : farmAuditItem.WebApps
                    .SelectMany(a => a.Sites.Select(s => new SiteKey(s.Id, a.Id)))
                    .ToHashSet();
        }

        /// <summary>
        /// The cache manager lock is held across all deletions. The finally block releases it even
        /// if DeleteCache throws, in which case the remaining keys are not deleted.
        /// </summary>
        private void DeleteViewEventCache(IEnumerable<SiteKey> snapshotData)
        {
            var cacheManager = m_cacheDataManager.GetViewEventCacheManager();
            cacheManager.Lock();
            try
            {
                snapshotData.ForEach(key =>
                {
                    s_logger.InfoFormat(CultureInfo.InvariantCulture, "Deleting view event cache for site collection {0}", key.Id);
                    cacheManager.DeleteCache(key);
                });
            }
            finally
            {
                cacheManager.Unlock();
            }
        }

        private AuditConfiguration CreatePureStructure(ICloneable<AuditConfiguration> config)
        {
            // Works on a clone, so the caller's snapshot keeps the stored farm for the later
            // comparisons.
            var pureConfiguration = config.Clone();

            var settingFarmAuditItem = GetDefinedSettingsFarmAuditItem();
            // A null tree means there are no settings-derived items, so the pure copy keeps the
            // stored farm unchanged.
            if (settingFarmAuditItem != null)
            {
                pureConfiguration.MonitoredConfiguration.Farm = UpdateFarmItem(settingFarmAuditItem,
                    pureConfiguration.MonitoredConfiguration.Farm);
            }

            return pureConfiguration;
        }

        /// <summary>
        /// Return monitored structure without managed or monitored item
        /// </summary>
        private FarmAuditItem GetDefinedSettingsFarmAuditItem()
        {
            // The selected items and a new CommonConfiguration built from the shared one are taken
            // in one locked call. The rest of the method reads only this local result.
            var settings = m_managedObjectConfiguration.ExecuteWithLock(() =>
            {
                var selectedItems = m_managedObjectConfiguration.SelectedAuditItems.Items.Select(s => s.Clone());
                var commonCfg = new CommonConfiguration(m_managedObjectConfiguration.CommonConfiguration);
                return new
                {
                    CommonConfiguration = commonCfg,
                    AuditItems = selectedItems,
                };
            });

            // One factory, stamped with one creation time, serves all the event-audit trees. The
            // view tree gets its own factory further below.
            var factory = CreateDefaultFactory(settings.CommonConfiguration);

            // With content, security and view auditing all off, only the central-administration
            // tree is returned, and the selected items are ignored.
            if (!settings.CommonConfiguration.AuditContentEvents &&
                !settings.CommonConfiguration.AuditSecurityEvents &&
                !settings.CommonConfiguration.ViewConfiguration.Enabled)
            {
                return CreateAllItemWithoutEvents(m_sharePointServiceProvider, factory);
            }

            FarmAuditItem farmAuditItem = null;

            bool auditAllFarm = settings.CommonConfiguration.AuditAllFarm;
            bool auditViewAllFarm = settings.CommonConfiguration.AuditViewAllFarm;

            // Either farm-wide flag makes the builder walk the whole farm. The two flags tell it
            // which kinds of audit to apply everywhere.
            if (auditAllFarm || auditViewAllFarm)
            {
                farmAuditItem = CreateCompleteFarmStructure(m_sharePointServiceProvider, factory, auditAllFarm,
                    auditViewAllFarm);
            }

            // Without farm-wide event audit, the tree is the merge of the selected web apps, the
            // selected site collections and the central-administration tree, applied in that order
            // onto whatever the farm-wide step produced. That result may be null when only view
            // audit is farm-wide.
            if (!auditAllFarm)
            {
                // A web application is picked only when its AuditType equals AuditEvents|Omit
                // exactly. A site collection is picked when either of those bits is set, so a site
                // collection marked only AuditEvents is included, while a web app marked that way
                // is not.
                var webAppsToAdd = settings.AuditItems
                    .Where(a => a.ObjectType == SharePointObjectType.WebApplication && a.AuditType == (SharePointAuditType.AuditEvents | SharePointAuditType.Omit))
                    .Select(a => a.Url);

                var siteCollectionUrlsToAdd = settings.AuditItems
                    .Where(
                        a =>
                            a.ObjectType == SharePointObjectType.SiteCollection &&
                            (a.AuditType & (SharePointAuditType.AuditEvents | SharePointAuditType.Omit)) != 0)
                    .Select(a => a.Url);

                var webFarm = CreateWebAppFarmStructure(m_sharePointServiceProvider, factory, webAppsToAdd);
                var siteFarm = CreateSiteFarmStructure(m_sharePointServiceProvider, factory, siteCollectionUrlsToAdd);
                var caFarm = CreateAllItemWithoutEvents(m_sharePointServiceProvider, factory);

                farmAuditItem = AuditConfigurationHelper.Merge(webFarm, farmAuditItem, true);
                farmAuditItem = AuditConfigurationHelper.Merge(siteFarm, farmAuditItem, true);
                farmAuditItem = AuditConfigurationHelper.Merge(caFarm, farmAuditItem, true);
            }

            if (!auditViewAllFarm)
            {
                // Per-site view audit applies only when view auditing is enabled and not
                // farm-wide. It uses web sites that carry the AuditView bit, built with the view
                // factory.
                if (settings.CommonConfiguration.ViewConfiguration.Enabled)
                {
                    var viewFactory = CreateViewFactory(settings.CommonConfiguration);
                    var viewSitesToAdd = settings.AuditItems
                        .Where(a => a.ObjectType == SharePointObjectType.WebSite && (a.AuditType & SharePointAuditType.AuditView) != 0)
                        .Select(a => a.Url);
                    var viewFarm = CreateWebSiteFarmStructure(m_sharePointServiceProvider, viewFactory, viewSitesToAdd);

                    farmAuditItem = AuditConfigurationHelper.Merge(viewFarm, farmAuditItem, true);
                }
            }

            return farmAuditItem;
        }

        /// <summary>
        /// Each Create*Structure method opens a data-service wrapper, runs one builder and disposes
        /// the wrapper through using. Each one also calls GetCustomAuditItems, so the exclusion
        /// list is rebuilt, under the lock, once per tree.
        /// </summary>
        private FarmAuditItem CreateCompleteFarmStructure(ICreationPolicy<CustomResourceWrapper<ISharePointDataService>> creationPolicy,
            IAuditItemFactory factory, bool auditAll, bool auditViewAll)
        {
            using (var service = creationPolicy.Create())
            {
                var builder = new AuditItemTreeFarmBuilder(service.Get(), factory, GetCustomAuditItems(), m_logEventWriter, auditAll, auditViewAll, m_cancellationToken);
                return builder.Build();
            }
        }

        private FarmAuditItem CreateWebAppFarmStructure(ICreationPolicy<CustomResourceWrapper<ISharePointDataService>> creationPolicy,
            IAuditItemFactory factory, IEnumerable<string> webAppUrl)
        {
            using (var service = creationPolicy.Create())
            {
                var builder = new AuditItemTreeWebAppBuilder(service.Get(), factory, webAppUrl, GetCustomAuditItems(), m_logEventWriter, m_cancellationToken);
                return builder.Build();
            }
        }

        private FarmAuditItem CreateSiteFarmStructure(ICreationPolicy<CustomResourceWrapper<ISharePointDataService>> creationPolicy,
            IAuditItemFactory factory, IEnumerable<string> siteUrl)
        {
            using (var service = creationPolicy.Create())
            {
                var builder = new AuditItemTreeSiteBuilder(service.Get(), factory, siteUrl, GetCustomAuditItems(), m_logEventWriter, m_cancellationToken);
                return builder.Build();
            }
        }

        private FarmAuditItem CreateWebSiteFarmStructure(ICreationPolicy<CustomResourceWrapper<ISharePointDataService>> creationPolicy, IAuditItemFactory factory, IEnumerable<string> siteUrl)
        {
            using (var service = creationPolicy.Create())
            {
                var builder = new AuditItemTreeWebSiteBuilder(service.Get(), factory, siteUrl, GetCustomAuditItems(), m_logEventWriter, m_cancellationToken);
                return builder.Build();
            }
        }

        private FarmAuditItem CreateAllItemWithoutEvents(ICreationPolicy<CustomResourceWrapper<ISharePointDataService>> creationPolicy,
            IAuditItemFactory factory)
        {
            using (var service = creationPolicy.Create())
            {
                var builder = new AuditItemTreeCentralAdminBuilder(service.Get(), factory, m_logEventWriter, m_cancellationToken);
                return builder.Build();
            }
        }

        /// <summary>
        /// When a stored farm exists, every item in it is first set to Pending, except items in
        /// ViewSnapshotError, which keep that state. The new tree is then merged in with
        /// CustomPropertyMerger. This changes existingFarm in place, and the caller passes the pure
        /// clone's farm as existingFarm. With no stored farm, the result is a clone of the new
        /// tree, or null.
        /// </summary>
        private static FarmAuditItem UpdateFarmItem(FarmAuditItem newFarm, FarmAuditItem existingFarm)
        {
            FarmAuditItem updatedFarm;
            if (existingFarm != null)
            {
                existingFarm.UpdateAuditItems(a =>
                {
                    if (a.Status.State != AuditItemState.ViewSnapshotError)
                    {
                        a.Status.State = AuditItemState.Pending;
                    }
                });
                updatedFarm = AuditConfigurationHelper.Merge(newFarm, existingFarm, false,
                    new CustomPropertyMerger());
            }
            else
            {
                updatedFarm = newFarm == null ? null : newFarm.Clone();
            }

            return updatedFarm;
        }

        /// <summary>
        /// Items get the Monitored state and the default site-collection retention. The time
        /// provider is built once from DateTime.Now, so this factory receives a single fixed local
        /// time.
        /// </summary>
        private static AuditItemFactory CreateDefaultFactory(CommonConfiguration commonConfiguration)
        {
            var factory = new AuditItemFactory(AuditItemState.Monitored, commonConfiguration.DefaultSiteCollectionLogRetention, new FixedDateTimeProvider(DateTime.Now));
            if (commonConfiguration.AuditContentEvents || commonConfiguration.AuditSecurityEvents)
            {
                // Content events select the default site operations, and otherwise an empty
                // SiteOperationsModel is used. Security events then set the security mask to 2047
                // or to 0 on top of either choice.
                var siteOperations = commonConfiguration.AuditContentEvents
                    ? AuditItemDefaultOperations.GetDefaultSiteOperations()
                    : new SiteOperationsModel();
                siteOperations.SecurityOperations = commonConfiguration.AuditSecurityEvents
                    ? (SecurityOperations)2047
                    : (SecurityOperations)0;

                factory.SiteDefaultOperations.Assign(siteOperations);
            }

            if (commonConfiguration.ViewConfiguration.Enabled)
            {
                WebOperationsModel webOperationsModel = CreateWebOperationsModel(commonConfiguration);
                factory.WebDefaultOperations.Assign(webOperationsModel);
            }

            // Central-administration site security is set to the same 2047 mask regardless of the
            // flags. The view factory sets it to 0.
            factory.SiteCentralAdministrationSecurity = (SecurityOperations)2047;
            return factory;
        }

        /// <summary>
        /// Starts from the default web operations, turns security operations off and turns view
        /// auditing on. The filter covers this object alone, plus all child objects when
        /// AuditChildWebSites is set.
        /// </summary>
        private static WebOperationsModel CreateWebOperationsModel(CommonConfiguration commonConfiguration)
        {
            var viewFilter = WebLevelViewWebOperationFilters.ThisObject;
            if (commonConfiguration.ViewConfiguration.AuditChildWebSites)
            {
                viewFilter |= WebLevelViewWebOperationFilters.AllChildsObjects;
            }

            var webOperationsModel = AuditItemDefaultOperations.GetDefaultWebOperations();
            webOperationsModel.SecurityOperations = (SecurityOperations)0;
            webOperationsModel.AuditView = new AuditOperationModel<bool, WebLevelViewWebOperationFilters> { Operation = true, OperationFilter = viewFilter };
            return webOperationsModel;
        }

        private static AuditItemFactory CreateViewFactory(CommonConfiguration commonConfiguration)
        {
            // Unlike the default factory, this one is given a DateTimeProvider rather than a fixed
            // time.
            var factory = new AuditItemFactory(AuditItemState.Monitored, commonConfiguration.DefaultSiteCollectionLogRetention,
                new DateTimeProvider());
            if (commonConfiguration.ViewConfiguration.Enabled)
            {
                WebOperationsModel webOperationsModel = CreateWebOperationsModel(commonConfiguration);
                factory.WebDefaultOperations.Assign(webOperationsModel);
            }

            factory.SiteCentralAdministrationSecurity = (SecurityOperations)0;
            return factory;
        }

        private void UpdateSPAConfiguration(AuditConfiguration auditConfiguration)
        {
            // The wrapper from the creation policy is disposed as soon as the single
            // SetAuditConfiguration call returns or throws.
            using (var service = m_configurationServiceCreationPolicy.Create())
            {
                service.Get().SetAuditConfiguration(auditConfiguration, ForceUpdateConfiguration);
            }
        }

        private static bool HasManagedErrors(MonitoredConfiguration config)
        {
            // True when the stored farm exists and IsContainsError reports an error somewhere in
            // its tree.
            return config.Farm != null && config.Farm.IsContainsError();
        }

        private static bool HasManagedErrorsAudited(MonitoredConfiguration config)
        {
            // True when any stored child item is Monitored, Error or Pending. When
            // SynchronizeOnlyWhenChanged is set, one such item is enough to force a send.
            return config.Farm != null &&
                   config.Farm.FindChildIf(item => item.Status.State == AuditItemState.Monitored ||
                                                   item.Status.State == AuditItemState.Error ||
                                                   item.Status.State == AuditItemState.Pending)
                       .Any();
        }

        private static bool HasManagedErrorsViewAudited(MonitoredConfiguration config)
        {
            // A ViewSnapshotError item anywhere in the stored farm blocks only the "configurations
            // differ" term in Synchronize. It does not block the other terms.
            return config.Farm != null &&
                   config.Farm.FindChildIf(item => item.Status.State == AuditItemState.ViewSnapshotError)
                       .Any();
        }


        private static bool IsNeedUpdateWebAppProxyList(AuditConfiguration pureConfig,
            ISharePointServiceProvider sharePointServiceProvider)
        {
            bool needUpdateWebApp = false;
            s_logger.Trace("Check for need update WebApp proxy data");

            using (var configurationService = sharePointServiceProvider.GetConfigurationService())
            {
                // Converts the pure farm into the SharePoint service's own configuration type and
                // compares it with what that service currently returns. Any difference means an
                // update is needed.
                needUpdateWebApp = !CompareConfigs(ConfigurationService.ConvertConfiguration(pureConfig.MonitoredConfiguration.Farm),
                    configurationService.Get().GetAuditConfiguration());
            }

            return needUpdateWebApp;
        }

        private static bool ConfigurationIsEquals(AuditConfiguration config1, AuditConfiguration config2)
        {
            s_logger.Trace("Check -monitored farms is equal");
            // Compares the stored configuration and the pure configuration with
            // AuditConfigurationComparer.
            bool eqal = AuditConfigurationComparer.IsEquals(config1, config2);
            s_logger.Trace(eqal ? "Configurations is equal" : "Configurations is not equal");

            return eqal;
        }

        private bool MonitoredConfigurationEquals(MonitoredConfiguration pureConfig, MonitoredConfiguration mngObjectConfig,
            bool automaticAuditConfiguration, ISharePointServiceProvider sharePointServiceProvider, int defaultRetention)
        {
            // Checks only the pure-farm sites that are New or Monitored and not empty.
            var sitesToCheck = AuditConfigurationExtensions.ToList(pureConfig.Farm).Sites
                .Where(s => (s.Value.Status.State == AuditItemState.New || s.Value.Status.State == AuditItemState.Monitored) &&
                            !s.Value.IsEmpty);

            bool succeeded = true;
            bool warningLogged = false;

            IEnumerable<KeyValuePair<SiteKey, ChangeItem<SiteAuditItem>>> siteChanges;
            // Without automatic audit, each candidate site is paired with itself, so old and new
            // values are identical. With automatic audit, only the sites that are also audited in
            // the stored farm are checked.
            if (!automaticAuditConfiguration)
            {
                siteChanges = sitesToCheck.ToDictionary(s => s.Key,
                    s => new ChangeItem<SiteAuditItem> { OldValue = s.Value, NewValue = s.Value });
            }
            else
            {
                siteChanges = GetAuditedSiteChanges(sitesToCheck, mngObjectConfig);
            }

            // Every site is checked even after a failure, so each mismatch gets its own warning.
            // warningLogged is shared by reference, so the retention event is written at most once
            // per call.
            siteChanges.ForEach(change =>
            {
                m_cancellationToken.ThrowIfCancellationRequested();
                if (!SiteUpdate(change.Key, change.Value, automaticAuditConfiguration, sharePointServiceProvider,
                        defaultRetention, ref warningLogged))
                {
                    succeeded = false;
                }
            });

            return succeeded;
        }

        private static IEnumerable<KeyValuePair<SiteKey, ChangeItem<SiteAuditItem>>> GetAuditedSiteChanges(
            IEnumerable<KeyValuePair<SiteKey, SiteAuditItem>> sites, MonitoredConfiguration mngObjectConfig)
        {
            // Only the stored sites that IsAudited reports as audited become possible old values.
            // They are keyed by SiteKey for lookup.
            var auditedSites = AuditConfigurationExtensions.ToList(mngObjectConfig.Farm).Sites
                .Where(s => s.Value.IsAudited())
                .ToDictionary(s => s.Key, s => s.Value);

            var changes = new Dictionary<SiteKey, ChangeItem<SiteAuditItem>>();
            foreach (var site in sites)
            {
                // A pure site with no audited stored counterpart yields no change and is skipped.
                var oldValue = auditedSites.TryGetValue(site.Key, null);
                if (oldValue != null)
                {
                    changes.Add(site.Key, new ChangeItem<SiteAuditItem> { OldValue = oldValue, NewValue = site.Value });
                }
            }

            return changes;
        }

        private static bool CompareConfigs(Ellavan.SharePoint.Audit.Services.Interfaces.AuditConfiguration expectedConfig,
            Ellavan.SharePoint.Audit.Services.Interfaces.AuditConfiguration actualConfig)
        {
            // Both configurations are serialized to JSON with the same UTF-8 data-contract helper.
            // They count as equal only when the two strings match character for character.
            var helper = new DataContractHelper<Ellavan.SharePoint.Audit.Services.Interfaces.AuditConfiguration>(Encoding.UTF8);
            string expected = helper.SerializeToJson(expectedConfig);
            string actual = helper.SerializeToJson(actualConfig);

            bool equal = string.Equals(expected, actual);
            if (equal)
            {
                s_logger.TraceFormat(CultureInfo.InvariantCulture, "WebApp proxy configuration is up to date: {0}", actual);
            }
            else
            {
                s_logger.TraceFormat(CultureInfo.InvariantCulture, "WebApp proxy configuration differs. Expected: {0}, actual: {1}", expected, actual);
            }

            return equal;
        }

        /// <summary>
        /// Reads the site's live SharePoint configuration and runs up to three checks: retention,
        /// security and view audit. Each failing check clears the result, but the later checks
        /// still run. fullRetentionPeriod receives the automatic-audit flag from the caller and
        /// changes only the wording of the warnings.
        /// </summary>
        private bool SiteUpdate(SiteKey key, ChangeItem<SiteAuditItem> diffItem, bool fullRetentionPeriod,
            ICreationPolicy<CustomResourceWrapper<ISharePointDataService>> creationPolicy, int defaultRetention, ref bool logFlag)
        {
            Exception exception = null;

            bool siteData = true;

            s_logger.DebugFormat(CultureInfo.InvariantCulture, "SiteCollection \"{0}\" is not empty.", key.Id);
            using (var service = creationPolicy.Create())
            {
                try
                {
                    SiteCollectionConfiguration config = service.Get().GetSiteConfiguration(key);


                    // Security is compared only when both the new and the old values have a
                    // non-zero Security. Without automatic audit, old equals new, so this reduces
                    // to the new value being non-zero.
                    bool viewRetPeriodUpdate =
                        diffItem.NewValue.Security != 0 && diffItem.OldValue.Security != 0;

                    // View audit is checked only when both the new and the old site contain at
                    // least one web with AuditView enabled.
                    var anyWebWithView =
                        diffItem.NewValue.Webs.Any(a => a.AuditView.Operation) &&
                        diffItem.OldValue.Webs.Any(a => a.AuditView.Operation);

                    if (!diffItem.NewValue.IsEmpty && !RetentionPeriodEhough(diffItem.NewValue, config))
                    {
                        // The ref flag limits the invalid-trim-period event to the first failing
                        // site in one MonitoredConfigurationEquals pass.
                        if (!logFlag)
                        {
                            LogUtils.LogEvent(m_logEventWriter, EventsHelper.InvalidSharePointLogTrimPeriodEvent(defaultRetention));
                            logFlag = true;
                        }

                        siteData = false;
                    }
                    if (viewRetPeriodUpdate && !CompareSecurity(diffItem.NewValue, config, fullRetentionPeriod))
                    {
                        siteData = false;
                    }
                    if (anyWebWithView && !CompareAuditView(diffItem.NewValue.Id, true, config, fullRetentionPeriod))
                    {
                        siteData = false;
                    }

                }
                catch (FaultException<EllaVan.SharePoint.Audit.Services.Interfaces.ServerRuntimeException> ex)
                {
                    exception = ex;
                }
                catch (FaultException<EllaVan.SharePoint.Audit.Services.Interfaces.FarmNotFoundException> ex)
                {
                    exception = ex;
                }
                catch (FaultException<EllaVan.SharePoint.Audit.Services.Interfaces.WebApplicationNotFoundException> ex)
                {
                    exception = ex;
                }
                catch (FaultException<EllaVan.SharePoint.Audit.Services.Interfaces.SiteNotFoundException> ex)
                {
                    exception = ex;
                }

                // Each of the four caught fault types is logged and recorded as an event for this
                // site, and the site counts as failed. Any other exception propagates out of
                // Synchronize.
                if (exception != null)
                {
                    s_logger.Error(
                        string.Format(CultureInfo.InvariantCulture, "An error occurred while get configuration for site \"{0}\"",
                            key.Id), exception);
                    LogUtils.LogEvent(m_logEventWriter, EventsHelper.CannotGetSharePointSiteConfigurationError(key, exception.Message));
                    siteData = false;
                }
            }

            return siteData;
        }

        private bool CompareSecurity(SharePointAuditItem monitoredItem, SiteCollectionConfiguration siteCollectionConfig, bool fullRetentionPeriod)
        {
            bool result = true;
            // The monitored security value is converted to SharePoint's representation and
            // compared with plain equality. Any differing bit counts as a mismatch.
            var expectedSecurityOperation = AuditOperationConverter.ConvertOperation(monitoredItem.Security);
            result = siteCollectionConfig.SecurityOperations == expectedSecurityOperation;

            if (!result)
            {
                var message = string.Format(CultureInfo.InvariantCulture,
                    "Audit for Security activation in SharePoint does not match expected (actual - {0}, expected - {1}).", monitoredItem.Id, expectedSecurityOperation);
                // fullRetentionPeriod adds text to the warning but does not change the result.
                if (!fullRetentionPeriod)
                {
                    message += " However, audit for this EventLog is disabled in SharePoint, therefore change tracking is not possible.";
                }

                s_logger.Warn(message);
                LogUtils.LogEvent(m_logEventWriter, EventsHelper.InvalidSiteCollectionSecurityConfigurationEvent(monitoredItem.Id));
            }

            return result;
        }

        private bool CompareAuditView(Guid siteId, bool auditView, SiteCollectionConfiguration siteCollectionConfig, bool fullRetentionPeriod)
        {
            var result = true;
            // The caller always passes true here, so the check passes only when SharePoint reports
            // view auditing as enabled for the site collection.
            result = siteCollectionConfig.AuditView == auditView;

            if (!result)
            {
                // ReSharper disable once RedundantStringFormatCall
                string message = string.Format(CultureInfo.InvariantCulture, "Audit View activated in SharePoint for SiteCollection {0} does not match expected (actual - {1}, expected - True).", siteId, auditView);
                if (!fullRetentionPeriod)
                {
                    message += " However, audit for this Event is disabled in SharePoint, therefore change tracking is not possible.";
                }

                s_logger.Warn(message);
                LogUtils.LogEvent(m_logEventWriter, EventsHelper.InvalidSiteCollectionAuditViewConfigurationEvent(siteId));
            }

            return result;
        }

        private static bool RetentionPeriodEhough(SiteAuditItem site, SiteCollectionConfiguration config)
        {
            var result = true;

            // A SharePoint trim period that is not set fails the check.
            if (!config.AuditLogTrimmingRetention.HasValue)
            {
                s_logger.WarnFormat(
                    CultureInfo.InvariantCulture,
                    "Cannot check audit Log trim period for SiteCollection {0}, in SharePoint Audit Log trim is disabled, but in Audit Log Retention settings period = {1} days.",
                    site.Id.ToString(),
                    site.AuditLogTrimmingRetention);
                result = false;
            }
            else if (config.AuditLogTrimmingRetention.Value > site.AuditLogTrimmingRetention ||
                     config.AuditLogTrimmingRetention.Value <= 0)
            {
                s_logger.WarnFormat(
                    CultureInfo.InvariantCulture,
                    "Audit log trim period for site collection {0} ({1} days) does not match expected ({2} days)",
                    site.Id.ToString(),
                    config.AuditLogTrimmingRetention,
                    site.AuditLogTrimmingRetention);
                result = false;
            }

            return result;
        }

        private HashSet<CustomAuditItem> GetCustomAuditItems()
        {
            // Clone data inside lock
            var locked = m_managedObjectConfiguration.ExecuteWithLock(() => new
            {
                ExcludedWebApplications = m_managedObjectConfiguration.ExcludedWebApplications.Clone(CreateStrategy.CreateNoCopy),
                ExcludedSiteCollections = m_managedObjectConfiguration.ExcludedSiteCollections.Clone(CreateStrategy.CreateNoCopy),
                ExcludedViewSiteCollections = m_managedObjectConfiguration.ExcludedViewSiteCollections.Clone(CreateStrategy.CreateNoCopy),
                ExcludedUIOmits = m_managedObjectConfiguration.ExcludedUIOmits.Clone(CreateStrategy.CreateNoCopy)
            });

            // Excluded site collections are keyed by URL with AuditEvents|Omit.
            var result = locked.ExcludedSiteCollections.ToDictionary(u => u, u => SharePointAuditType.AuditEvents | SharePointAuditType.Omit);
            // Only omits with the Change or All action for the localized everyone group are taken,
            // skipping URLs already present. Distinct keeps ToDictionary from meeting a duplicate
            // URL, and the ContainsKey filter keeps AddRange from colliding with existing keys.
            var omitSite = locked.ExcludedUIOmits.Where(u => u.Action == OmitAction.Change || u.Action == OmitAction.All)
                .Where(u => u.WhoOmit == ConstResources.GetEveryoneGroupLocalized() && !result.ContainsKey(u.UrlOmit))
                .Select(u => u.UrlOmit)
                .Distinct().ToDictionary(u => u, u => SharePointAuditType.AuditEvents | SharePointAuditType.Omit);
            result.AddRange(omitSite);

            // For a view-excluded URL, AuditView is ORed onto the existing entry or added as a new
            // entry. A URL excluded both ways ends up with AuditEvents|Omit|AuditView.
            foreach (var viewExcluded in locked.ExcludedViewSiteCollections)
            {
                if (result.ContainsKey(viewExcluded))
                {
                    result[viewExcluded] |= SharePointAuditType.AuditView;
                }
                else
                {
                    result.Add(viewExcluded, SharePointAuditType.AuditView);
                }
            }

            // Read or All omits for the everyone group exclude view audit. The same URLs also
            // become web-site items further below.
            var exceptView = locked.ExcludedUIOmits.Where(u => (u.Action == OmitAction.Read || u.Action == OmitAction.All) && u.WhoOmit == ConstResources.GetEveryoneGroupLocalized())
                .Select(u => u.UrlOmit)
                .ToHashSet();
            foreach (var viewExcluded in exceptView)
            {
                if (result.ContainsKey(viewExcluded))
                {
                    result[viewExcluded] |= SharePointAuditType.AuditView;
                }
                else
                {
                    result.Add(viewExcluded, SharePointAuditType.AuditView);
                }
            }

            // Every accumulated URL becomes a site-collection item carrying the combined audit
            // type.
            var auditItems = result.Select(u => new CustomAuditItem
            {
                ObjectType = SharePointObjectType.SiteCollection,
                Url = u.Key,
                AuditType = u.Value
            }).ToHashSet();
            auditItems.AddRange(
                locked.ExcludedWebApplications.Select(u => new CustomAuditItem
                {
                    ObjectType = SharePointObjectType.WebApplication,
                    Url = u,
                    AuditType = SharePointAuditType.AuditEvents | SharePointAuditType.Omit
                }));
            // Each read-omitted URL is also added as a web-site item. For example, a URL omitted
            // with All for everyone yields a site-collection item with AuditEvents|Omit|AuditView
            // and a separate web-site item with AuditView.
            auditItems.AddRange(exceptView.Select(u => new CustomAuditItem
            {
                ObjectType = SharePointObjectType.WebSite,
                Url = u,
                AuditType = SharePointAuditType.AuditView
            }));

            // The per-item loop runs only when info logging is enabled and the list is not empty.
            if (s_logger.IsInfoEnabled && auditItems.Any())
            {
                s_logger.InfoFormat("Audit item was added to exclusion list {0} item(s)", auditItems.Count);
                foreach (var customAuditItem in auditItems)
                {
                    s_logger.InfoFormat("Url '{0}', Type '{1}', Object '{2}'", customAuditItem.Url, customAuditItem.AuditType, customAuditItem.ObjectType);
                }
            }

            return auditItems;
        }

        /// <summary>
        /// Adapts a SharePoint configuration-service policy into a policy for this host's
        /// configuration service. The short constructor passes the service provider as that inner
        /// policy.
        /// </summary>
        private sealed class ConfigurationServicePolicy : ICreationPolicy<CustomResourceWrapper<IConfigurationService>>
        {
            private readonly ICreationPolicy<CustomResourceWrapper<Ellavan.SharePoint.Audit.Services.Interfaces.IConfigurationService>> m_sharePointConfigurationServicePolicy;
            private readonly IManagedObjectConfiguration m_managedObjectConfiguration;
            private readonly IDataSetWriter<LogEventInfo> m_logEventWriter;

            public ConfigurationServicePolicy(
                ICreationPolicy<CustomResourceWrapper<Ellavan.SharePoint.Audit.Services.Interfaces.IConfigurationService>> sharePointConfigurationServicePolicy,
                IManagedObjectConfiguration managedObjectConfiguration,
                IDataSetWriter<LogEventInfo> logEventWriter)
            {
                m_managedObjectConfiguration = managedObjectConfiguration;
                m_sharePointConfigurationServicePolicy = sharePointConfigurationServicePolicy;
                m_logEventWriter = logEventWriter;
            }

            /// <summary>
            /// Each call opens a new SharePoint configuration-service wrapper and builds a new
            /// ConfigurationService over it. Disposal of the returned wrapper goes through
            /// WcfServiceUtils.DisposeService.
            /// </summary>
            public CustomResourceWrapper<IConfigurationService> Create()
            {
                var sharePointService = m_sharePointConfigurationServicePolicy.Create();
                return WrappersHelper.CreateResourceWrapper<IConfigurationService>(
                    new ConfigurationService(sharePointService, m_managedObjectConfiguration, m_logEventWriter),
                    WcfServiceUtils.DisposeService<IConfigurationService>);
            }
        }
    }
}

/*
 * Collects each site's event filters from the audit, security and view-event storage managers, and
 * lists the site collections that the current configuration audits. GetAllFilters calls the
 * generic FillSiteFilters once for each enabled manager, and all three calls write into one
 * dictionary keyed by SiteKey, so a site's three kinds of filter end up on a single SiteFilters
 * object. GetAuditedSiteCollections reads the configuration under its lock first, then hands the
 * farm to the overload that walks web apps and sites.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Ellavan.SharePoint.Audit.Services.Interfaces;
using Ellavan.Spa.Common;
using Ellavan.Spa.Core.Audit;
using Ellavan.Spa.Core.Configurations;
using Ellavan.Spa.Services.Interfaces;

namespace Ellavan.Spa.Services.SpaService.Tasks.SynchronizationTask
{
    static class SynchronizationTaskHelper
    {
        /// <summary>
        /// A manager that is null or has collection disabled is skipped; if none is enabled the
        /// result is empty. Each lambda appends to its own list on SiteFilters, so the three calls
        /// share dictionary entries but never each other's lists.
        /// </summary>
        public static IDictionary<SiteKey, SiteFilters> GetAllFilters(AuditStorageManager auditStorageManager,
            SecurityStorageManager securityStorageManager, ViewEventStorageManager viewEventStorageManager,
            ICreationPolicy<CustomResourceWrapper<ISharePointDataService>> dataServiceCreationPolicy)
        {
            var siteFilters = new Dictionary<SiteKey, SiteFilters>();

            if (auditStorageManager != null)
                if (auditStorageManager.IsCollectEventEnabled())
                    FillSiteFilters(auditStorageManager,
                        dataServiceCreationPolicy, siteFilters,
                        (filters, auditEventFilters) =>
                        {
                            filters.AuditFilters.AddRange(auditEventFilters);
                        });

            if (securityStorageManager != null && securityStorageManager.IsCollectEventEnabled())
                FillSiteFilters(securityStorageManager,
                    dataServiceCreationPolicy, siteFilters,
                    (filters, auditEventFilters) =>
                    {
                        filters.SecurityFilters.AddRange(auditEventFilters);
                    });

            if (viewEventStorageManager != null && viewEventStorageManager.IsCollectEventEnabled())
                FillSiteFilters(viewEventStorageManager,
                    dataServiceCreationPolicy, siteFilters,
                    (filters, viewEventFilters) =>
                    {
                        filters.ViewFilters.AddRange(viewEventFilters);
                    });

            return siteFilters;
        }
		
        public static IDictionary<SiteKey, SiteAuditItem> GetAuditedSiteCollections(
            IManagedObjectConfiguration managedObjectConfigurationStorage)
        {
            // The flag, a new retention object and a clone of the monitored configuration are
            // taken inside ExecuteWithLock, so everything after this works on the snapshot without
            // holding the lock.
            var monitoredConfigurationCopy = managedObjectConfigurationStorage.ExecuteWithLock(() => new
            {
                AutomaticAuditConfiguration = managedObjectConfigurationStorage.CommonConfiguration.AutomaticAuditConfiguration,
                Retention = new SharePointEventRetention(managedObjectConfigurationStorage.CommonConfiguration.SharePointEventRetention),
                MonitoredConfiguration = managedObjectConfigurationStorage.AuditConfiguration.MonitoredConfiguration.Clone()
            });

            IDictionary<SiteKey, SiteAuditItem> monitoredConfiguration = new Dictionary<SiteKey, SiteAuditItem>();

            // Both automatic audit and retention must be on; if either is off, the empty
            // dictionary created above is returned.
            if (monitoredConfigurationCopy.AutomaticAuditConfiguration &&
                monitoredConfigurationCopy.Retention.Enabled)
            {
                monitoredConfiguration =
                    GetAuditedSiteCollections(monitoredConfigurationCopy.MonitoredConfiguration.Farm);
            }

            return monitoredConfiguration;
        }

        /// <summary>
        /// A null farm gives an empty dictionary rather than an exception.
        /// </summary>
        public static IDictionary<SiteKey, SiteAuditItem> GetAuditedSiteCollections(FarmAuditItem farm)
        {
            if (farm == null)
                return new Dictionary<SiteKey, SiteAuditItem>();

            // The key pairs the site id with its web app id. For example, web app W1 with audited
            // site S1 and unaudited site S2 yields one entry, (S1, W1) → S1. ToDictionary throws
            // ArgumentException if two audited sites produce the same key.
            return farm.WebApps.SelectMany(w =>
                        w.Sites.Where(s => s.IsAudited())
                            .Select(site => new KeyValuePair<SiteKey, SiteAuditItem>(new SiteKey(site.Id, w.Id), site)))
                .ToDictionary(x => x.Key, x => x.Value);
        }

        /// <summary>
        /// Fetches the manager's filters, groups them by SiteKey and hands each group to
        /// fillSiteFilters, creating a SiteFilters entry only for sites not yet in the shared
        /// dictionary.
        /// </summary>
        private static void FillSiteFilters<TEvent, TCustomSharePointEvent, TFilter>(
            EventStorageManager<TEvent, TCustomSharePointEvent, TFilter> storageManager,
            ICreationPolicy<CustomResourceWrapper<ISharePointDataService>> dataServiceCreationPolicy,
            IDictionary<SiteKey, SiteFilters> siteFilters,
            Action<SiteFilters, IEnumerable<TFilter>> fillSiteFilters)
            where TEvent : class
            where TCustomSharePointEvent : CustomSharePointEvent
            where TFilter : AuditEventFilter
        {
            IGrouping<SiteKey, TFilter> siteFiltersGroup = null;
            var filters = storageManager.GetFilters(dataServiceCreationPolicy);
            foreach (var groupByKey in filters.GroupBy(x => x.SiteKey))
            {
                siteFiltersGroup = groupByKey;
                // If an earlier call (say for audit filters) already created the entry for site A,
                // security filters for A are appended to that same object instead of replacing it.
                if (siteFilters.ContainsKey(siteFiltersGroup.Key))
                {
                    fillSiteFilters(siteFilters[siteFiltersGroup.Key], siteFiltersGroup);
                    continue;
                }
                var filterItem = new SiteFilters(siteFiltersGroup.Key);
                fillSiteFilters(filterItem, siteFiltersGroup);
                siteFilters.Add(siteFiltersGroup.Key, filterItem);
            }
        }
    }
}

/*
 * Applies or withdraws the auditing described by an AuditConfiguration tree across SharePoint
 * objects. Both public calls go through one routine. It pairs a traversal helper, built over the
 * shared SharePointObjectManager, with a nested visitor created in add or remove mode. The helper
 * walks the configuration and hands each site collection, web and list to the visitor, and
 * outcomes go to the supplied event handler. Adding installs event receivers plus, per site
 * collection, security auditing, log retention and audit view; removing only deletes event
 * receivers, with a recursive predicate marking site collections that hold receiver operations at
 * any depth.
 */
namespace Ellavan.SharePoint.Audit.Configurations
{
    using System;
    using System.Linq;

    using Ellavan.Spa.Common;
    using Ellavan.SharePoint.Audit.Services.Interfaces;
    using EllaVan.SharePoint.Audit.Services.Interfaces;

    internal sealed class ConfigurationManager
        : IConfigurationManager
    {
        /// <summary>
        /// Passed to every traversal helper; the manager holds no other state, so each call builds
        /// a fresh visitor and helper.
        /// </summary>
        private readonly SharePointObjectManager dataManager;

        public ConfigurationManager(SharePointObjectManager dataManager)
        {
            this.dataManager = dataManager;
        }

        public void AddConfiguration(AuditConfiguration configuration, IAuditConfigurationEventHandler handler)
        {
            UpdateConfiguraton(configuration, handler, true);
        }

        public void RemoveConfiguration(AuditConfiguration configuration, IAuditConfigurationEventHandler handler)
        {
            UpdateConfiguraton(configuration, handler, false);
        }

        /// <summary>
        /// Shared body of AddConfiguration and RemoveConfiguration; isAddMode decides what the
        /// visitor does at each object and whether a site-collection predicate is set.
        /// </summary>
        private void UpdateConfiguraton(AuditConfiguration configuration, IAuditConfigurationEventHandler handler, bool isAddMode)
        {
            var itemVisitor = new ItemVisitor(new EventReceiverManager(), handler, isAddMode);

            var traverseHelper = new AuditConfigurationTraverseHelper(this.dataManager);
            // In remove mode the helper receives a predicate that is true only for site
            // collections containing event receiver operations at some level; add mode sets no
            // predicate.
            if (!isAddMode)
            {
                traverseHelper.SiteCollectionPredicate = IsContainsEventRecieverOperation;
            }
            traverseHelper.Traverse(configuration, itemVisitor, handler);
        }

        /// <summary>
        /// True when the site collection, any of its webs, their lists or those lists' items
        /// carries event receiver operations. Each overload recurses one level down, and Any stops
        /// at the first match, so an empty child collection counts as false at that level.
        /// </summary>
        private static bool IsContainsEventRecieverOperation(SiteAuditConfiguration site)
        {
            return
                AuditConfigurationEventHandler.ContainsEventReceiverOperations(site)
                || site.WebConfigurations.Any(IsContainsEventRecieverOperation);
        }

        private static bool IsContainsEventRecieverOperation(WebAuditConfiguration web)
        {
            return
                AuditConfigurationEventHandler.ContainsEventReceiverOperations(web)
                || web.ListConfigurations.Any(IsContainsEventRecieverOperation);
        }

        private static bool IsContainsEventRecieverOperation(ListAuditConfiguration list)
        {
            return
                AuditConfigurationEventHandler.ContainsEventReceiverOperations(list)
                || list.ItemConfigurations.Any(IsContainsEventRecieverOperation);
        }

        private static bool IsContainsEventRecieverOperation(ItemAuditConfiguration item)
        {
            return AuditConfigurationEventHandler.ContainsEventReceiverOperations(item);
        }

        /// <summary>
        /// Does the per-object work during traversal; every Visit overload branches on IsAddMode,
        /// and outcomes are reported through the handler given at construction rather than
        /// returned.
        /// </summary>
        private class ItemVisitor : IConfigurationItemVisitor
        {
            private readonly EventReceiverManager eventReceiverManager;

            private readonly IAuditConfigurationEventHandler eventHandler;

            public ItemVisitor(EventReceiverManager eventReceiverManager, IAuditConfigurationEventHandler eventHandler, bool isAddMode)
            {
                this.eventReceiverManager = eventReceiverManager;
                this.eventHandler = eventHandler;
                IsAddMode = isAddMode;
            }

            public bool IsAddMode { get; set; }

            /// <summary>
            /// In add mode this installs receivers and then the optional site-level settings; in
            /// remove mode it deletes receivers and leaves security, retention and audit view as
            /// they are.
            /// </summary>
            public void Visit(SiteWrapper site, SiteAuditConfiguration configuration)
            {
                if (IsAddMode)
                {
                    this.eventReceiverManager.AddEventReceivers(site, configuration, this.eventHandler);
                    // A null or None value skips the call, so nothing is set or reported for
                    // security.
                    if (configuration.SecurityOperations.HasValue && configuration.SecurityOperations.Value != SecurityOperations.None)
                    {
                        SecurityAuditHelper.SetSecurity(site, configuration.SecurityOperations.Value, this.eventHandler, false);
                    }
                    this.SetAuditLogRetention(site, configuration, false);

                    // Audit view is switched on for the whole site collection if at least one web
                    // configuration has AuditView true; webs with null or false never turn it off
                    // here.
                    if (configuration.WebConfigurations.Any(i => i.AuditView.HasValue && i.AuditView.Value))
                    {
                        AuditViewHelper.SetAuditView(site, true, this.eventHandler, false);
                    }
                }
                else
                {
                    this.eventReceiverManager.DeleteEventReceivers(site, configuration, this.eventHandler);
                }
            }

            /// <summary>
            /// A null AuditLogTrimmingRetention leaves the site's trimming settings untouched and
            /// reports nothing.
            /// </summary>
            private void SetAuditLogRetention(SiteWrapper site, SiteAuditConfiguration configuration, bool force)
            {
                if (configuration.AuditLogTrimmingRetention.HasValue)
                {
                    this.SetAuditLogRetentionCore(site, configuration.AuditLogTrimmingRetention.Value, force);
                }
            }

            /// <summary>
            /// Reports through OnAuditLogRetentionUpdate only when the retention was written or an
            /// exception occurred; in both cases the reported value is the requested number.
            /// </summary>
            private void SetAuditLogRetentionCore(SiteWrapper site, int value, bool force)
            {
                Exception exception = null;
                bool update = false;
                try
                {
                    // Trimming is enabled whenever it is off, but that change alone does not set
                    // update and so is not reported.
                    if (!site.IsTrimLogEnabled)
                    {
                        site.IsTrimLogEnabled = true;
                    }

                    int currentDays = site.AuditLogTrimmingRetention;
                    // Writes only when the current retention is zero or negative, or longer than
                    // requested; an equal or shorter period is kept whatever force is. Example:
                    // current 90, requested 30 sets 30 and reports; current 10 leaves 10; current
                    // 0 sets 30.
                    if (currentDays <= 0 || (currentDays > value && (force || currentDays != value)))
                    {
                        site.AuditLogTrimmingRetention = value;
                        update = true;
                    }
                }
                catch (Exception ex)
                {
                    // Any failure while reading or writing the site is caught and reported with
                    // the exception instead of reaching the traversal.
                    exception = ex;
                    update = true;
                }

                if (update)
                {
                    eventHandler.OnAuditLogRetentionUpdate(site.Key, value, exception);
                }
            }

            /// <summary>
            /// Web and list visits only add or delete event receivers; site-level settings are
            /// handled in the site-collection visit.
            /// </summary>
            public void Visit(WebSiteWrapper webSite, WebAuditConfiguration configuration)
            {
                if (IsAddMode)
                {
                    this.eventReceiverManager.AddEventReceivers(webSite, configuration, this.eventHandler);
                }
                else
                {
                    this.eventReceiverManager.DeleteEventReceivers(webSite, configuration, this.eventHandler);
                }
            }

            public void Visit(ListWrapper list, ListAuditConfiguration configuration)
            {
                if (IsAddMode)
                {
                    this.eventReceiverManager.AddEventReceivers(list, configuration, this.eventHandler);
                }
                else
                {
                    this.eventReceiverManager.DeleteEventReceivers(list, configuration, this.eventHandler);
                }
            }
        }
    }
}

/*
 * Walks an audit configuration, opening the SharePoint site collection, web sites and lists it
 * names and passing each opened object with its configuration to a visitor, parent before
 * children. If an object fails to open, the error goes to the handler and only that branch is
 * skipped, while sibling branches continue. Site and web wrappers and SPWeb objects are disposed
 * when their branch finishes, so a visitor should not keep them past its Visit call.
 */
using System;
using System.Linq;

using Microsoft.SharePoint;

using Ellavan.Spa.Common;
using Ellavan.SharePoint.Audit.Services.Interfaces;

namespace Ellavan.SharePoint.Audit.Configurations
{
    class AuditConfigurationTraverseHelper
    {
        readonly SharePointObjectManager dataManager;

        public AuditConfigurationTraverseHelper(SharePointObjectManager dataManager)
        {
            this.dataManager = dataManager;
        }

        /// <summary>
        /// This filter is optional: when it is set only matching site configurations are traversed,
        /// and when it is null all of them are.
        /// </summary>
        public Func<SiteAuditConfiguration, bool> SiteCollectionPredicate { get; set; }

        public void Traverse(AuditConfiguration configuration, IConfigurationItemVisitor visitor, IObjectErrorHandler handler)
        {
            if (SiteCollectionPredicate != null)
            {
                configuration.SiteConfigurations.Where(SiteCollectionPredicate)
                    .ForEach(i => TraverseSiteConfiguration(i, visitor, handler));
                return;
            }

            configuration.SiteConfigurations.ForEach(i=>TraverseSiteConfiguration(i, visitor, handler));
        }

        private void TraverseSiteConfiguration(SiteAuditConfiguration config, IConfigurationItemVisitor visitor, IObjectErrorHandler handler)
        {
            SPSite rawSite = GetSite(config, handler);
            // A null here means GetSite has already reported the error to the handler.
            if (rawSite == null)
            {
                return;
            }

            using (var site = new SiteWrapper(config.Id, rawSite, true))
            {
                visitor.Visit(site, config);
                config.WebConfigurations.ForEach(i => TraverseWebSiteConfiguration(site, i, visitor, handler));
            }
        }

        private static void TraverseWebSiteConfiguration(SiteWrapper siteWrapper, WebAuditConfiguration config, IConfigurationItemVisitor visitor, IObjectErrorHandler errorHandler)
        {
            // Entries with the AllWebSiteFakeElementId identifier are not opened or visited, and
            // neither are their list configurations.
            if (config.Id == WebSiteConfiguration.AllWebSiteFakeElementId)
            {
                return;
            }

            // GetWebSite returns null on failure, which a using block accepts. Otherwise the SPWeb
            // is disposed after its lists are visited.
            using (SPWeb spWeb = GetWebSite(siteWrapper, config, errorHandler))
            {
                if (spWeb == null)
                {
                    return;
                }

                // Each key carries its parent's key, so a web or list is identified within its
                // site.
                var key = new WebSiteKey(config.Id, siteWrapper.Key);
                using (var web = new WebSiteWrapper(key, spWeb, true))
                {
                    visitor.Visit(web, config);
                    config.ListConfigurations.ForEach(i => TraverseListConfiguration(web, i, visitor, errorHandler));
                }
            }
        }

        private static void TraverseListConfiguration(WebSiteWrapper webWrapper, ListAuditConfiguration config, IConfigurationItemVisitor visitor, IObjectErrorHandler errorHandler)
        {
            SPList spList = GetList(webWrapper, config, false, errorHandler);
            if (spList == null)
            {
                return;
            }

            var key = new ListKey(config.Id, webWrapper.Key);
            // Lists are the deepest level visited, because item configurations are not traversed.
            // The list wrapper is not disposed here.
            var wrapper = new ListWrapper(key,spList);
            
            visitor.Visit(wrapper, config);
        }

        private SPSite GetSite(SiteAuditConfiguration config, IObjectErrorHandler errorHandler)
        {
            try
            {
                // Any exception is reported with the site id and its configuration, and null is
                // returned so traversal moves on.
                return dataManager.GetSiteCollection(config.Id, false);
            }
            catch (Exception e)
            {
                errorHandler.OnObjectError(config.Id, e, config);
            }

            return null;
        }

        private static SPWeb GetWebSite(SiteWrapper siteWrapper, WebAuditConfiguration config, IObjectErrorHandler errorHandler)
        {
            try
            {
                return siteWrapper.GetWebSite(config.Id);
            }
            catch (Exception e)
            {
                // The error key is built the same way as the key used during traversal, so error
                // reports match the keys of visited objects.
                errorHandler.OnObjectError(new WebSiteKey(config.Id, siteWrapper.Key), e, config);
            }

            return null;
        }

        private static SPList GetList(WebSiteWrapper webWrapper, ListAuditConfiguration config, bool includeRootFolder, IObjectErrorHandler errorHandler)
        {
            try
            {
                return webWrapper.GetList(config.Id, includeRootFolder);
            }
            catch (Exception e)
            {
                errorHandler.OnObjectError(new ListKey(config.Id, webWrapper.Key), e, config);
            }

            return null;
        }
    }
}

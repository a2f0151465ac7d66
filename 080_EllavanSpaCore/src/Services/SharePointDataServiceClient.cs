/*
 * Forwards every ISharePointDataService operation to the Channel provided by the ClientBaseEx base
 * class, which is built from the configuration passed to the constructor. Each method passes its
 * arguments on unchanged and returns the channel's result directly. Nothing is cached, validated
 * or converted here. Because there is no try/catch, any exception the channel raises reaches the
 * caller as is.
 */
namespace Ellavan.Spa.Core.Services
{
    using System;
    using System.Collections.Generic;

    using Ellavan.SharePoint.Audit.Services.Interfaces;
    using Ellavan.Spa.Common.Services;

    /// <summary>
    /// The class both inherits the client base and implements the service interface itself. Code
    /// that expects an ISharePointDataService can therefore hold this object while every call still
    /// travels over the base class's Channel.
    /// </summary>
    public class SharePointDataServiceClient : ClientBaseEx<ISharePointDataService>, ISharePointDataService
    {
        /// <summary>
        /// The configuration goes straight to the base constructor, and this class declares no
        /// fields of its own. All channel setup therefore depends on the base class.
        /// </summary>
        public SharePointDataServiceClient(System.Configuration.Configuration configuration)
            : base(configuration)
        {
        }

        public Farm GetFarm()
        {
            return this.Channel.GetFarm();
        }

        public ICollection<WebApplication> GetWebApplications(Guid farmId)
        {
            return this.Channel.GetWebApplications(farmId);
        }

        public ICollection<Site> GetSites(Guid webAppId)
        {
            return this.Channel.GetSites(webAppId);
        }

        public WebSite GetRootWebSite(SiteKey siteKey)
        {
            return this.Channel.GetRootWebSite(siteKey);
        }

        public ICollection<WebSiteConfiguration> GetAllWebSites(SiteKey siteKey)
        {
            return this.Channel.GetAllWebSites(siteKey);
        }

        public ICollection<WebSite> GetChildWebSites(WebSiteKey webSiteKey)
        {
            return this.Channel.GetChildWebSites(webSiteKey);
        }

        /// <summary>
        /// Both filter sets are forwarded as given, including null. This method does not check
        /// whether the include and exclude sets overlap; any such case is left to the channel's
        /// implementation.
        /// </summary>
        public ICollection<List> GetLists(WebSiteKey webSiteKey, HashSet<ListTemplateType> includeFilter, HashSet<ListTemplateType> excludeFilter)
        {
            return this.Channel.GetLists(webSiteKey, includeFilter, excludeFilter);
        }

        /// <summary>
        /// The maxItems value is a uint, so negative sizes cannot be passed in. Zero is not
        /// rejected here and goes to the channel unchanged.
        /// </summary>
        public ListItemCollection GetChildItems(ListKey listKey, uint maxItems)
        {
            return this.Channel.GetChildItems(listKey, maxItems);
        }

        /// <summary>
        /// The lastPageInfo string is neither parsed nor checked here. Whatever value the caller
        /// supplies is sent on unchanged, so its format is defined entirely on the far side of the
        /// channel.
        /// </summary>
        public ListItemCollection GetNextChildItems(ListKey listKey, uint maxItems, string lastPageInfo)
        {
            return this.Channel.GetNextChildItems(listKey, maxItems, lastPageInfo);
        }

        public ListItemCollection GetFolderChildItems(FolderKey folderKey, uint maxItems)
        {
            return this.Channel.GetFolderChildItems(folderKey, maxItems);
        }

        /// <summary>
        /// This is the folder-scoped counterpart of GetNextChildItems. It keys on a FolderKey
        /// instead of a ListKey and likewise passes lastPageInfo through untouched.
        /// </summary>
        public ListItemCollection GetFolderNextChildItems(FolderKey folderKey, uint maxItems, string lastPageInfo)
        {
            return this.Channel.GetFolderNextChildItems(folderKey, maxItems, lastPageInfo);
        }

        public ICollection<BlockedSolution> GetBlockedSolutions(Guid farmId)
        {
            return this.Channel.GetBlockedSolutions(farmId);
        }

        public SecurityEventCollection GetSecurityEvents(SecurityEventFilter filter)
        {
            return this.Channel.GetSecurityEvents(filter);
        }

        /// <summary>
        /// This returns the wrapper itself rather than Channel. Calls made through the returned
        /// interface still pass through these forwarding methods and the base class's channel
        /// handling.
        /// </summary>
        public ISharePointDataService GetInterface()
        {
            return this;
        }

        public HashSet<SharePointGroup> GetGroups(SiteKey siteKey)
        {
            return this.Channel.GetGroups(siteKey);
        }

        public HashSet<SharePointRole> GetRoles(SiteKey siteKey)
        {
            return this.Channel.GetRoles(siteKey);
        }

        public SiteCollectionConfiguration GetSiteConfiguration(SiteKey siteKey)
        {
            return this.Channel.GetSiteConfiguration(siteKey);
        }

        public AuditEventCollection GetAuditEvents(AuditEventFilter filter)
        {
            return this.Channel.GetAuditEvents(filter);
        }

        public ViewEventCollection GetViewEvents(ViewEventFilter filter)
        {
            return this.Channel.GetViewEvents(filter);
        }

        /// <summary>
        /// The sites argument is a HashSet, so it can hold no duplicate Guid values by the time it
        /// is forwarded. No other filtering is done here.
        /// </summary>
        public ICollection<SiteData> GetSitesData(Guid webAppId, HashSet<Guid> sites)
        {
            return this.Channel.GetSitesData(webAppId, sites);
        }

        public ICollection<WebAppData> GetWebAppsData(Guid farmId)
        {
            return this.Channel.GetWebAppsData(farmId);
        }

        public FarmData GetFarmData(Guid farmId)
        {
            return this.Channel.GetFarmData(farmId);
        }

        public ICollection<ServerData> GetServersData(Guid farmId)
        {
            return this.Channel.GetServersData(farmId);
        }

        /// <summary>
        /// The forest and machine names come from the channel, so they describe the far side of the
        /// channel and not the caller's process.
        /// </summary>
        public string GetServiceForestName()
        {
            return this.Channel.GetServiceForestName();
        }

        public string GetServiceMachineName()
        {
            return this.Channel.GetServiceMachineName();
        }

        public Version GetSharePointPackageVersion()
        {
            return this.Channel.GetSharePointPackageVersion();
        }

        public Version GetSharePointBuildVersion()
        {
            return this.Channel.GetSharePointBuildVersion();
        }

        public WebApplication GetWebApplicationByUrl(Guid farmId, string url)
        {
            return this.Channel.GetWebApplicationByUrl(farmId, url);
        }

        public Site GetSiteCollectionByUrl(Guid farmId, string url)
        {
            return this.Channel.GetSiteCollectionByUrl(farmId, url);
        }

        public WebSiteConfiguration GetWebSiteByUrl(Guid farmId, string url)
        {
            return this.Channel.GetWebSiteByUrl(farmId, url);
        }

        public WebApplication GetParentWebApplication(Guid farmId, Guid siteId)
        {
            return this.Channel.GetParentWebApplication(farmId, siteId);
        }

        public WebApplication GetCentralAdminWebApp(Guid farmId)
        {
            return this.Channel.GetCentralAdminWebApp(farmId);
        }

        /// <summary>
        /// The site key and cutoff time are forwarded unchanged. The Int32 the channel returns is
        /// passed back without interpretation.
        /// </summary>
        public Int32 DeleteEvents(SiteKey site, DateTime endTime)
        {
            return this.Channel.DeleteEvents(site, endTime);
        }
    }
}

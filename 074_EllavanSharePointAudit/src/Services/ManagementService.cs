/*
 * Exposes SharePoint farm data over WCF: the farm and its web applications, site collections,
 * webs, lists and list items, audit and security events, snapshot data, and package, build and
 * host information. Most public methods log a trace and then run their work through
 * SecurityUtils.RunWithElevatedPrivileges. They read through one SharePointObjectManager built in
 * the constructor, which the SnapshotBuilder and each per-call AuditLogManager also use. Private
 * mappers turn SPSite, SPWeb and SPWebApplication objects into plain result objects before the
 * SharePoint objects are disposed. List items are paged: a first call starts with no position, and
 * later calls pass back the PageInfo string from the previous result.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Activation;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Client.Services;
using Microsoft.SharePoint.Utilities;
using Ellavan.SharePoint.Diagnostics;
using Ellavan.SharePoint.Audit.Services.Interfaces;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Services;
using System.Web.UI;
using System.Text.RegularExpressions;
using Common.Logging;

namespace Ellavan.SharePoint.Audit.Services
{
    /// <summary>
    /// ASP.NET compatibility is Required, so the hosting application must enable it or the service
    /// will not start; the error handler attribute names ServerRuntimeException as its default
    /// exception type.
    /// </summary>
    [BasicHttpBindingServiceMetadataExchangeEndpoint]
    [AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Required)]
    [ErrorHandlerBehavior(typeof(ErrorHandler<SharePointLogManager>), DefaultExceptionType = typeof(EllaVan.SharePoint.Audit.Services.Interfaces.ServerRuntimeException))]
    public class ManagementService : ISharePointDataService
    {
        /// <summary>
        /// Identifies the solution package that GetSharePointPackageVersion looks up in the farm.
        /// </summary>
        private static readonly Guid sharePointPackageId = GlobalParameters.SolutionId;
        private static readonly ILog logger = SharePointLogManager.GetCurrentClassLogger();

        /// <summary>
        /// Built once per service instance and used by every data call, including the snapshot
        /// builder and each AuditLogManager created per request.
        /// </summary>
        private readonly SharePointObjectManager dataManager;
        /// <summary>
        /// Wraps the same dataManager, so snapshot calls see the same farm as the direct lookups.
        /// </summary>
        private readonly SnapshotBuilder snapshotBuilder;

        public ManagementService()
        {
            logger.Trace("Creating Management Service");

            // The farm lookup runs under elevation. snapshotBuilder is created after this line
            // because it needs the finished manager.
            dataManager = SecurityUtils.RunWithElevatedPrivileges(
                () => new SharePointObjectManager(SharePointObjectManager.GetLocalFarm()), logger);
            snapshotBuilder = new SnapshotBuilder(dataManager);
        }

        public Farm GetFarm()
        {
            logger.Trace("Get farm object");
            // The farm has no separate name here, so its Id string doubles as the display name.
            return SecurityUtils.RunWithElevatedPrivileges(() => new Farm()
            {
                Id = dataManager.Farm.Id,
                DisplayName = dataManager.Farm.Id.ToString()
            }, logger);
        }

        public ICollection<WebApplication> GetWebApplications(Guid farmId)
        {
            logger.TraceFormat(CultureInfo.InvariantCulture, "Get Web application objects for farm: {0}", farmId);

            // ToList runs inside the delegate so that the Select is enumerated while still
            // elevated; a lazy sequence would be enumerated only after the delegate had returned.
            return SecurityUtils.RunWithElevatedPrivileges(
                () => dataManager.GetWebApplications(farmId).Select(app => GetWebApplication(app)).ToList(), logger);
        }

        public ICollection<Site> GetSites(Guid webAppId)
        {
            logger.TraceFormat(CultureInfo.InvariantCulture, "Get site objects for web application: {0}", webAppId);

            return SecurityUtils.RunWithElevatedPrivileges(
                () => dataManager.GetSites(webAppId).AsSafeEnumerable().Select(site => GetSite<Site>(site)).ToList(), logger);
        }

        public SiteCollectionConfiguration GetSiteConfiguration(SiteKey siteKey)
        {
            if (siteKey == null)
            {
                throw new ArgumentNullException("siteKey");
            }

            logger.TraceFormat(CultureInfo.InvariantCulture, "Get configuration for site collection: {0}", siteKey.Id);

            return SecurityUtils.RunWithElevatedPrivileges(() =>
            {
                // The wrapper is disposed at the end of the using block, so every field of config
                // must be read from site.Get() before the block returns.
                using (SiteWrapper site = new SiteWrapper(siteKey, dataManager.GetSiteCollection(siteKey, true), true))
                {
                    var config = GetSite<SiteCollectionConfiguration>(site.Get());
                    // Retention is set only when log trimming is on; otherwise it stays null, so
                    // callers can tell "no trimming" apart from a retention of 0.
                    config.AuditLogTrimmingRetention = site.IsTrimLogEnabled ? new int?(site.AuditLogTrimmingRetention) : null;

                    config.SecurityOperations = SecurityAuditHelper.GetSecurity(site.Get());
                    config.AuditView = AuditViewHelper.IsAuditView(site.Get());
                    return config;
                }
            }, logger);
        }

        public WebSite GetRootWebSite(SiteKey siteKey)
        {
            if (siteKey == null)
            {
                throw new ArgumentNullException("siteKey");
            }

            logger.TraceFormat(CultureInfo.InvariantCulture, "Get root web site for site collection: {0}", siteKey.Id);

            return SecurityUtils.RunWithElevatedPrivileges(() =>
                                                               {
                                                                   // The SPSite is disposed when the block ends, which
                                                                   // is fine because GetWebSite copies the values it
                                                                   // needs into a new object. A site with no RootWeb
                                                                   // yields null.
                                                                   using (SPSite site = dataManager.GetSiteCollection(siteKey, true))
                                                                   {
                                                                       return site.RootWeb != null ? GetWebSite<WebSite>(site.RootWeb) : null;
                                                                   }
                                                               }, logger);
        }

        public ICollection<WebSiteConfiguration> GetAllWebSites(SiteKey siteKey)
        {
            if (siteKey == null)
            {
                throw new ArgumentNullException("siteKey");
            }

            logger.TraceFormat(CultureInfo.InvariantCulture, "Get all web sites for site collection: {0}", siteKey.Id);

            return SecurityUtils.RunWithElevatedPrivileges(() =>
            {
                using (SPSite site = dataManager.GetSiteCollection(siteKey, true))
                {
                    // AllWebs covers every web in the site collection, not only the top level.
                    // Each web is mapped with its parent id and owning site.
                    return site.AllWebs.AsSafeEnumerable().Select(web => GetWebSiteConfiguration(web)).ToList();
                }
            }, logger);
        }

        /// <summary>
        /// Adds ParentWebId and a Site summary to the basic WebSite fields. GetAllWebSites and
        /// GetWebSiteByUrl use it, so both return the same shape.
        /// </summary>
        private WebSiteConfiguration GetWebSiteConfiguration(SPWeb web)
        {
            WebSiteConfiguration webSiteConfiguration = GetWebSite<WebSiteConfiguration>(web);
            webSiteConfiguration.ParentWebId = web.ParentWebId;
            webSiteConfiguration.Site = GetSite<Site>(web.Site);

            return webSiteConfiguration;
        }

        public ICollection<WebSite> GetChildWebSites(WebSiteKey webSiteKey)
        {
            if (webSiteKey == null)
            {
                throw new ArgumentNullException("webSiteKey");
            }

            logger.TraceFormat(CultureInfo.InvariantCulture, "Get child webs for web site: {0}", webSiteKey.Id);

            return SecurityUtils.RunWithElevatedPrivileges(() =>
                {
                    using (SPWeb webSite = dataManager.GetWebSite(webSiteKey))
                    {
                        // Webs holds only the immediate subwebs, so callers walk the tree one
                        // level per call.
                        return webSite.Webs.AsSafeEnumerable().Select(web => GetWebSite<WebSite>(web)).ToList();
                    }
                }, logger);
        }

        public ICollection<List> GetLists(WebSiteKey webSiteKey, HashSet<ListTemplateType> includeFilter, HashSet<ListTemplateType> excludeFilter)
        {
            if (webSiteKey == null)
            {
                throw new ArgumentNullException("webSiteKey");
            }

            logger.TraceFormat(CultureInfo.InvariantCulture, "Get lists for web site: {0}", webSiteKey.Id);
            // The elevated delegate fills this list through the closure and its return value is
            // ignored; result is returned once the delegate has finished.
            var result = new List<List>();

            SecurityUtils.RunWithElevatedPrivileges(() =>
                                                        {
                                                            using (SPWeb webSite = dataManager.GetWebSite(webSiteKey))
                                                            {
                                                                foreach (SPList list in webSite.Lists)
                                                                {
                                                                    // Hidden lists are never returned, whatever the
                                                                    // filters say.
                                                                    if (!list.Hidden)
                                                                    {
                                                                        // A null filter means no restriction. With include
                                                                        // {A,B} and exclude {B}: A is kept, B is dropped by
                                                                        // the exclude, and C is dropped because include
                                                                        // lacks it. An empty, non-null include set drops
                                                                        // every list.
                                                                        bool selected = true;
                                                                        var listTemplateType = SharePointTypesConverter.GetListTemplateType(list.BaseTemplate);
                                                                        if (includeFilter != null)
                                                                        {
                                                                            selected = selected && includeFilter.Contains(listTemplateType);
                                                                        }
                                                                        if (excludeFilter != null)
                                                                        {
                                                                            selected = selected && !excludeFilter.Contains(listTemplateType);
                                                                        }

                                                                        if (selected)
                                                                        {
                                                                            // TemplateType comes from the same conversion as
                                                                            // listTemplateType, so it always matches the value
                                                                            // the filters tested.
                                                                            result.Add(new List
                                                                                           {
                                                                                               Id = list.ID,
                                                                                               DisplayName = list.Title,
                                                                                               Url = EventFieldProcessor.GetRootFolderUrl(list),
                                                                                               ImageUrl = GetImageUrl(list.ImageUrl),
                                                                                               TemplateType = SharePointTypesConverter.GetListTemplateType(list.BaseTemplate),
                                                                                               ItemCount = list.ItemCount,
                                                                                               IsThrottled = list.IsThrottled
                                                                                           });
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                        }, logger);

            return result;
        }

        public ListItemCollection GetChildItems(ListKey listKey, uint maxItems)
        {
            if (listKey == null)
            {
                throw new ArgumentNullException("listKey");
            }

            logger.TraceFormat(CultureInfo.InvariantCulture, "Get lists child items for list: {0}", listKey.Id);

            // A first page is simply the paged call with no position.
            return GetNextChildItems(listKey, maxItems, null);
        }

        public ListItemCollection GetNextChildItems(ListKey listKey, uint maxItems, string lastPageInfo)
        {
            if (listKey == null)
            {
                throw new ArgumentNullException("listKey");
            }

            logger.TraceFormat(CultureInfo.InvariantCulture, "Get next lists child items for list: {0}", listKey.Id);

            // Unlike most methods here, this one and the folder variant call dataManager directly,
            // without RunWithElevatedPrivileges.
            SPList list = dataManager.GetList(listKey);
            return GetChildItems(list, CreateQuery(null, maxItems, lastPageInfo));
        }

        public ListItemCollection GetFolderChildItems(FolderKey folderKey, uint maxItems)
        {
            if (folderKey == null)
            {
                throw new ArgumentNullException("folderKey");
            }

            logger.TraceFormat(CultureInfo.InvariantCulture, "Get folder child items for list: {0}", folderKey.Id);

            return GetFolderNextChildItems(folderKey, maxItems, null);
        }

        public ListItemCollection GetFolderNextChildItems(FolderKey folderKey, uint maxItems, string lastPageInfo)
        {
            if (folderKey == null)
            {
                throw new ArgumentNullException("folderKey");
            }

            logger.TraceFormat(CultureInfo.InvariantCulture, "Get next folder child items for list: {0}", folderKey.Id);

            SPFolder folder = dataManager.GetFolder(folderKey);
            // Items come from the folder's parent list, but CreateQuery scopes the query to this
            // folder.
            return GetChildItems(folder.Item.ParentList, CreateQuery(folder, maxItems, lastPageInfo));
        }

        public ICollection<BlockedSolution> GetBlockedSolutions(Guid farmId)
        {
            logger.TraceFormat(CultureInfo.InvariantCulture, "Get blocked solution of farm: {0}", farmId);

            // Each blocked solution is copied into a result holding file name, message and
            // signature.
            return SecurityUtils.RunWithElevatedPrivileges(() =>
                dataManager.GetBlockedSolutions(farmId).Select(solution => new BlockedSolution { FileName = solution.FileName, Message = solution.Message, Signature = solution.Signature }).ToList(), logger);
        }

        public SecurityEventCollection GetSecurityEvents(SecurityEventFilter filter)
        {
            // filter.SiteKey is read here for the trace, before the elevated call.
            logger.TraceFormat(CultureInfo.InvariantCulture, "Get security events for site collection '{0}'", filter.SiteKey.Id);

            return SecurityUtils.RunWithElevatedPrivileges(() =>
            {
                // A new AuditLogManager is built per call over the shared dataManager. The
                // security, audit, view and delete methods all follow this pattern.
                AuditLogManager manager = new AuditLogManager(dataManager);
                return manager.GetSecurityEvents(filter);
            }, logger);
        }

        public HashSet<SharePointGroup> GetGroups(SiteKey siteKey)
        {
            logger.TraceFormat(CultureInfo.InvariantCulture, "Get groups for site: {0}", siteKey.Id);

            return SecurityUtils.RunWithElevatedPrivileges(() => dataManager.GetGroups(siteKey), logger);
        }

        public HashSet<SharePointRole> GetRoles(SiteKey siteKey)
        {
            logger.TraceFormat(CultureInfo.InvariantCulture, "Get roles for site: {0}", siteKey.Id);

            return SecurityUtils.RunWithElevatedPrivileges(() => dataManager.GetRoles(siteKey), logger);
        }

        public AuditEventCollection GetAuditEvents(AuditEventFilter filter)
        {
            logger.TraceFormat(CultureInfo.InvariantCulture, "Get audit events from Audit Database for site collection '{0}'", filter.SiteKey.Id);

            return SecurityUtils.RunWithElevatedPrivileges(() =>
            {
                AuditLogManager manager = new AuditLogManager(dataManager);
                return manager.GetAuditEvents(filter);
            }, logger);
        }

        public ViewEventCollection GetViewEvents(ViewEventFilter filter)
        {
            logger.TraceFormat(CultureInfo.InvariantCulture, "Get view events from Audit Database for site collection '{0}'", filter.SiteKey.Id);

            return SecurityUtils.RunWithElevatedPrivileges(() =>
            {
                AuditLogManager manager = new AuditLogManager(dataManager);
                return manager.GetViewEvents(filter);
            }, logger);
        }

        public ICollection<SiteData> GetSitesData(Guid webAppId, HashSet<Guid> sites)
        {
            logger.TraceFormat(CultureInfo.InvariantCulture, "Get sites data for web application: {0}", webAppId);

            // The sites set is passed to the snapshot builder unchanged; how it narrows the result
            // is up to GetSitesSnapshotData.
            return SecurityUtils.RunWithElevatedPrivileges(() => snapshotBuilder.GetSitesSnapshotData(webAppId, sites), logger);
        }

        public ICollection<WebAppData> GetWebAppsData(Guid farmId)
        {
            logger.TraceFormat(CultureInfo.InvariantCulture, "Get webs data for farm: {0}", farmId);

            return SecurityUtils.RunWithElevatedPrivileges(() => snapshotBuilder.GetWebAppsSnapshotData(farmId), logger);
        }

        public FarmData GetFarmData(Guid farmId)
        {
            logger.TraceFormat(CultureInfo.InvariantCulture, "Get farm common data for farm: {0}", farmId);

            return SecurityUtils.RunWithElevatedPrivileges(() => snapshotBuilder.GetFarmData(farmId), logger);
        }

        public ICollection<ServerData> GetServersData(Guid farmId)
        {
            logger.TraceFormat(CultureInfo.InvariantCulture, "Get servers data for farm: {0}", farmId);

            return SecurityUtils.RunWithElevatedPrivileges(() => snapshotBuilder.GetServersData(farmId), logger);
        }

        public string GetServiceForestName()
        {
            logger.TraceFormat(CultureInfo.InvariantCulture, "Get forest name for current farm");
            // Reads the forest of the domain this machine is joined to, without elevation.
            // Domain.GetComputerDomain throws when the machine has no domain.
            return System.DirectoryServices.ActiveDirectory.Domain.GetComputerDomain().Forest.Name;
        }

        public string GetServiceMachineName()
        {
            string retVal = Environment.MachineName;
            logger.TraceFormat(CultureInfo.InvariantCulture, "Get machine name for current farm: {0}", retVal);
            return retVal;
        }

        public Version GetSharePointPackageVersion()
        {
            logger.Trace("Get SharePoint Package version");
            return SecurityUtils.RunWithElevatedPrivileges(() =>
            {
                // The version returned is not the solution's own. When the solution is missing or
                // not deployed the result is null and a warning is logged; otherwise it is the
                // version of the executing assembly.
                SPSolution solution = dataManager.FindSolution(sharePointPackageId);

                Version retVal = null;

                if (solution == null || solution.DeploymentState != SPSolutionDeploymentState.Deployed)
                {
                    string warning = solution == null ? "SharePoint Package not found." :
                                         String.Format(CultureInfo.InvariantCulture, "SharePoint package not deployed. Current state is: {0}", solution.DeploymentState);
                    warning += "Return empty version.";
                    logger.Warn(warning);
                }
                else
                {
                    retVal = Assembly.GetExecutingAssembly().GetName().Version;
                }
                // Logs at Info whichever outcome was chosen, so a null result is still recorded.
                logger.Info(retVal != null
                                ? String.Format(CultureInfo.InvariantCulture, "Current web service version : {0}", retVal)
                                : "Current web service version is null");
                return retVal;
            }, logger);
        }

        public Version GetSharePointBuildVersion()
        {
            // Unlike the other getters, this one logs no trace before delegating.
            return SecurityUtils.RunWithElevatedPrivileges(() => dataManager.GetSharePointBuildVersion(), logger);
        }

        public WebApplication GetWebApplicationByUrl(Guid farmId, string url)
        {
            logger.TraceFormat(CultureInfo.InvariantCulture, "Get Web application object for farm: {0} by url: {1}", farmId, url);

            return SecurityUtils.RunWithElevatedPrivileges(() =>
            {
                // new Uri throws on a relative or malformed url before any farm lookup. No
                // matching web application gives null, not an exception.
                var  app = dataManager.GetWebApplicationByUrl(farmId, new Uri(url));
                return app != null ? GetWebApplication(app) : null;
            }, logger);
        }

        public Site GetSiteCollectionByUrl(Guid farmId, string url)
        {
            logger.TraceFormat(CultureInfo.InvariantCulture, "Get site object for farm: {0} by url: {1}", farmId, url);

            return SecurityUtils.RunWithElevatedPrivileges(() =>
            {
                // A null SPSite is allowed in a using block; Dispose is skipped and the method
                // returns null.
                using (SPSite site = dataManager.GetSiteCollectionByUrl(farmId, url))
                {
                    return site != null ? GetSite<Site>(site) : null;
                }
            }, logger);
        }

        public WebSiteConfiguration GetWebSiteByUrl(Guid farmId, string url)
        {
            logger.TraceFormat(CultureInfo.InvariantCulture, "Get web site object for farm: {0} by url: {1}", farmId, url);

            return SecurityUtils.RunWithElevatedPrivileges(() =>
            {
                using (SPWeb webSite = dataManager.GetWebSiteByUrl(farmId, url))
                {
                    // A found web is mapped with GetWebSiteConfiguration, so the result includes
                    // ParentWebId and its Site.
                    return webSite != null ? GetWebSiteConfiguration(webSite) : null;
                }
            }, logger);
        }

        public WebApplication GetParentWebApplication(Guid farmId, Guid siteId)
        {
            logger.TraceFormat(CultureInfo.InvariantCulture, "Get Web application object for farm: {0} for site: {1}", farmId, siteId);

            return SecurityUtils.RunWithElevatedPrivileges(() =>
            {
                SPWebApplication app = dataManager.GetWebApplicationBySiteId(farmId, siteId);
                // A null from the lookup, for example when no web application holds siteId, is
                // passed on as null.
                return app != null ? GetWebApplication(app) : null;
            }, logger);
        }

        public WebApplication GetCentralAdminWebApp(Guid farmId)
        {
            logger.TraceFormat(CultureInfo.InvariantCulture, "Get Central Administration web application object for farm: {0}", farmId);

            return SecurityUtils.RunWithElevatedPrivileges(() =>
            {
                SPWebApplication app = dataManager.GetCentralAdminWebApp(farmId);
                return app != null ? GetWebApplication(app) : null;
            }, logger);
        }

        public int DeleteEvents(SiteKey site, DateTime endTime)
        {
            // endTime is converted to UTC only for the log text; DeleteEvents receives the
            // original value.
            logger.TraceFormat(CultureInfo.InvariantCulture, "Delete events from Audit Database for site collection '{0}' before {1}", site.Id,
                endTime.ToUniversalTime().ToString(CultureInfo.InvariantCulture));

            return SecurityUtils.RunWithElevatedPrivileges(() =>
            {
                AuditLogManager manager = new AuditLogManager(dataManager);
                return manager.DeleteEvents(site, endTime);
            }, logger);
        }

        /// <summary>
        /// RowLimit sets the page size. With maxItems 100, each call returns up to 100 entries,
        /// folders and items together.
        /// </summary>
        private static SPQuery CreateQuery(SPFolder folder, uint maxItems, string lastPageInfo)
        {
            SPQuery query = new SPQuery
                                {
                                    RowLimit = maxItems
                                };

            if (folder != null)
            {
                // Setting Folder limits results to that folder; without it the query covers the
                // list's root.
                query.Folder = folder;
            }

            if (lastPageInfo != null)
            {
                // Restores the position from the PageInfo string of the previous page, so the next
                // page starts after the last returned row.
                query.ListItemCollectionPosition = new SPListItemCollectionPosition(lastPageInfo);
            }
            // Default scope returns the files and subfolders directly inside the target folder,
            // not the contents of deeper folders.
            query.ViewAttributes = "Scope=\"Default\"";

            return query;
        }

        private static ListItemCollection GetChildItems(SPList list, SPQuery query)
        {
            // GetItems runs the query. The returned collection carries both the rows and the
            // position for the next page.
            SPListItemCollection listItems = list.GetItems(query);

            ListItemCollection result = new ListItemCollection();

            foreach (SPListItem spItem in listItems)
            {
                // Folder entries go into Folders and all other rows into Items, so the caller can
                // drill into folders with GetFolderChildItems.
                if (spItem.Folder != null)
                {
                    result.Folders.Add(new Folder { Id = spItem.Folder.UniqueId, DisplayName = spItem.Folder.Name });
                }
                else
                {
                    result.Items.Add(new ListItem { Id = spItem.UniqueId, DisplayName = spItem.Name });
                }
            }

            // SharePoint leaves ListItemCollectionPosition null on the last page, so a null
            // PageInfo tells the caller to stop paging.
            result.PageInfo = listItems.ListItemCollectionPosition != null ? listItems.ListItemCollectionPosition.PagingInfo : null;

            return result;
        }

        /// <summary>
        /// Shared by every method that returns webs. The subtype is created with new() so that
        /// GetWebSiteConfiguration can add its extra fields.
        /// </summary>
        private T GetWebSite<T>(SPWeb source) where T : WebSite, new()
        {
            var result = new T
                             {
                                 Id = source.ID,
                                 DisplayName = source.Title,
                                 Url = source.Url,
                                 ImageUrl = GetImageUrl(source)
                             };

            return result;
        }

        private string GetImageUrl(SPWeb source)
        {
            // MapWebToIcon returns a Pair whose First holds the icon file name. That name is made
            // into a relative _layouts/images path and passed through the version-based cleanup
            // below.
            Pair icon = SPUtility.MapWebToIcon(source);
            string iconFilename = icon != null ? icon.First as string : null;
            return iconFilename == null ? null : GetImageUrl(String.Format("_layouts/images/{0}", iconFilename));
        }

        private string GetImageUrl(string url)
        {
            // Only farms with build major version 15 get the rev suffix removed; other or unknown
            // builds keep the url unchanged.
            Version farmBuildVersion = dataManager.Farm.BuildVersion;
            string imageUrl = url;
            if (farmBuildVersion != null && farmBuildVersion.Major == 15)
            {
                imageUrl = RemoveRevSuffix(url);
            }

            return imageUrl;
        }

        private static string RemoveRevSuffix(string url)
        {
            string resultUrl = url;

            // Group 1 captures everything before the "?rev=" plus digits.
            // "_layouts/images/a.png?rev=23" becomes "_layouts/images/a.png", and a url with no
            // such suffix is returned unchanged.
            Regex rx = new Regex(@"(.*)\?rev=\d+");
            Match m = rx.Match(url);
            if (m.Success && m.Groups.Count > 1)
            {
                resultUrl = m.Groups[1].Value;
            }

            return resultUrl;
        }

        /// <summary>
        /// Shared mapper for site collections. The display name is the full url, and storage usage
        /// comes from the site's Usage statistics.
        /// </summary>
        private static T GetSite<T>(SPSite source) where T : Site, new()
        {
            var result = new T
                             {
                                 Id = source.ID,
                                 DisplayName = source.Url,
                                 Url = source.Url,
                                 RelativeUrl = source.ServerRelativeUrl,
                                 StorageUsage = source.Usage.Storage,
                                 IsReadOnly = source.ReadOnly
                             };
            return result;
        }

        private static WebApplication GetWebApplication(SPWebApplication app)
        {
            WebApplication webApp = new WebApplication
                                        {
                                            Id = app.Id,
                                            DisplayName = app.DisplayName,
                                            MaxItemsPerThrottledOperation = app.MaxItemsPerThrottledOperation
                                        };

            // Alternate and public urls are mapped by the same helpers the snapshot code uses, so
            // both paths describe web applications alike.
            webApp.AlternateUrls.Assign(app.AlternateUrls.Select(SnapshotBuilderHelper.GetAlternativeUrl));
            webApp.PublicUrls.Assign(SnapshotBuilderHelper.GetPublicUrls(app));

            return webApp;
        }
    }
}

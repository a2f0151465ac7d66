using EllaVan.SharePoint.Audit.Services.Interfaces;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace Ellavan.SharePoint.Audit.Services.Interfaces
{
    [ServiceContract]
    public interface ISharePointDataService
    {
        /// <summary>
        /// Gets the farm.
        /// </summary>
        /// <returns>The farm.</returns>
        [OperationContract, FaultContract(typeof(ServerRuntimeException), Namespace = "http://schemas.datacontract.org/2004/07/EllaVan.SharePoint.Audit.Services.Interfaces")]
        Farm GetFarm();

        /// <summary>
        /// Gets all web applications belonging to the farm.
        /// </summary>
        /// <param name="farmId">The farm id.</param>
        /// <returns>A read-only collection containing all web applications belonging to the farm.</returns>
        [OperationContract, FaultContract(typeof(FarmNotFoundException), Namespace = "http://schemas.datacontract.org/2004/07/EllaVan.SharePoint.Audit.Services.Interfaces"), FaultContract(typeof(ServerRuntimeException), Namespace = "http://schemas.datacontract.org/2004/07/EllaVan.SharePoint.Audit.Services.Interfaces")]
        ICollection<WebApplication> GetWebApplications(Guid farmId);

        /// <summary>
        /// Gets all site collections belonging to the web application.
        /// </summary>
        /// <param name="webAppId">The web application id.</param>
        /// <returns>A read-only collection containing all site collections belonging to the web application.</returns>
        [OperationContract, FaultContract(typeof(FarmNotFoundException), Namespace = "http://schemas.datacontract.org/2004/07/EllaVan.SharePoint.Audit.Services.Interfaces"), FaultContract(typeof(WebApplicationNotFoundException), Namespace = "http://schemas.datacontract.org/2004/07/EllaVan.SharePoint.Audit.Services.Interfaces"), FaultContract(typeof(ServerRuntimeException), Namespace = "http://schemas.datacontract.org/2004/07/EllaVan.SharePoint.Audit.Services.Interfaces")]
        ICollection<Site> GetSites(Guid webAppId);

        /// <summary>
        /// Gets configuration settings of the site collection.
        /// </summary>
        /// <param name="siteKey">The site key.</param>
        /// <returns>Configuration settings of the site collection.</returns>
        [OperationContract, FaultContract(typeof(FarmNotFoundException), Namespace = "http://schemas.datacontract.org/2004/07/EllaVan.SharePoint.Audit.Services.Interfaces"), FaultContract(typeof(WebApplicationNotFoundException), Namespace = "http://schemas.datacontract.org/2004/07/EllaVan.SharePoint.Audit.Services.Interfaces"), FaultContract(typeof(ServerRuntimeException), Namespace = "http://schemas.datacontract.org/2004/07/EllaVan.SharePoint.Audit.Services.Interfaces")]
        SiteCollectionConfiguration GetSiteConfiguration(SiteKey siteKey);

        /// <summary>
        /// Gets the site collection root web site.
        /// </summary>
        /// <param name="siteKey">The site key.</param>
        /// <returns>The site collection root web site.</returns>
        [OperationContract, FaultContract(typeof(FarmNotFoundException), Namespace = "http://schemas.datacontract.org/2004/07/EllaVan.SharePoint.Audit.Services.Interfaces"), FaultContract(typeof(WebApplicationNotFoundException), Namespace = "http://schemas.datacontract.org/2004/07/EllaVan.SharePoint.Audit.Services.Interfaces"), FaultContract(typeof(SiteNotFoundException), Namespace = "http://schemas.datacontract.org/2004/07/EllaVan.SharePoint.Audit.Services.Interfaces"), FaultContract(typeof(ServerRuntimeException), Namespace = "http://schemas.datacontract.org/2004/07/EllaVan.SharePoint.Audit.Services.Interfaces")]
        WebSite GetRootWebSite(SiteKey siteKey);

        /// <summary>
        /// Gets all web sites belonging to the site collection.
        /// </summary>
        /// <param name="siteKey">The site key.</param>
        /// <returns>A read-only collection containing all web sites belonging to the site.</returns>
        [OperationContract, FaultContract(typeof(FarmNotFoundException), Namespace = "http://schemas.datacontract.org/2004/07/EllaVan.SharePoint.Audit.Services.Interfaces"), FaultContract(typeof(WebApplicationNotFoundException), Namespace = "http://schemas.datacontract.org/2004/07/EllaVan.SharePoint.Audit.Services.Interfaces"), FaultContract(typeof(SiteNotFoundException), Namespace = "http://schemas.datacontract.org/2004/07/EllaVan.SharePoint.Audit.Services.Interfaces"), FaultContract(typeof(ServerRuntimeException), Namespace = "http://schemas.datacontract.org/2004/07/EllaVan.SharePoint.Audit.Services.Interfaces")]
        ICollection<WebSiteConfiguration> GetAllWebSites(SiteKey siteKey);

        /// <summary>
        /// Gets all child web sites belonging to the parent web site.
        /// </summary>
        /// <param name="webSiteKey">The web site key.</param>
        /// <returns>A read-only collection containing all web sites belonging to the parent web site.</returns>
        [OperationContract, FaultContract(typeof(FarmNotFoundException), Namespace = "http://schemas.datacontract.org/2004/07/EllaVan.SharePoint.Audit.Services.Interfaces"), FaultContract(typeof(WebApplicationNotFoundException), Namespace = "http://schemas.datacontract.org/2004/07/EllaVan.SharePoint.Audit.Services.Interfaces"), FaultContract(typeof(SiteNotFoundException), Namespace = "http://schemas.datacontract.org/2004/07/EllaVan.SharePoint.Audit.Services.Interfaces"), FaultContract(typeof(WebSiteNotFoundException), Namespace = "http://schemas.datacontract.org/2004/07/EllaVan.SharePoint.Audit.Services.Interfaces"), FaultContract(typeof(ServerRuntimeException), Namespace = "http://schemas.datacontract.org/2004/07/EllaVan.SharePoint.Audit.Services.Interfaces")]
        ICollection<WebSite> GetChildWebSites(WebSiteKey webSiteKey);

        /// <summary>
        /// Gets the collection containing all lists and document libraries belonging to the web site.
        /// </summary>
        /// <param name="webSiteKey">The web site key.</param>
        /// <param name="includeFilter">List templates that should be included in the returned collection.</param>
        /// <param name="excludeFilter">List templates that should be excluded from the returned collection.</param>
        /// <returns>A read-only collection containing all lists and document libraries belonging to the web site.</returns>
        [OperationContract, FaultContract(typeof(FarmNotFoundException), Namespace = "http://schemas.datacontract.org/2004/07/EllaVan.SharePoint.Audit.Services.Interfaces"), FaultContract(typeof(WebApplicationNotFoundException), Namespace = "http://schemas.datacontract.org/2004/07/EllaVan.SharePoint.Audit.Services.Interfaces"), FaultContract(typeof(SiteNotFoundException), Namespace = "http://schemas.datacontract.org/2004/07/EllaVan.SharePoint.Audit.Services.Interfaces"), FaultContract(typeof(WebSiteNotFoundException), Namespace = "http://schemas.datacontract.org/2004/07/EllaVan.SharePoint.Audit.Services.Interfaces"), FaultContract(typeof(ServerRuntimeException), Namespace = "http://schemas.datacontract.org/2004/07/EllaVan.SharePoint.Audit.Services.Interfaces")]
        ICollection<List> GetLists(WebSiteKey webSiteKey, HashSet<ListTemplateType> includeFilter, HashSet<ListTemplateType> excludeFilter);

        /// <summary>
        /// Gets all child items within the list.
        /// </summary>
        /// <param name="listKey">The list key.</param>
        /// <param name="maxItems">The maximum number of items that should be loaded.</param>
        /// <returns>A read-only collection containing all child items within the list.</returns>
        [OperationContract, FaultContract(typeof(FarmNotFoundException), Namespace = "http://schemas.datacontract.org/2004/07/EllaVan.SharePoint.Audit.Services.Interfaces"), FaultContract(typeof(WebApplicationNotFoundException), Namespace = "http://schemas.datacontract.org/2004/07/EllaVan.SharePoint.Audit.Services.Interfaces"), FaultContract(typeof(SiteNotFoundException), Namespace = "http://schemas.datacontract.org/2004/07/EllaVan.SharePoint.Audit.Services.Interfaces"), FaultContract(typeof(WebSiteNotFoundException), Namespace = "http://schemas.datacontract.org/2004/07/EllaVan.SharePoint.Audit.Services.Interfaces"), FaultContract(typeof(ListNotFoundException), Namespace = "http://schemas.datacontract.org/2004/07/EllaVan.SharePoint.Audit.Services.Interfaces"), FaultContract(typeof(ServerRuntimeException), Namespace = "http://schemas.datacontract.org/2004/07/EllaVan.SharePoint.Audit.Services.Interfaces")]
        ListItemCollection GetChildItems(ListKey listKey, uint maxItems);

        /// <summary>
        /// Gets all next child items within the list.
        /// </summary>
        /// <param name="listKey">The list key.</param>
        /// <param name="maxItems">The maximum number of items that should be loaded.</param>
        /// <param name="lastPageInfo">Contains a CAML with the parameters for the next list chunk.</param>
        /// <returns>A read-only collection containing all next child items within the list.</returns>
        [OperationContract, FaultContract(typeof(FarmNotFoundException), Namespace = "http://schemas.datacontract.org/2004/07/EllaVan.SharePoint.Audit.Services.Interfaces"), FaultContract(typeof(WebApplicationNotFoundException), Namespace = "http://schemas.datacontract.org/2004/07/EllaVan.SharePoint.Audit.Services.Interfaces"), FaultContract(typeof(SiteNotFoundException), Namespace = "http://schemas.datacontract.org/2004/07/EllaVan.SharePoint.Audit.Services.Interfaces"), FaultContract(typeof(WebSiteNotFoundException), Namespace = "http://schemas.datacontract.org/2004/07/EllaVan.SharePoint.Audit.Services.Interfaces"), FaultContract(typeof(ListNotFoundException), Namespace = "http://schemas.datacontract.org/2004/07/EllaVan.SharePoint.Audit.Services.Interfaces"), FaultContract(typeof(ServerRuntimeException), Namespace = "http://schemas.datacontract.org/2004/07/EllaVan.SharePoint.Audit.Services.Interfaces")]
        ListItemCollection GetNextChildItems(ListKey listKey, uint maxItems, string lastPageInfo);

        /// <summary>
        /// Gets all child items within the folder.
        /// </summary>
        /// <param name="folderKey">The folder key.</param>
        /// <param name="maxItems">The maximum number of items that should be loaded.</param>
        /// <returns>A read-only collection containing all child items within the folder.</returns>
        [OperationContract, FaultContract(typeof(FarmNotFoundException), Namespace = "http://schemas.datacontract.org/2004/07/EllaVan.SharePoint.Audit.Services.Interfaces"), FaultContract(typeof(WebApplicationNotFoundException), Namespace = "http://schemas.datacontract.org/2004/07/EllaVan.SharePoint.Audit.Services.Interfaces"), FaultContract(typeof(SiteNotFoundException), Namespace = "http://schemas.datacontract.org/2004/07/EllaVan.SharePoint.Audit.Services.Interfaces"), FaultContract(typeof(WebSiteNotFoundException), Namespace = "http://schemas.datacontract.org/2004/07/EllaVan.SharePoint.Audit.Services.Interfaces"), FaultContract(typeof(ListNotFoundException), Namespace = "http://schemas.datacontract.org/2004/07/EllaVan.SharePoint.Audit.Services.Interfaces"), FaultContract(typeof(ListItemNotFoundException), Namespace = "http://schemas.datacontract.org/2004/07/EllaVan.SharePoint.Audit.Services.Interfaces"), FaultContract(typeof(ServerRuntimeException), Namespace = "http://schemas.datacontract.org/2004/07/EllaVan.SharePoint.Audit.Services.Interfaces")]
        ListItemCollection GetFolderChildItems(FolderKey folderKey, uint maxItems);

        /// <summary>
        /// Gets all next child items within the folder.
        /// </summary>
        /// <param name="folderKey">The folder key.</param>
        /// <param name="maxItems">The maximum number of items that should be loaded.</param>
        /// <param name="lastPageInfo">Contains a CAML with the parameters for the next list chunk.</param>
        /// <returns>A read-only collection containing all next child items within the folder.</returns>
        [OperationContract, FaultContract(typeof(FarmNotFoundException), Namespace = "http://schemas.datacontract.org/2004/07/EllaVan.SharePoint.Audit.Services.Interfaces"), FaultContract(typeof(WebApplicationNotFoundException), Namespace = "http://schemas.datacontract.org/2004/07/EllaVan.SharePoint.Audit.Services.Interfaces"), FaultContract(typeof(SiteNotFoundException), Namespace = "http://schemas.datacontract.org/2004/07/EllaVan.SharePoint.Audit.Services.Interfaces"), FaultContract(typeof(WebSiteNotFoundException), Namespace = "http://schemas.datacontract.org/2004/07/EllaVan.SharePoint.Audit.Services.Interfaces"), FaultContract(typeof(ListNotFoundException), Namespace = "http://schemas.datacontract.org/2004/07/EllaVan.SharePoint.Audit.Services.Interfaces"), FaultContract(typeof(ListItemNotFoundException), Namespace = "http://schemas.datacontract.org/2004/07/EllaVan.SharePoint.Audit.Services.Interfaces"), FaultContract(typeof(ServerRuntimeException), Namespace = "http://schemas.datacontract.org/2004/07/EllaVan.SharePoint.Audit.Services.Interfaces")]
        ListItemCollection GetFolderNextChildItems(FolderKey folderKey, uint maxItems, string lastPageInfo);

        /// <summary>
        /// Gets the collection containing all blocked solutions in the farm.
        /// </summary>
        /// <param name="farmId">The farm id.</param>
        /// <returns>A read-only collection containing all blocked solutions in the farm.</returns>
        [OperationContract, FaultContract(typeof(FarmNotFoundException), Namespace = "http://schemas.datacontract.org/2004/07/EllaVan.SharePoint.Audit.Services.Interfaces"), FaultContract(typeof(ServerRuntimeException), Namespace = "http://schemas.datacontract.org/2004/07/EllaVan.SharePoint.Audit.Services.Interfaces")]
        ICollection<BlockedSolution> GetBlockedSolutions(Guid farmId);

        /// <summary>
        /// Gets the collection containing all security events the database.
        /// </summary>
        /// <param name="filter">Parameters for filtering events</param>
        /// <returns>Collection containing all security events in the database.</returns>
        [OperationContract, FaultContract(typeof(FarmNotFoundException), Namespace = "http://schemas.datacontract.org/2004/07/EllaVan.SharePoint.Audit.Services.Interfaces"), FaultContract(typeof(WebApplicationNotFoundException), Namespace = "http://schemas.datacontract.org/2004/07/EllaVan.SharePoint.Audit.Services.Interfaces"), FaultContract(typeof(SiteNotFoundException), Namespace = "http://schemas.datacontract.org/2004/07/EllaVan.SharePoint.Audit.Services.Interfaces"), FaultContract(typeof(ServerRuntimeException), Namespace = "http://schemas.datacontract.org/2004/07/EllaVan.SharePoint.Audit.Services.Interfaces")]
        SecurityEventCollection GetSecurityEvents(SecurityEventFilter filter);

        /// <summary>
        /// Gets  the hash of all groups that have set permissions for site collection
        /// </summary>
        /// <param name="siteKey">The SiteKey</param>
        /// <returns>The hash of all groups that have set of permissions for site collection</returns>
        [OperationContract, FaultContract(typeof(FarmNotFoundException), Namespace = "http://schemas.datacontract.org/2004/07/EllaVan.SharePoint.Audit.Services.Interfaces"), FaultContract(typeof(SiteNotFoundException), Namespace = "http://schemas.datacontract.org/2004/07/EllaVan.SharePoint.Audit.Services.Interfaces"), FaultContract(typeof(ServerRuntimeException), Namespace = "http://schemas.datacontract.org/2004/07/EllaVan.SharePoint.Audit.Services.Interfaces")]
        HashSet<SharePointGroup> GetGroups(SiteKey siteKey);

        /// <summary>
        /// Gets  the hash of all roles that define a set of permissions for particular site collection
        /// </summary>
        /// <param name="siteKey">The SiteKey</param>
        /// <returns>The hash of all roles that define a set of permissions for particular site collection</returns>
        [OperationContract, FaultContract(typeof(FarmNotFoundException), Namespace = "http://schemas.datacontract.org/2004/07/EllaVan.SharePoint.Audit.Services.Interfaces"), FaultContract(typeof(SiteNotFoundException), Namespace = "http://schemas.datacontract.org/2004/07/EllaVan.SharePoint.Audit.Services.Interfaces"), FaultContract(typeof(ServerRuntimeException), Namespace = "http://schemas.datacontract.org/2004/07/EllaVan.SharePoint.Audit.Services.Interfaces")]
        HashSet<SharePointRole> GetRoles(SiteKey siteKey);
        
        /// <summary>
        /// Gets the collection containing all audit events the database.
        /// </summary>
        /// <param name="filter">Parameters for filtering events</param>
        /// <returns>Collection containing all audit events in the database.</returns>
        [OperationContract, FaultContract(typeof(FarmNotFoundException), Namespace = "http://schemas.datacontract.org/2004/07/EllaVan.SharePoint.Audit.Services.Interfaces"), FaultContract(typeof(WebApplicationNotFoundException), Namespace = "http://schemas.datacontract.org/2004/07/EllaVan.SharePoint.Audit.Services.Interfaces"), FaultContract(typeof(SiteNotFoundException), Namespace = "http://schemas.datacontract.org/2004/07/EllaVan.SharePoint.Audit.Services.Interfaces"), FaultContract(typeof(ServerRuntimeException), Namespace = "http://schemas.datacontract.org/2004/07/EllaVan.SharePoint.Audit.Services.Interfaces")]
        AuditEventCollection GetAuditEvents(AuditEventFilter filter);

        /// <summary>
        /// Gets the collection containing all view events the database.
        /// </summary>
        /// <param name="filter">Parameters for filtering events</param>
        /// <returns>Collection containing all view events in the database.</returns>
        [OperationContract, FaultContract(typeof(FarmNotFoundException), Namespace = "http://schemas.datacontract.org/2004/07/EllaVan.SharePoint.Audit.Services.Interfaces"), FaultContract(typeof(WebApplicationNotFoundException), Namespace = "http://schemas.datacontract.org/2004/07/EllaVan.SharePoint.Audit.Services.Interfaces"), FaultContract(typeof(SiteNotFoundException), Namespace = "http://schemas.datacontract.org/2004/07/EllaVan.SharePoint.Audit.Services.Interfaces"), FaultContract(typeof(ServerRuntimeException), Namespace = "http://schemas.datacontract.org/2004/07/EllaVan.SharePoint.Audit.Services.Interfaces")]
        ViewEventCollection GetViewEvents(ViewEventFilter filter);

        /// <summary>
        /// Gets the collection containing all site collections in the specified web application
        /// specified in the collection of site collection Ids. 
        /// If the collection is empty then the entire collection of the site collections in the 
        /// specified web application will be returned
        /// </summary>
        /// <param name="webAppId">The web application id.</param>
        /// <param name="sites">The collection of site Ids.</param>
        /// <returns>A read-only collection containing all site collections of the web application.</returns>
        [OperationContract, FaultContract(typeof(FarmNotFoundException), Namespace = "http://schemas.datacontract.org/2004/07/EllaVan.SharePoint.Audit.Services.Interfaces"), FaultContract(typeof(WebApplicationNotFoundException), Namespace = "http://schemas.datacontract.org/2004/07/EllaVan.SharePoint.Audit.Services.Interfaces"), FaultContract(typeof(ServerRuntimeException), Namespace = "http://schemas.datacontract.org/2004/07/EllaVan.SharePoint.Audit.Services.Interfaces")]
        ICollection<SiteData> GetSitesData(Guid webAppId, HashSet<Guid> sites);

        /// <summary>
        /// Gets the collection containing  all web applications in the specified farm
        /// </summary>
        /// <param name="farmId">The farm id.</param>
        /// <returns>A read-only collection containing all web applications available in the specified farm.</returns>
        [OperationContract, FaultContract(typeof(FarmNotFoundException), Namespace = "http://schemas.datacontract.org/2004/07/EllaVan.SharePoint.Audit.Services.Interfaces"), FaultContract(typeof(WebApplicationNotFoundException), Namespace = "http://schemas.datacontract.org/2004/07/EllaVan.SharePoint.Audit.Services.Interfaces"), FaultContract(typeof(ServerRuntimeException), Namespace = "http://schemas.datacontract.org/2004/07/EllaVan.SharePoint.Audit.Services.Interfaces")]
        ICollection<WebAppData> GetWebAppsData(Guid farmId);

        /// <summary>
        /// Gets the collection containing the information about the farm
        /// </summary>
        /// <param name="farmId">The farm id.</param>
        /// <returns>The collection containing the information about the farm</returns>
        [OperationContract, FaultContract(typeof(FarmNotFoundException), Namespace = "http://schemas.datacontract.org/2004/07/EllaVan.SharePoint.Audit.Services.Interfaces"), FaultContract(typeof(ServerRuntimeException), Namespace = "http://schemas.datacontract.org/2004/07/EllaVan.SharePoint.Audit.Services.Interfaces")]
        FarmData GetFarmData(Guid farmId);

        /// <summary>
        /// Gets the collection containing all servers in the specified farm
        /// </summary>
        /// <param name="farmId">The farm id.</param>
        /// <returns>A read-only collection containing all servers available in the specified farm.</returns>
        [OperationContract, FaultContract(typeof(FarmNotFoundException), Namespace = "http://schemas.datacontract.org/2004/07/EllaVan.SharePoint.Audit.Services.Interfaces"), FaultContract(typeof(ServerRuntimeException), Namespace = "http://schemas.datacontract.org/2004/07/EllaVan.SharePoint.Audit.Services.Interfaces")]
        ICollection<ServerData> GetServersData(Guid farmId);

        /// <summary>
        /// Gets the forest name for SPS manager
        /// </summary>
        /// <returns>The String with the forest name.</returns>
        [OperationContract, FaultContract(typeof(ServerRuntimeException), Namespace = "http://schemas.datacontract.org/2004/07/EllaVan.SharePoint.Audit.Services.Interfaces")]
        string GetServiceForestName();

        /// <summary>
        /// Gets the machine name for SPS manager
        /// </summary>
        /// <returns>The machine name for SPS manager.</returns>
        [OperationContract, FaultContract(typeof(ServerRuntimeException), Namespace = "http://schemas.datacontract.org/2004/07/EllaVan.SharePoint.Audit.Services.Interfaces")]
        string GetServiceMachineName();

        /// <summary>
        /// System.Version crosses the wire through its serializable fields, so the client receives
        /// the server's four version parts unchanged. A part that was never set comes through as
        /// -1, not 0.
        /// </summary>
        [OperationContract, FaultContract(typeof(ServerRuntimeException), Namespace = "http://schemas.datacontract.org/2004/07/EllaVan.SharePoint.Audit.Services.Interfaces")]
        Version GetSharePointPackageVersion();

        /// <summary>
        /// This is a separate operation from the package version above. The two values can differ,
        /// so callers comparing against a required level must pick the one they mean.
        /// </summary>
        [OperationContract, FaultContract(typeof(ServerRuntimeException), Namespace = "http://schemas.datacontract.org/2004/07/EllaVan.SharePoint.Audit.Services.Interfaces")]
        Version GetSharePointBuildVersion();

        /// <summary>
        /// This URL lookup declares only the farm-not-found and runtime faults. An unknown URL
        /// therefore cannot come back as WebApplicationNotFoundException, and the caller has to
        /// handle whatever the service returns for no match.
        /// </summary>
        [OperationContract, FaultContract(typeof(FarmNotFoundException), Namespace = "http://schemas.datacontract.org/2004/07/EllaVan.SharePoint.Audit.Services.Interfaces"), FaultContract(typeof(ServerRuntimeException), Namespace = "http://schemas.datacontract.org/2004/07/EllaVan.SharePoint.Audit.Services.Interfaces")]
        WebApplication GetWebApplicationByUrl(Guid farmId, string url);

        /// <summary>
        /// This declares the same two faults as the web-application lookup. A URL that resolves to
        /// no site collection cannot raise SiteNotFoundException through this contract.
        /// </summary>
        [OperationContract, FaultContract(typeof(FarmNotFoundException), Namespace = "http://schemas.datacontract.org/2004/07/EllaVan.SharePoint.Audit.Services.Interfaces"), FaultContract(typeof(ServerRuntimeException), Namespace = "http://schemas.datacontract.org/2004/07/EllaVan.SharePoint.Audit.Services.Interfaces")]
        Site GetSiteCollectionByUrl(Guid farmId, string url);

        /// <summary>
        /// This returns the WebSiteConfiguration shape, the same one GetAllWebSites yields, not the
        /// WebSite shape from GetRootWebSite or GetChildWebSites. Results from these calls are not
        /// interchangeable types.
        /// </summary>
        [OperationContract, FaultContract(typeof(FarmNotFoundException), Namespace = "http://schemas.datacontract.org/2004/07/EllaVan.SharePoint.Audit.Services.Interfaces"), FaultContract(typeof(ServerRuntimeException), Namespace = "http://schemas.datacontract.org/2004/07/EllaVan.SharePoint.Audit.Services.Interfaces")]
        WebSiteConfiguration GetWebSiteByUrl(Guid farmId, string url);

        /// <summary>
        /// The site collection is identified by its raw Guid together with the farm id rather than
        /// by a SiteKey. Only farm-level and runtime faults are declared, so an unknown site id has
        /// no typed fault of its own.
        /// </summary>
        [OperationContract, FaultContract(typeof(FarmNotFoundException), Namespace = "http://schemas.datacontract.org/2004/07/EllaVan.SharePoint.Audit.Services.Interfaces"), FaultContract(typeof(ServerRuntimeException), Namespace = "http://schemas.datacontract.org/2004/07/EllaVan.SharePoint.Audit.Services.Interfaces")]
        WebApplication GetParentWebApplication(Guid farmId, Guid siteId);

        /// <summary>
        /// This needs only the farm id. It declares the same two faults as the other farm-scoped
        /// lookups.
        /// </summary>
        [OperationContract, FaultContract(typeof(FarmNotFoundException), Namespace = "http://schemas.datacontract.org/2004/07/EllaVan.SharePoint.Audit.Services.Interfaces"), FaultContract(typeof(ServerRuntimeException), Namespace = "http://schemas.datacontract.org/2004/07/EllaVan.SharePoint.Audit.Services.Interfaces")]
        WebApplication GetCentralAdminWebApp(Guid farmId);

        /// <summary>
        /// Deletes all the events that occurred in the specified site collection before the specified ending time from the database.            
        /// </summary>
        /// <param name="site">The site key.</param>
        /// <param name="endTime">The ending time.</param>
        /// <returns>The number of deleted records.</returns>
        [OperationContract, FaultContract(typeof(FarmNotFoundException), Namespace = "http://schemas.datacontract.org/2004/07/EllaVan.SharePoint.Audit.Services.Interfaces"), FaultContract(typeof(WebApplicationNotFoundException), Namespace = "http://schemas.datacontract.org/2004/07/EllaVan.SharePoint.Audit.Services.Interfaces"), FaultContract(typeof(SiteNotFoundException), Namespace = "http://schemas.datacontract.org/2004/07/EllaVan.SharePoint.Audit.Services.Interfaces"), FaultContract(typeof(ServerRuntimeException), Namespace = "http://schemas.datacontract.org/2004/07/EllaVan.SharePoint.Audit.Services.Interfaces")]
        int DeleteEvents(SiteKey site, DateTime endTime);
    }

    /// <summary>
    /// This is the common read surface for objects shown by the audit tool. ItemType ties each
    /// object to the AuditEventItemType used when matching it against recorded events.
    /// </summary>
    public interface ISharePointObjectInfo
    {
        /// <summary>
        /// The URL of the object as the implementation reports it. The interface alone does not fix
        /// whether it is absolute or relative.
        /// </summary>
        string Url { get; }

        /// <summary>
        /// The human-readable name. Code that needs to tell objects apart should use keys or Url,
        /// since nothing here makes this value unique.
        /// </summary>
        string DisplayName { get; }

        /// <summary>
        /// Implementations must return the AuditEventItemType that matches their own kind. Event
        /// filtering by item type depends on this value.
        /// </summary>
        AuditEventItemType ItemType { get; }
    }

    /// <summary>
    /// Implemented by objects whose data may be only partly loaded. When IsPartiallyLoad is true,
    /// the object's other data may be incomplete, and LoadError carries the reason.
    /// </summary>
    public interface ISupportPartiallyLoad
    {
        /// <summary>
        /// When true, consumers should not treat missing child data as absent on the server, only
        /// as not loaded.
        /// </summary>
        bool IsPartiallyLoad { get; }

        /// <summary>
        /// This holds the error text that accompanies a partial load. Read it together with
        /// IsPartiallyLoad rather than inferring the state from whether it is empty.
        /// </summary>
        string LoadError { get; }
    }

    /// <summary>
    /// The numeric values are set explicitly and continue into ItemAuditOperation without overlap:
    /// lists use 5–6 and items use 7–16. An integer code therefore maps to exactly one member
    /// across both enums. Renumbering or reusing a value breaks any code that stores or casts these
    /// numbers. The data contract serializer writes enum members by name, so renaming a member also
    /// breaks existing clients.
    /// </summary>
    [DataContract]
    public enum ListAuditOperation
    {
        /// <summary>
        /// Keep this fixed at 5. It is the lowest value in the shown ranges, and values below it
        /// are not defined by either enum.
        /// </summary>
        [EnumMember]
        ListAdded = 5,
        /// <summary>
        /// Fixed at 6, which is the last list code. Item codes start immediately after it.
        /// </summary>
        [EnumMember]
        ListDeleted = 6,
    }

    /// <summary>
    /// Item operation codes run contiguously from 7 to 16 and must not overlap the list codes.
    /// Adding a member means taking a value above 16. Every value that should cross the wire needs
    /// EnumMember, because a value without it fails serialization.
    /// </summary>
    [DataContract]
    public enum ItemAuditOperation
    {
        /// <summary>
        /// Fixed at 7, the first item code, directly after ListDeleted.
        /// </summary>
        [EnumMember]
        ItemAdded = 7,
        /// <summary>
        /// Fixed at 8.
        /// </summary>
        [EnumMember]
        ItemDeleted = 8,
        /// <summary>
        /// Fixed at 9.
        /// </summary>
        [EnumMember]
        ItemUpdated = 9,
        /// <summary>
        /// Fixed at 10.
        /// </summary>
        [EnumMember]
        ItemFileConverted = 10,
        /// <summary>
        /// Fixed at 11.
        /// </summary>
        [EnumMember]
        ItemFileMoved = 11,
        /// <summary>
        /// Fixed at 12. Check-in, check-out and undo check-out occupy 12–14 in that order.
        /// </summary>
        [EnumMember]
        ItemCheckedIn = 12,
        /// <summary>
        /// Fixed at 13.
        /// </summary>
        [EnumMember]
        ItemCheckedOut = 13,
        /// <summary>
        /// Fixed at 14. The member name is kept as written because the serialized form uses the
        /// name.
        /// </summary>
        [EnumMember]
        ItemUncheckedOut = 14,
        /// <summary>
        /// Fixed at 15. Attachment add and delete take 15 and 16.
        /// </summary>
        [EnumMember]
        ItemAttachmentAdded = 15,
        /// <summary>
        /// Fixed at 16, the highest code currently defined across both enums.
        /// </summary>
        [EnumMember]
        ItemAttachmentDeleted = 16,
    }
}

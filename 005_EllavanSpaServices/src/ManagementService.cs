/*
 * Exposes ISharePointDataService as a WCF service by forwarding every operation to an inner data
 * service held in a CustomResourceWrapper. The parameterless constructor, which WCF uses, builds a
 * SharePoint service provider from the configuration in the current host's parameters and takes
 * the data service wrapper from it; the second constructor accepts a wrapper directly. Each
 * operation calls Get() on the wrapper and returns the inner result unchanged, with no checks or
 * transformations of its own. Dispose passes disposal on to the wrapper.
 */
namespace Ellavan.Spa.Services
{
	using System;
	using System.Collections.Generic;
	using System.ServiceModel;

	using Ellavan.SharePoint.Audit.Services.Interfaces;
	using Ellavan.Spa.Common;
	using Ellavan.Spa.Common.Services;
	using Ellavan.Spa.Core.Services;
	using Ellavan.Spa.Services.SpaService;
	using ServiceHelper = Ellavan.Spa.Core.Services.ServiceHelper;

	/// <summary>
	/// PerSession instancing keeps one instance, and so one wrapper, for all calls in a client
	/// session; WCF disposes the instance when that instance context closes. Exceptions escaping
	/// the forwarded calls are handled by the ErrorHandlerBehavior, whose default exception type is
	/// the ServerRuntimeException named here.
	/// </summary>
	[ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
	[ErrorHandlerBehavior(typeof(ErrorHandler<DefaultLogManager>), DefaultExceptionType = typeof(EllaVan.SharePoint.Audit.Services.Interfaces.ServerRuntimeException))]
	public sealed class ManagementService : ISharePointDataService, IDisposable
	{
		/// <summary>
		/// Assigned only through Initialize. Every operation and Dispose dereference it without a
		/// null check, so each constructor must leave it set.
		/// </summary>
		CustomResourceWrapper<ISharePointDataService> service;
		public ManagementService()
		{
			// Reads OperationContext.Current, so this constructor only works when the instance is
			// created inside a WCF operation context.
			Initialize(OperationContext.Current);
		}
		/// <summary>
		/// Skips the configuration lookup entirely and uses the supplied wrapper as is.
		/// </summary>
		public ManagementService(CustomResourceWrapper<ISharePointDataService> service)
		{
			Initialize(service);
		}
		void Initialize(OperationContext context)
		{
			// The host parameters supply the configuration the provider is built from. The
			// provider is only used to obtain the data service and is not kept.
			var provider = ServiceHelper.GetSharePointServiceProvider(Services.SpaService.CustomServiceHostBase.GetParameters(context, true).Configuration);
			Initialize(provider.GetDataService());
		}

		void Initialize(CustomResourceWrapper<ISharePointDataService> dataService)
		{
			service = dataService;
		}

		#region Implementation of ISharePointDataService

		public Farm GetFarm()
		{
			// The inner service is fetched through Get() on each call rather than being stored in
			// a field. Every method below follows the same pattern.
			return service.Get().GetFarm();
		}

		public ICollection<WebApplication> GetWebApplications(Guid farmId)
		{
			return service.Get().GetWebApplications(farmId);
		}

		public ICollection<Site> GetSites(Guid webAppId)
		{
			return service.Get().GetSites(webAppId);
		}

		public WebSite GetRootWebSite(SiteKey siteKey)
		{
			return service.Get().GetRootWebSite(siteKey);
		}

		public ICollection<WebSiteConfiguration> GetAllWebSites(SiteKey siteKey)
		{
			return service.Get().GetAllWebSites(siteKey);
		}

		public ICollection<WebSite> GetChildWebSites(WebSiteKey webSiteKey)
		{
			return service.Get().GetChildWebSites(webSiteKey);
		}

		public ICollection<List> GetLists(WebSiteKey webSiteKey, HashSet<ListTemplateType> includeFilter, HashSet<ListTemplateType> excludeFilter)
		{
			return service.Get().GetLists(webSiteKey,includeFilter,excludeFilter);
		}

		public ListItemCollection GetChildItems(ListKey listKey, uint maxItems)
		{
			return service.Get().GetChildItems(listKey, maxItems);
		}

		/// <summary>
		/// lastPageInfo is passed through untouched, so its format is defined entirely by the inner
		/// service.
		/// </summary>
		public ListItemCollection GetNextChildItems(ListKey listKey, uint maxItems, string lastPageInfo)
		{
			return service.Get().GetNextChildItems(listKey, maxItems, lastPageInfo);
		}

		public ListItemCollection GetFolderChildItems(FolderKey folderKey, uint maxItems)
		{
			return service.Get().GetFolderChildItems(folderKey, maxItems);
		}

		public ListItemCollection GetFolderNextChildItems(FolderKey folderKey, uint maxItems, string lastPageInfo)
		{
			return service.Get().GetFolderNextChildItems(folderKey, maxItems, lastPageInfo);
		}

		public ICollection<BlockedSolution> GetBlockedSolutions(Guid farmId)
		{
			return service.Get().GetBlockedSolutions(farmId);
		}

		public SecurityEventCollection GetSecurityEvents(SecurityEventFilter filter)
		{
			return service.Get().GetSecurityEvents(filter);
		}

		public HashSet<SharePointGroup> GetGroups(SiteKey siteKey)
		{

			return service.Get().GetGroups(siteKey);
		}

		public HashSet<SharePointRole> GetRoles(SiteKey siteKey)
		{
			return service.Get().GetRoles(siteKey);
		}

		public SiteCollectionConfiguration GetSiteConfiguration(SiteKey siteKey)
		{
			return service.Get().GetSiteConfiguration(siteKey);
		}

		public AuditEventCollection GetAuditEvents(AuditEventFilter filter)
		{

			return service.Get().GetAuditEvents(filter);
		}

		public ViewEventCollection GetViewEvents(ViewEventFilter filter)
		{
			return service.Get().GetViewEvents(filter);
		}

		public ICollection<SiteData> GetSitesData(Guid webAppId, HashSet<Guid> sites)
		{
			return service.Get().GetSitesData(webAppId, sites);
		}

		public ICollection<WebAppData> GetWebAppsData(Guid farmId)
		{
			return service.Get().GetWebAppsData(farmId);
		}

		public FarmData GetFarmData(Guid farmId)
		{
			return service.Get().GetFarmData(farmId);
		}

		public ICollection<ServerData> GetServersData(Guid farmId)
		{
			return service.Get().GetServersData(farmId);
		}

		public string GetServiceForestName()
		{
			return service.Get().GetServiceForestName();
		}

		public string GetServiceMachineName()
		{
			return service.Get().GetServiceMachineName();
		}

		public Version GetSharePointPackageVersion()
		{
			return service.Get().GetSharePointPackageVersion();
		}

		public Version GetSharePointBuildVersion()
		{
			return service.Get().GetSharePointBuildVersion();
		}

		public WebApplication GetWebApplicationByUrl(Guid farmId, string url)
		{
			return service.Get().GetWebApplicationByUrl(farmId, url);
		}

		public Site GetSiteCollectionByUrl(Guid farmId, string url)
		{
			return service.Get().GetSiteCollectionByUrl(farmId, url);
		}

		public WebSiteConfiguration GetWebSiteByUrl(Guid farmId, string url)
		{
			return service.Get().GetWebSiteByUrl(farmId, url);
		}

		public WebApplication GetParentWebApplication(Guid farmId, Guid siteId)
		{
			return service.Get().GetParentWebApplication(farmId,siteId);
		}

		public WebApplication GetCentralAdminWebApp(Guid farmId)
		{
			return service.Get().GetCentralAdminWebApp(farmId);
		}

		/// <summary>
		/// The count returned comes straight from the inner service; nothing is deleted or counted
		/// here.
		/// </summary>
		public int DeleteEvents(SiteKey site, DateTime endTime)
		{
			return service.Get().DeleteEvents(site, endTime);
		}

		#endregion

		#region IDisposable
		/// <summary>
		/// Only the wrapper is disposed and the field is not cleared. No operation checks for
		/// disposal, so a call made afterwards still reaches service.Get().
		/// </summary>
		public void Dispose()
		{
			service.Dispose();
		}

		#endregion
	}
}

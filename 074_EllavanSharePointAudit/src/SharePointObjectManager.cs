/*
 * Wraps one SharePoint farm to look up its web applications, site collections, webs, lists,
 * folders, features, solutions, servers and accounts by ID or URL, and turns those objects into
 * snapshot data. Most public lookups that take a farm ID first compare it with the held farm and
 * throw FarmNotFoundException on mismatch. Site lookups share one path: a factory opens an SPSite,
 * GetSiteCore turns not-found errors into null and can drop sites whose properties cannot be read,
 * and GetSiteCollection then checks the site belongs to the expected web application.
 * SnapshotBuilder feeds these lookups into SnapshotBuilderHelper and materializes the results as
 * lists.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Common.Logging;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Administration.Claims;
using Microsoft.SharePoint.UserCode;
using EllaVan.SharePoint.Audit.Services.Interfaces;
using Ellavan.SharePoint.Audit.Services.Interfaces;
using Ellavan.Spa.Common;
using Ellavan.SharePoint.Audit.Properties;

namespace Ellavan.SharePoint.Audit
{
	/// <summary>
	/// Holds the farm passed in and answers lookups against it; site objects it returns are
	/// disposable and owned by the caller.
	/// </summary>
	public class SharePointObjectManager
	{
		private static readonly ILog logger = SharePointLogManager.GetCurrentClassLogger();
		/// <summary>
		/// Null until GetBlockedSolutions first needs it, then reused by GetUserCodeService.
		/// </summary>
		private SPUserCodeService userCodeService;

		public SharePointObjectManager(SPFarm farm)
		{
			this.Farm = farm;
		}

		public static SPFarm GetLocalFarm()
		{
			return SPFarm.Local;
		}

		public IEnumerable<SPWebApplication> GetWebApplications(Guid farmId)
		{
			SharePointObjectManager.logger.TraceFormat(CultureInfo.InvariantCulture, "Get Web application objects for farm: {0}", new object[]
			{
				farmId
			});
			this.ValidateFarmId(farmId);
			// Only services that are SPWebService contribute; each yields its whole
			// WebApplications collection.
			IEnumerable<SPWebApplicationCollection> enumerable = from service in this.Farm.Services
			where service is SPWebService
			select (service as SPWebService).WebApplications;
			List<SPWebApplication> list = new List<SPWebApplication>();
			// Flattens the collections into one materialized list, e.g. two web services with two
			// applications each give a list of four.
			foreach (SPWebApplicationCollection current in enumerable)
			{
				list.AddRange(current);
			}
			return list;
		}

		public SPSiteCollection GetSites(Guid webAppId)
		{
			SharePointObjectManager.logger.TraceFormat(CultureInfo.InvariantCulture, "Get site objects for web application: {0}", new object[]
			{
				webAppId
			});
			return this.GetWebApplication(webAppId).Sites;
		}

		/// <summary>
		/// True only when the site's event receivers and administration site type can both be read.
		/// </summary>
		public bool IsSiteValid(SPSite site)
		{
			return SharePointObjectManager.TryGetProperties(site);
		}

		public HashSet<SharePointGroup> GetGroups(SiteKey siteKey)
		{
			SharePointObjectManager.logger.TraceFormat(CultureInfo.InvariantCulture, "Get groups for site: {0}", new object[]
			{
				siteKey.Id
			});
			HashSet<SharePointGroup> result;
			using (SPSite siteCollection = this.GetSiteCollection(siteKey, true))
			{
				// The hash set is built inside the using block so the groups are read while the
				// site is still open; each group is keyed by its ID as an invariant-culture
				// string.
				result = (from i in siteCollection.RootWeb.SiteGroups.Cast<SPGroup>()
				select new SharePointGroup(i.ID.ToString(CultureInfo.InvariantCulture))
				{
					LoginName = AuditLogHelper.GetPrincipalName(i)
				}).ConvertToHashSet<SharePointGroup>();
			}
			return result;
		}

		public HashSet<SharePointRole> GetRoles(SiteKey siteKey)
		{
			SharePointObjectManager.logger.TraceFormat(CultureInfo.InvariantCulture, "Get roles for site: {0}", new object[]
			{
				siteKey.Id
			});
			HashSet<SharePointRole> result;
			using (SPSite siteCollection = this.GetSiteCollection(siteKey, true))
			{
				// Role definitions come from the root web, each keyed by its ID widened to long.
				result = (from i in siteCollection.RootWeb.RoleDefinitions.Cast<SPRoleDefinition>()
				select new SharePointRole((long)i.Id)
				{
					Name = i.Name
				}).ConvertToHashSet<SharePointRole>();
			}
			return result;
		}

		/// <summary>
		/// Returns an open site the caller must dispose; on any exception here the site is disposed
		/// before the exception is rethrown.
		/// </summary>
		public SPSite GetSiteCollection(SiteKey siteKey, bool validateSite)
		{
			SPSite sPSite = this.TryGetSite(siteKey.Id, validateSite);
            SPSite result;
            try
			{
				// A found site must sit in the key's web application; when no site was found, a
				// missing web application is reported first, so an unknown web app gives
				// WebApplicationNotFoundException rather than SiteNotFoundException.
				if (sPSite != null ? sPSite.WebApplication.Id != siteKey.WebApplicationId : this.GetWebApplicationCore(siteKey.WebApplicationId) == null)
				{
					SharePointObjectManager.ThrowWebApplicationNotFoundException(siteKey.WebApplicationId);
				}
				if (sPSite == null)
				{
					throw new SiteNotFoundException(siteKey, "Invalid site collection ID.");
				}
				result = sPSite;
			}
			catch
			{
				if (sPSite != null)
				{
					sPSite.Dispose();
				}
				throw;
			}
			return result;
		}

		/// <summary>
		/// An iterator: the web application check and every site open happen only as the caller
		/// enumerates, and sites that are missing, invalid or in another web application are
		/// skipped silently.
		/// </summary>
		public IEnumerable<SPSite> GetSiteCollections(Guid webAppId, HashSet<Guid> sourceSites, bool validateSite)
		{
			SPWebApplication webApp = this.GetWebApplication(webAppId);
			foreach (Guid current in sourceSites)
			{
				SPSite site = this.TryGetSite(current, validateSite);
				if (site != null)
				{
					using (ResourceWrapper<SPSite> siteWrapper = WrappersHelper.CreateResourceWrapper(site, true))
					{
						if (site.WebApplication.Id == webApp.Id)
						{
							// Only a site whose web application ID matches is handed out, through
							// the wrapper's Detach.
							yield return siteWrapper.Detach();
						}
					}
				}
			}
			yield break;
		}

		public SPWeb GetWebSite(WebSiteKey webSiteKey)
		{
			SPWeb result;
			using (SiteWrapper siteWrapper = new SiteWrapper(webSiteKey.SiteKey, this.GetSiteCollection(webSiteKey.SiteKey, true), true))
			{
				result = siteWrapper.GetWebSite(webSiteKey.Id);
			}
			return result;
		}

		public SPList GetList(ListKey listKey)
		{
			WebSiteKey webSiteKey = listKey.WebSiteKey;
			WebSiteWrapper webSiteWrapper;
			SPList list;
			using (webSiteWrapper = new WebSiteWrapper(webSiteKey, this.GetWebSite(webSiteKey), true))
			{
				list = webSiteWrapper.GetList(listKey.Id, true);
			}
			return list;
		}

		/// <summary>
		/// Both an ArgumentException from the item lookup and an item with no folder end as
		/// ListItemNotFoundException.
		/// </summary>
		public SPFolder GetFolder(FolderKey folderKey)
		{
			SPList list = this.GetList(folderKey.ListKey);
			SPFolder sPFolder = null;
			try
			{
				sPFolder = list.GetItemByUniqueId(folderKey.Id).Folder;
			}
			catch (ArgumentException)
			{
				sPFolder = null;
			}
			if (sPFolder == null)
			{
				throw new ListItemNotFoundException(folderKey, "Invalid folder ID.");
			}
			return sPFolder;
		}

		public SPFeature GetFeature(Guid featureId)
		{
			SPFeature sPFeature = this.TryGetFeature(featureId);
			if (sPFeature == null)
			{
				throw new ArgumentException(Resources.InvalidFeature, "featureId");
			}
			return sPFeature;
		}

		/// <summary>
		/// Queries the content service for feature instances with this ID and keeps the first, or
		/// null if there are none; an ArgumentOutOfRangeException from the query is also treated as
		/// not found.
		/// </summary>
		public SPFeature TryGetFeature(Guid featureId)
		{
			SPFeature result;
			try
			{
				using (SPFeatureQueryResultCollection sPFeatureQueryResultCollection = SPWebService.ContentService.QueryFeatures(featureId))
				{
					result = sPFeatureQueryResultCollection.FirstOrDefault<SPFeature>();
				}
			}
			catch (ArgumentOutOfRangeException)
			{
				result = null;
			}
			return result;
		}

		/// <summary>
		/// Keeps only definitions whose scope is Farm.
		/// </summary>
		public IEnumerable<SPFeatureDefinition> GetFarmFeatureDefinitions()
		{
			return from i in this.Farm.FeatureDefinitions
			where i.Scope == SPFeatureScope.Farm
			select i;
		}

		public IEnumerable<SPServer> GetServers(Guid farmId)
		{
			this.ValidateFarmId(farmId);
			return this.Farm.Servers;
		}

		public SPWebApplication GetWebApplicationByUrl(Guid farmId, Uri uri)
		{
			this.ValidateFarmId(farmId);
			SPWebApplication sPWebApplication = SPWebApplication.Lookup(uri);
			if (sPWebApplication != null)
			{
				// Lookup can resolve a URL lying under an application, so the application is
				// returned only when the URI equals one of its alternate URLs; otherwise null.
				if (sPWebApplication.AlternateUrls.Any((SPAlternateUrl alternateUrl) => alternateUrl.Uri.Equals(uri)))
				{
					return sPWebApplication;
				}
			}
			return null;
		}

		/// <summary>
		/// The site is opened by URL and validated; if its own URL differs from the one given, for
		/// example because the URL points below the site root, the result is null.
		/// </summary>
		public SPSite GetSiteCollectionByUrl(Guid farmId, string url)
		{
			this.ValidateFarmId(farmId);
			return this.GetSiteCore(delegate
			{
				SPSite sPSite = new SPSite(url);
				if (!SharePointObjectManager.IsUrlEquals(url, sPSite.Url))
				{
					sPSite = null;
				}
				return sPSite;
			}, true);
		}

		/// <summary>
		/// Compares parsed Uri objects, not raw strings; a string that is not an absolute URI
		/// throws UriFormatException.
		/// </summary>
		private static bool IsUrlEquals(string left, string right)
		{
			Uri url = new Uri(right);
			Uri value = new Uri(left);
			return url.Equals(value);
		}

		public SPWeb GetWebSiteByUrl(Guid farmId, string url)
		{
			this.ValidateFarmId(farmId);
			using (SPSite sPSite = this.GetSiteCore(() => new SPSite(url), true))
			{
				if (sPSite != null)
				{
					using (SPWeb sPWeb = sPSite.OpenWeb())
					{
						if (sPWeb != null && SharePointObjectManager.IsUrlEquals(url, sPWeb.Url))
						{
							return sPWeb;
						}
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Null when the site cannot be opened or fails validation; the site is disposed in all
		/// cases once its web application has been read.
		/// </summary>
		public SPWebApplication GetWebApplicationBySiteId(Guid farmId, Guid siteId)
		{
			this.ValidateFarmId(farmId);
			SPSite sPSite = this.TryGetSite(siteId, true);
			SPWebApplication result = null;
			if (sPSite != null)
			{
				try
				{
					result = sPSite.WebApplication;
				}
				finally
				{
					sPSite.Dispose();
				}
			}
			return result;
		}

		private SPSite TryGetSite(Guid siteId, bool validateSite)
		{
			return this.GetSiteCore(() => new SPSite(siteId), validateSite);
		}

		/// <summary>
		/// Returns null when the factory throws FileNotFoundException or NullReferenceException, or
		/// when validation is asked for and the site fails it, in which case the site is disposed
		/// first.
		/// </summary>
		private SPSite GetSiteCore(Func<SPSite> getSite, bool validateSite)
		{
			SPSite sPSite = null;
			try
			{
				sPSite = getSite();
				if (validateSite && sPSite != null && !this.IsSiteValid(sPSite))
				{
					sPSite.Dispose();
					sPSite = null;
				}
			}
			catch (FileNotFoundException)
			{
			}
			catch (NullReferenceException)
			{
			}
			return sPSite;
		}

		/// <summary>
		/// Reading event receivers (forced by Any) and the administration site type throws
		/// FileNotFoundException or DirectoryNotFoundException on an unreadable site; those are
		/// logged at debug level and give false, while other exceptions propagate.
		/// </summary>
		private static bool TryGetProperties(SPSite result)
		{
			try
			{
				result.EventReceivers.Cast<SPEventReceiverDefinition>().Any<SPEventReceiverDefinition>();
				AdministrationSiteType administrationSiteType = result.AdministrationSiteType;
				return true;
			}
			catch (FileNotFoundException ex)
			{
				SharePointObjectManager.logger.DebugFormat(CultureInfo.InvariantCulture, "Cannot get properties for site : {0}. Error: {1}", new object[]
				{
					result.ID,
					ex.Message
				});
			}
			catch (DirectoryNotFoundException ex2)
			{
				SharePointObjectManager.logger.DebugFormat(CultureInfo.InvariantCulture, "Cannot get properties for site : {0}. Error: {1}", new object[]
				{
					result.ID,
					ex2.Message
				});
			}
			return false;
		}

		/// <summary>
		/// Checks the ID against the held farm and again against the farm of the local Central
		/// Administration application.
		/// </summary>
		public SPWebApplication GetCentralAdminWebApp(Guid farmId)
		{
			this.ValidateFarmId(farmId);
			SPAdministrationWebApplication local = SPAdministrationWebApplication.Local;
			if (local.Farm.Id != farmId)
			{
				throw new FarmNotFoundException(farmId, "Invalid farm ID.");
			}
			return local;
		}

		/// <summary>
		/// Throws WebApplicationNotFoundException instead of returning null.
		/// </summary>
		private SPWebApplication GetWebApplication(Guid webAppId)
		{
			SPWebApplication webApplicationCore = this.GetWebApplicationCore(webAppId);
			if (webApplicationCore == null)
			{
				SharePointObjectManager.ThrowWebApplicationNotFoundException(webAppId);
			}
			return webApplicationCore;
		}

		private SPWebApplication GetWebApplicationCore(Guid webAppId)
		{
			// The farm lookup by ID gives null when the object is absent or is not a web
			// application.
			return this.Farm.GetObject(webAppId) as SPWebApplication;
		}

		private static void ThrowWebApplicationNotFoundException(Guid webAppId)
		{
			throw new WebApplicationNotFoundException(webAppId, "Invalid web application id.");
		}

		public SPFarmManagedAccountCollection GetFarmManagedAccounts()
		{
			return new SPFarmManagedAccountCollection(this.Farm);
		}

		public IEnumerable<SPSolution> GetSolutions()
		{
			SharePointObjectManager.logger.TraceFormat(CultureInfo.InvariantCulture, "Get farm solutions (farm: {0})", new object[]
			{
				this.Farm.Id
			});
			return this.Farm.Solutions;
		}

		public IEnumerable<SPBlockedSolution> GetBlockedSolutions(Guid farmId)
		{
			SharePointObjectManager.logger.TraceFormat(CultureInfo.InvariantCulture, "Get blocked farm solutions (farm: {0})", new object[]
			{
				farmId
			});
			this.ValidateFarmId(farmId);
			return this.GetUserCodeService().BlockedSolutions;
		}

		public SPSolution FindSolution(Guid solutionId)
		{
			SharePointObjectManager.logger.TraceFormat(CultureInfo.InvariantCulture, "Find farm solution for id {0}", new object[]
			{
				solutionId
			});
			// Indexes the farm's solution collection by ID.
			return this.Farm.Solutions[solutionId];
		}

		public Version GetSharePointBuildVersion()
		{
			SharePointObjectManager.logger.TraceFormat(CultureInfo.InvariantCulture, "Find SharePoint version id (farm: {0})", new object[]
			{
				this.Farm.Id
			});
			return this.Farm.BuildVersion;
		}

		public SPQuotaTemplateCollection GetQuotaTemplates()
		{
			return SPWebService.ContentService.QuotaTemplates;
		}

		public SPProcessAccount GetFarmAccount(Guid farmId)
		{
			this.ValidateFarmId(farmId);
			return this.Farm.DefaultServiceAccount;
		}

		private SPUserCodeService GetUserCodeService()
		{
			// Created on first call and cached on this instance for later calls.
			return this.userCodeService ?? (this.userCodeService = new SPUserCodeService(this.Farm));
		}

		public SPFarm Farm { get; private set; }

		/// <summary>
		/// Throws FarmNotFoundException unless the ID equals the held farm's ID.
		/// </summary>
		public void ValidateFarmId(Guid farmId)
		{
			if (this.Farm.Id != farmId)
			{
				throw new FarmNotFoundException(farmId, "Invalid farm id.");
			}
		}
	}

	/// <summary>
	/// Builds snapshot data for sites, web applications, the farm and servers from the manager's
	/// lookups.
	/// </summary>
	internal class SnapshotBuilder
	{
		private static readonly ILog logger = SharePointLogManager.GetCurrentClassLogger();
		private SharePointObjectManager dataManager;

		public SnapshotBuilder(SharePointObjectManager dataManager)
		{
			this.dataManager = dataManager;
		}

		public ICollection<SiteData> GetSitesSnapshotData(Guid webAppId, HashSet<Guid> sitesId)
		{
			SnapshotBuilderHelper helper = new SnapshotBuilderHelper(this.dataManager);
			// Sites are opened without validation; ToList enumerates the lazy site sequence at
			// once, so every site is read before returning.
			return (from site in this.dataManager.GetSiteCollections(webAppId, sitesId, false).AsSafeEnumerable<SPSite>()
			select helper.GetSiteSnapshotData(site)).ToList<SiteData>();
		}

		public ICollection<WebAppData> GetWebAppsSnapshotData(Guid farmId)
		{
			// GetWebApplications validates the farm ID before any conversion.
			return (from webApp in this.dataManager.GetWebApplications(farmId)
			select SnapshotBuilderHelper.GetWebAppSnapshotData(webApp)).ToList<WebAppData>();
		}

		public FarmData GetFarmData(Guid farmId)
		{
			// Validated here because GetFarmData takes no farm ID.
			this.dataManager.ValidateFarmId(farmId);
			SnapshotBuilderHelper snapshotBuilderHelper = new SnapshotBuilderHelper(this.dataManager);
			return snapshotBuilderHelper.GetFarmData();
		}

		public ICollection<ServerData> GetServersData(Guid farmId)
		{
			// GetServers validates the farm ID; each server is converted to ServerData.
			return (from s in this.dataManager.GetServers(farmId)
			select SnapshotBuilderHelper.GetServersData(s)).ToList<ServerData>();
		}
	}
}

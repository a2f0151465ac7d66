/*
 * Serves state-in-time data over WCF: the farm, its web applications, site collections, web sites
 * and site content, plus an operation that stores a new configuration. The constructor builds one
 * SharePointObjectManager for the local farm under elevated privileges and a
 * SitConfigurationProvider over it, and every operation shares both. Each read builds a new
 * SitDataManager from the provider's current configuration, so a configuration saved by
 * UpdateConfiguration applies to the next read. Every operation runs through an Execute overload
 * that logs start and end, runs the work elevated, and logs and rethrows failures.
 */
namespace Ellavan.SharePoint.Audit.Services
{
	using System;
	using System.Collections.Generic;
	using System.ServiceModel;
	using System.ServiceModel.Activation;

	using Common.Logging;

	using Microsoft.SharePoint;
	using Microsoft.SharePoint.Client.Services;

	using Ellavan.Spa.Common.Services;
	using Ellavan.SharePoint.Audit.Sit;
	using Ellavan.SharePoint.Audit.Services.Interfaces;
	using Ellavan.SharePoint.Audit.Services.Interfaces.StateInTime;
	using Ellavan.SharePoint.Audit.Services.Interfaces.StateInTime.Configuration;
	using Ellavan.SharePoint.Audit.Services.Interfaces.StateInTime.Objects;
	using EllaVan.SharePoint.Audit.Services.Interfaces;

	[BasicHttpBindingServiceMetadataExchangeEndpoint]
	[AspNetCompatibilityRequirements(
		RequirementsMode = AspNetCompatibilityRequirementsMode.Required)]
	[ErrorHandlerBehavior(
		typeof(ErrorHandler<SharePointLogManager>),
		DefaultExceptionType = typeof(ServerRuntimeException))]
	public class StateInTimeService : IStateInTimeService
	{
		private static readonly ILog logger = SharePointLogManager.GetCurrentClassLogger();
		private readonly SharePointObjectManager dataManager;
		private readonly SitConfigurationProvider provider;

		public StateInTimeService()
		{
			// Built once per service instance, so every operation on this instance reads the same
			// local farm through the same manager.
			dataManager = SecurityUtils.RunWithElevatedPrivileges(() => new SharePointObjectManager(SharePointObjectManager.GetLocalFarm()), logger);
			provider = new SitConfigurationProvider(dataManager);
		}

		public STFarm GetFarm()
		{
			string tag = "GetFarm";
			return Execute(() =>
				{
					var sitManager = new SitDataManager(provider.GetConfiguration());
					return sitManager.GetFarm();
				}, tag);
		}

		public ICollection<STWebApplication> GetWebApplications()
		{
			string tag = "GetWebApplications";
			return Execute(() =>
				{
					// The configuration is read again on each call rather than cached, so an
					// update made between calls is picked up.
					var sitManager = new SitDataManager(provider.GetConfiguration());
					return sitManager.GetWebApplications();
				}, tag);
		}

		public ICollection<STSiteCollection> GetSiteCollections(Guid webApp)
		{
			string tag = string.Format("GetSiteCollections({0})", webApp);
			return Execute(() =>
				{
					var sitManager = new SitDataManager(provider.GetConfiguration());
					return sitManager.GetSiteCollections(webApp);
				}, tag);
		}

		public ICollection<STWebSite> GetWebSites(SiteKey site)
		{
			// The tag carries the keys for tracing, for example GetWebSites(<web application
			// id>|<site id>). It is built before Execute runs, so an exception raised while
			// building it is not logged by Execute.
			string tag = string.Format("GetWebSites({0}|{1})", site.WebApplicationId, site.Id);
			return Execute(() =>
				{
					var sitManager = new SitDataManager(provider.GetConfiguration());
					return sitManager.GetWebSites(site);
				}, tag);
		}

		public ICollection<SiteContentObject> GetSiteContent(WebSiteKey web)
		{
			string tag = string.Format("GetSiteContent({0}|{1}|{2})", web.SiteKey.WebApplicationId, web.SiteKey.Id, web.Id);
			return Execute(() =>
				{
					var sitManager = new SitDataManager(provider.GetConfiguration());
					return sitManager.GetSiteContent(web);
				}, tag);
		}

		public void UpdateConfiguration(SitConfiguration configuration)
		{
			string tag = "UpdateConfiguration";
			Execute(() =>
			{
				provider.SetConfiguration(configuration);
			}, tag);
		}

		/// <summary>
		/// Returns the value of func run under elevated privileges. The start and end lines bracket
		/// every call, and the end line is written even when the call fails.
		/// </summary>
		private TResult Execute<TResult>(Func<TResult> func, string tag)
		{
			logger.InfoFormat("Start execute {0}", tag);
			try
			{
				return SecurityUtils.RunWithElevatedPrivileges(func, logger);
			}
			catch(Exception e)
			{
				logger.ErrorFormat("Error execute {0}. {1}", tag, e);
				// A bare throw rethrows the original exception with its stack trace, so the caller
				// and the service's ErrorHandler attribute still see it after it has been logged
				// here.
				throw;
			}
			finally
			{
				logger.InfoFormat("End execute {0}", tag);
			}
		}

		/// <summary>
		/// The same logging and elevation as the generic overload, for work that returns nothing.
		/// The action is wrapped in a delegate before it is passed to RunWithElevatedPrivileges.
		/// </summary>
		private void Execute(Action action, string tag)
		{
			logger.InfoFormat("Start execute {0}", tag);
			try
			{
				SecurityUtils.RunWithElevatedPrivileges(delegate
				{
					action();
				}, logger);
			}
			catch(Exception e)
			{
				logger.ErrorFormat("Error execute {0}. {1}", tag, e);
				throw;
			}
			finally
			{
				logger.InfoFormat("End execute {0}", tag);
			}
		}
	}
}

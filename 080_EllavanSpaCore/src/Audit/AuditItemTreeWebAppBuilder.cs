/*
 * Builds the audit tree from an explicit list of web application URLs. Each URL is resolved to a
 * web application, and unresolved URLs are logged and skipped. Resolved web apps whose zone URLs
 * match a web-application filter are dropped. Each remaining web app becomes a web-app item with
 * site items from GetSiteItems, flagged as central administration when its id matches.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.ServiceModel;
using Common.Logging;
using Ellavan.SharePoint.Audit.Services.Interfaces;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core.Logging;
using Ellavan.Spa.Common.Data;
using Ellavan.Spa.Core.Logging;
using Ellavan.Spa.Services.Interfaces;

namespace Ellavan.Spa.Core.Audit
{
	public class AuditItemTreeWebAppBuilder : AuditItemTreeBuilder
	{
		/// <summary>
		/// Case-insensitive, so URLs differing only in case are looked up once.
		/// </summary>
		private readonly HashSet<string> _webUrls = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private static readonly ILog Log = LogManager.GetCurrentClassLogger();

        public AuditItemTreeWebAppBuilder(ISharePointDataService service, IAuditItemFactory factory, IEnumerable<string> webUrls, IEnumerable<CustomAuditItem> excludeItems, IDataSetWriter<LogEventInfo> logWriter, CancellationToken cancellationToken)
            : base(service, factory, excludeItems, logWriter, cancellationToken)
		{
			_webUrls.Assign(webUrls);
		}

		protected override IEnumerable<WebAppAuditItem> GetWebAppItems(Guid farmId)
		{
            WebApplication centralAdmin = GetCentralAdminWebApp(farmId);

			ThrowIfCancellationRequested();

			// Unlike the farm builder, central administration is not added automatically. It
			// appears only if one of the listed URLs resolves to it.
			return GetWebApps(farmId)
					.Select(x =>
					{
						ThrowIfCancellationRequested();

						return CreateWebAppItem(
							x,
							GetSiteItems(x, centralAdmin.Id == x.Id),
							centralAdmin.Id == x.Id
							);
					})
					.ToList();
		}

		private IEnumerable<WebApplication> GetWebApps(Guid farmId)
		{
			string webUrl = null;
			var result = new List<WebApplication>();

			foreach (var url in _webUrls)
			{
				webUrl = url;

				ThrowIfCancellationRequested();

				WebApplication webApp = GetWebApp(farmId, webUrl);
				// Null comes either from the service or after a caught fault, so a fault also
				// leads to this second log entry.
				if (webApp == null)
				{
					Log.Error(string.Format(CultureInfo.InvariantCulture, "Could not get WebApplication for url: {0}", webUrl));
					LogUtils.LogEvent(GetLogWriter(), EventsHelper.CannotGetWebApplicationByUrlEvent(webUrl));
					continue;
				}
                // No audit type is passed, so only plain web-application exclusions apply.
                if (!IsFilteredAny(GetWebAppUrlsForAllZones(webApp), SharePointObjectType.WebApplication))
                {
                    result.Add(webApp);
                }
            }
			return result;

		}

		private WebApplication GetWebApp(Guid farmId, string webUrl)
		{
			try
			{
				return GetService().GetWebApplicationByUrl(farmId, webUrl);
			}
			catch (FaultException<EllaVan.SharePoint.Audit.Services.Interfaces.FarmNotFoundException> e)
			{
                OnWebApplicationByUrlError(farmId, webUrl, e);
			}
			catch (FaultException<EllaVan.SharePoint.Audit.Services.Interfaces.ServerRuntimeException> ex)
			{
				Log.Error(string.Format(CultureInfo.InvariantCulture, "Could not get IWebApplication for FarmId {0}.", farmId), ex);
			}
			return null;
		}

        private void OnWebApplicationByUrlError(Guid farmId, string webUrl, Exception ex)
        {
            Log.Error(string.Format(CultureInfo.InvariantCulture, "Could not get IWebApplication for FarmId {0}.", farmId), ex);
            // The event records the requested URL and the fault message, while the log line
            // carries only the farm id.
            LogUtils.LogEvent(GetLogWriter(), EventsHelper.GetWebApplicationByUrlUnexpectedError(webUrl, ex.Message));
        }
	}
}

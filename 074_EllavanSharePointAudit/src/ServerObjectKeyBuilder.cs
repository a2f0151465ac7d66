using Microsoft.SharePoint;

using Ellavan.SharePoint.Audit.Services.Interfaces;

namespace Ellavan.SharePoint.Audit
{
    internal static class ServerObjectKeyBuilder
    {
        /// <summary>
        /// Site ids alone are not treated as unique, so the web application id is part of the key.
        /// </summary>
        public static SiteKey GetSiteKey(SPSite site)
        {
            // Create unique site key value based on site id and web application id.
            return new SiteKey(site.ID, site.WebApplication.Id);
        }

        /// <summary>
        /// A web key nests its site key, so webs in different sites never share a key.
        /// </summary>
        public static WebSiteKey GetWebSiteKey(SPWeb webSite)
        {
            return new WebSiteKey(webSite.ID, GetSiteKey(webSite.Site));
        }
    }
}

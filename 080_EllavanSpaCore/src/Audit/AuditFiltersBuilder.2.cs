using System;
using System.Collections.Generic;
using Ellavan.SharePoint.Audit.Services.Interfaces;
using Ellavan.SharePoint.Audit.Services.Interfaces.Omits;
using Ellavan.Spa.Common;
using Ellavan.Spa.Core.Configurations;
using Ellavan.Spa.Services.Interfaces;

namespace Ellavan.Spa.Core.Audit
{
    /// <summary>
    /// The event queries of a farm's audited site collections, one per site whose last collected
    /// event of the kind is older than the end of the range: content events from the site's last
    /// content event, security events where security is audited, view events where views are.
    /// </summary>
    public partial class AuditFiltersBuilder
    {
        public HashSet<AuditEventFilter> GetAuditFilters(FarmAuditItem farmAuditItem, HashSet<OmitRule> excludedOmits)
        {
            return BuildFilters(farmAuditItem,
                (site, webApp) => site.Status.State == AuditItemState.Started && site.LastAuditEventTime < _endTime,
                (site, webAppId) => CreateCommonFilter(site, webAppId, site.LastAuditEventTime, _endTime, _rowLimit, excludedOmits));
        }

        public HashSet<SecurityEventFilter> GetSecurityFilters(FarmAuditItem farmAuditItem, HashSet<OmitRule> excludedOmits)
        {
            return BuildFilters(farmAuditItem, SecurityFilterPredicate,
                (site, webAppId) => CreateSecurityFilter(site, webAppId, site.LastSecurityEventTime, _endTime, _rowLimit, excludedOmits));
        }

        /// <summary>
        /// Sites of the Central Administration web application are asked for under its own id.
        /// </summary>
        public HashSet<ViewEventFilter> GetAuditViewFilters(ICreationPolicy<CustomResourceWrapper<ISharePointDataService>> serviceFactory, FarmAuditItem farmAuditItem, HashSet<string> excludedLocations, HashSet<OmitRule> excludedOmits)
        {
            var centralAdministration = new HashSet<Guid>();
            if (farmAuditItem != null)
            {
                foreach (var webApp in farmAuditItem.WebApps)
                {
                    if (webApp.IsCentralAdministration)
                    {
                        centralAdministration.Add(webApp.Id);
                    }
                }
            }
            return BuildFilters(farmAuditItem,
                (site, webApp) => ViewFilterPredicate(site, webApp) || IsViewFilterAnyChildObjectIsAudit(site, webApp),
                (site, webAppId) => CreateViewFilter(site,
                    centralAdministration.Contains(webAppId) ? GetCentralWebAppId(serviceFactory, site.Id) : webAppId,
                    site.LastViewEventTime, _endTime, _rowLimit, excludedLocations, excludedOmits, serviceFactory));
        }
    }
}

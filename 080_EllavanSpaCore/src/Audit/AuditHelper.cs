/*
 * Copies each site's last security, view and audit event times from one monitored configuration
 * onto the site with the same key in another.
 */
namespace Ellavan.Spa.Core.Audit;

using System;
using Ellavan.Spa.Common;
using Ellavan.Spa.Core.Configurations;
using Ellavan.Spa.Services.Interfaces;

public static class AuditHelper
{
    public static void UpdateLastEventTime(
        MonitoredConfiguration source,
        MonitoredConfiguration dest
    )
    {
        // Both null checks run before any site is touched, so a null argument leaves dest
        // unchanged.
        if (source == null)
        {
            throw new ArgumentNullException(nameof(source));
        }
        if (dest == null)
        {
            throw new ArgumentNullException(nameof(dest));
        }
        var sourceConfig = source.Farm.ToList();
        var destConfig = dest.Farm.ToList();
        foreach (var item in sourceConfig.Sites)
        {
            var siteItem = destConfig.Sites.TryGetValue(item.Key, (SiteAuditItem)null);
            // Sites found only in source are skipped, not added, so dest keeps its own set of
            // sites.
            if (siteItem == null)
            {
                continue;
            }
            siteItem.UpdateLastSecurityEventTime(item.Value.LastSecurityEventTime);
            siteItem.UpdateLastViewEventTime(item.Value.LastViewEventTime);
            siteItem.UpdateLastAuditEventTime(item.Value.LastAuditEventTime);
        }
    }
}

/*
 * Declares a factory whose Create overloads build audit items for a snapshot, farm, web
 * application, site or web site; the site and web overloads also take a central administration
 * flag.
 */
using Ellavan.SharePoint.Audit.Services.Interfaces;
using Ellavan.Spa.Services.Interfaces;

namespace Ellavan.Spa.Core.Audit
{
    public interface IAuditItemFactory
    {
        SnapshotAuditItem Create();
        FarmAuditItem Create(Farm source);
        WebAppAuditItem Create(WebApplication source);
        SiteAuditItem Create(Site source, bool isCentralAdministration, bool setOperations);
        WebAuditItem Create(WebSiteConfiguration source, bool isCentralAdministration);
    }
}

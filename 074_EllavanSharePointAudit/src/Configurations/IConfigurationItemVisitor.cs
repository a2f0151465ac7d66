/*
 * Visitor with one overload per configuration level, each taking a site, web or list wrapper
 * together with its matching audit configuration.
 */
using Ellavan.SharePoint.Audit.Services.Interfaces;

namespace Ellavan.SharePoint.Audit.Configurations
{
    internal interface IConfigurationItemVisitor
    {
        void Visit(SiteWrapper site, SiteAuditConfiguration configuration);
        void Visit(WebSiteWrapper webSite, WebAuditConfiguration configuration);
        void Visit(ListWrapper list, ListAuditConfiguration configuration);
    }



}

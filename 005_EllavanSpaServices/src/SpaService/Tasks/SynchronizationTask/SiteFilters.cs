/*
 * Groups the audit, security and view event filters that apply to one site, identified by its
 * SiteKey. The constructor starts all three lists empty. Callers fill them through the returned
 * list references, since only the setters are private.
 */
using System.Collections.Generic;
using Ellavan.SharePoint.Audit.Services.Interfaces;

namespace Ellavan.Spa.Services.SpaService.Tasks.SynchronizationTask
{
    class SiteFilters
    {
        public SiteFilters(SiteKey siteKey)
        {
            this.SiteKey = siteKey;

            AuditFilters = new List<AuditEventFilter>();
            SecurityFilters = new List<SecurityEventFilter>();
            ViewFilters = new List<ViewEventFilter>();
        }

        public SiteKey SiteKey { get; private set; }
        public List<AuditEventFilter> AuditFilters { get; private set; }
        public List<SecurityEventFilter> SecurityFilters { get; private set; }
        public List<ViewEventFilter> ViewFilters { get; private set; }

    }
}

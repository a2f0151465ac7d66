/*
 * Builds a tree that holds only the farm's central administration web application and all of its
 * sites, which are never filtered out by the exclusion rules.
 */
using System;
using System.Collections.Generic;

using Ellavan.Spa.Common;
using Ellavan.Spa.Services.Interfaces;

namespace Ellavan.Spa.Core.Audit {
    public partial class AuditItemTreeCentralAdminBuilder : AuditItemTreeBuilder {
        protected override IEnumerable<WebAppAuditItem> GetWebAppItems(Guid farmId) {
            var centralAdminWebApp = this.GetCentralAdminWebApp(farmId);
            // Checked after the central administration lookup, before the sites are requested and
            // any items are created.
            this.ThrowIfCancellationRequested();

            return new List<WebAppAuditItem> {
                this.CreateWebAppItem(
                    centralAdminWebApp,
                    this.GetSiteItems(centralAdminWebApp, true),
                    isCentralAdministration: true
                )};
        }
    }
}

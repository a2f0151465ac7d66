/*
 * Collects the change items found between two snapshots, grouped by farm, web application, site
 * and server. The constructor creates every collection empty, and the setters are private. Callers
 * can therefore add items without null checks but cannot replace a collection.
 */
using System;
using System.Collections.Generic;
using Ellavan.Spa.Common.Data;
using Ellavan.SharePoint.Audit.Services.Interfaces;

namespace Ellavan.Spa.Core.Audit.Snapshot
{
    public class SPSnapshotChanges
    {
        public SPSnapshotChanges()
        {
            FarmChanges = new List<ChangeItem<FarmData>>();
            WebAppChanges = new List<ChangeItem<WebAppData>>();
            SitesChanges = new List<ChangeItem<SiteData>>();
            ServersChanges = new List<ChangeItem<ServerData>>();
            ParentWebApps = new Dictionary<Guid, ChangeItem<WebAppData>>();
        }

        public ICollection<ChangeItem<FarmData>> FarmChanges { get; private set; }

        public ICollection<ChangeItem<WebAppData>> WebAppChanges { get; private set; }

        public ICollection<ChangeItem<SiteData>> SitesChanges { get; private set; }

        public ICollection<ChangeItem<ServerData>> ServersChanges { get; private set; }

        /// <summary>
        /// Web application change items keyed by Guid; the backing Dictionary throws on Add with a
        /// key that is already present.
        /// </summary>
        public IDictionary<Guid, ChangeItem<WebAppData>> ParentWebApps { get; private set; }
    }
}

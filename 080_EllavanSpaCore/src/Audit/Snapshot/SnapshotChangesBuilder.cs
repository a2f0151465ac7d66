/*
 * Gathers every snapshot change for one compare run by passing farm, server, web application and
 * site collection ChangeItems to their own builders. All builders share the same timestamp,
 * location and error handler. Site collections that belong to web application changes for which
 * IsComparable is false are left out of the site pass. At the end, Modified changes with no
 * details are filtered away. The builders run eagerly inside GetChanges because the results are
 * copied into a list, but that final filter is deferred until the caller enumerates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.SharePoint.Audit.Services.Interfaces;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Data;
using Ellavan.Spa.Common.Data.Snapshot;

namespace Ellavan.Spa.Core.Audit.Snapshot
{
    internal class SnapshotChangesBuilder
    {
        private readonly DateTime timestamp;
        private readonly string whereChanged;
        private readonly ICompareSnapshotItemErrorHandler errorHandler;

        /// <summary>
        /// Invariant culture is handed to the farm, web application and site builders, so the
        /// values they format do not depend on the machine's culture.
        /// </summary>
        private static readonly IFormatProvider FormatProvider = System.Globalization.CultureInfo.InvariantCulture;

        public SnapshotChangesBuilder(DateTime timestamp, string whereChanged, ICompareSnapshotItemErrorHandler errorHandler)
        {
            this.timestamp = timestamp;
            this.whereChanged = whereChanged;
            this.errorHandler = errorHandler;
        }

        public IEnumerable<SnapshotChange> GetChanges(SPSnapshotChanges spChanges)
        {
            if (spChanges == null)
                throw new ArgumentNullException(nameof(spChanges));

            // These SelectMany queries are lazy; the builders actually run when AddRange
            // enumerates them below, in farm, server, web application, site order.
            var farmChanges =
                spChanges.FarmChanges.SelectMany(GetFarmChanges);
            var serverChanges =
                spChanges.ServersChanges.SelectMany(serverChange => {
                    return new ServerChangeBuilder(whereChanged, timestamp, errorHandler).GetChanges(serverChange);
                });
            var webAppChanges =
                spChanges.WebAppChanges.SelectMany(webAppChange =>
                {
                    return new WebApplicationChangeBuilder(whereChanged, timestamp, FormatProvider, errorHandler).GetChanges(webAppChange);
                });
            // Ids of site collections listed under non-comparable web application changes; site
            // changes whose ids fall in this set are skipped.
            var overlappedSites = GetOverlappedSites(spChanges.WebAppChanges);
            var siteColChanges =
                spChanges.SitesChanges.Where(x => IsOverlappingWebApp(x, overlappedSites)).SelectMany(x => GetSiteCollectionChanges(x, spChanges.ParentWebApps));

            var res = new List<SnapshotChange>();
            res.AddRange(farmChanges);
            res.AddRange(serverChanges);
            res.AddRange(webAppChanges);
            res.AddRange(siteColChanges);
            // For example, a Modified change with zero details is dropped, while Added or Removed
            // changes stay even with empty details.
            return res.Where(x => !IsEmptyDetailsChange(x));
        }

        private static HashSet<Guid> GetOverlappedSites(IEnumerable<ChangeItem<WebAppData>> webAppChanges)
        {
            HashSet<Guid> result = new HashSet<Guid>();

            foreach (var change in webAppChanges)
            {
                // Only non-comparable changes add ids, taken from both the new and the old value,
                // so a site listed on either side is matched.
                if (change.IsComparable()) continue;

                if (change.NewValue != null)
                    result.AddRange(change.NewValue.SiteCollections);
                if (change.OldValue != null)
                    result.AddRange(change.OldValue.SiteCollections);
            }

            return result;
        }

        private IEnumerable<SnapshotChange> GetFarmChanges(ChangeItem<FarmData> farmChange)
        {
            var builder = new FarmChangeBuilder(whereChanged, timestamp, FormatProvider, errorHandler);
            return builder.GetChanges(farmChange);
        }

        private IEnumerable<SnapshotChange> GetSiteCollectionChanges(ChangeItem<SiteData> siteChange, IDictionary<Guid, ChangeItem<WebAppData>> parentWebApps)
        {
            var builder = new SiteChangeBuilder(parentWebApps, timestamp, FormatProvider, errorHandler);
            return builder.GetChanges(siteChange);
        }

        // Get rid of changes with empty details
        private static bool IsEmptyDetailsChange(SnapshotChange x)
        {
            // Only Modified changes are tested; Details must be non-null for Modified changes or
            // this throws.
            if (x.ChangeType == ChangeType.Modified && x.Details.Count <= 0)
                return true;

            return false;
        }

        private static bool IsOverlappingWebApp(ChangeItem<SiteData> siteChange, HashSet<Guid> overlappedSites)
        {
            // True means the site change is kept for the site collection pass.
            return !IsServersWebApp(siteChange, overlappedSites);
        }

        private static bool IsServersWebApp(ChangeItem<SiteData> siteChange, HashSet<Guid> overlappedSites)
        {
            // The new value's id is checked first and the old one only as a fallback; with both
            // values null, the change is kept.
            if (siteChange.NewValue != null && overlappedSites.Contains(siteChange.NewValue.Id))
            {
                return true;
            }
            if (siteChange.OldValue != null)
            {
                return overlappedSites.Contains(siteChange.OldValue.Id);
            }
            return false;
        }
    }
}

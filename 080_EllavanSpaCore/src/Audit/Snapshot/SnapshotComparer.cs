/*
 * Compares two snapshot accessors and gathers farm, site collection, web application and server
 * differences into one SPSnapshotChanges. The site collection step runs before the web application
 * step because the web app comparison is given the set of changed site ids built from
 * SitesChanges, together with the result's ParentWebApps. That lets unchanged web apps that hold
 * changed site collections still appear. ReadData pulls records lazily, and UpdateFlattenedChanges
 * fills a map of web app change items keyed by site collection id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.SharePoint.Audit.Services.Interfaces;
using Ellavan.Spa.Core.Reports;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Data;

namespace Ellavan.Spa.Core.Audit.Snapshot
{
    public static partial class SnapshotComparer
    {
        /// <summary>
        /// Both snapshots must be non-null, and the token is passed to every comparison step.
        /// </summary>
        public static SPSnapshotChanges CompareSnapshots(ISnapshotAccessor previousSnapshot, ISnapshotAccessor currentSnapshot, CancellationToken cancellationToken)
        {
            if (previousSnapshot == null)
                throw new ArgumentNullException(nameof(previousSnapshot));
            if (currentSnapshot == null)
                throw new ArgumentNullException(nameof(currentSnapshot));

            // The result is filled in place, so the web app step can read SitesChanges and
            // ParentWebApps from it after the earlier steps.
            var changesRes = new SPSnapshotChanges();

            //calculate farm changes
            changesRes.FarmChanges.Assign(CompareFarms(previousSnapshot, currentSnapshot, cancellationToken));

            //calculate site collections changes
            changesRes.SitesChanges.Assign(CompareSiteCollections(previousSnapshot, currentSnapshot, cancellationToken));

            //calculate web application changes - add to the representation non changed web apps that contain changed site collections
            changesRes.WebAppChanges.Assign(CompareWebApps(previousSnapshot, currentSnapshot, FindChangedSites(changesRes.SitesChanges), changesRes.ParentWebApps, cancellationToken));

            //calculate servers changes
            changesRes.ServersChanges.Assign(CompareServers(previousSnapshot, currentSnapshot, cancellationToken));

            return changesRes;
        }

        private static IEnumerable<T> ReadData<T>(IDataSetReader<T> reader, CancellationToken cancellationToken) where T : class
        {
            while (!reader.IsEof())
            {
                // The token is checked before each record, so cancellation stops enumeration at
                // the next pull; an empty reader yields nothing.
                cancellationToken.ThrowIfCancellationRequested();
                yield return reader.GetNextRecord();
            }
        }

        private static HashSet<Guid> FindChangedSites(IEnumerable<ChangeItem<SiteData>> siteCollections)
        {
            //calculate changed SiteCollectionIds
            IEnumerable<Guid> changedSiteIds;
            changedSiteIds = siteCollections.Where(add => add.OldValue != null).Select(add => ((ObjectIdentifier)add.OldValue).Id);
            IEnumerable<Guid> addUrls = siteCollections.Where(add => add.NewValue != null).Select(add => ((ObjectIdentifier)add.NewValue).Id);
            changedSiteIds = changedSiteIds.Concat(addUrls);
            // Ids from both sides are merged and deduplicated. A modified site A with both values
            // contributes A once, an added site B comes only from NewValue, and a removed site C
            // comes only from OldValue.
            return changedSiteIds.ToHashSet();
        }

        private static void UpdateFlattenedChanges(IDictionary<Guid, ChangeItem<WebAppData>> flattenedWebAppChanges, IEnumerable<Guid> siteIds, WebAppData currentWebApp, Action<ChangeItem<WebAppData>, WebAppData> updateAction)
        {
            foreach (var siteCollectionId in currentWebApp.SiteCollections.Intersect(siteIds))
            {
                // Entries are keyed by site collection id, not web app id. A missing entry is
                // created empty, so updateAction always gets an item.
                var flattenedChanges = flattenedWebAppChanges.TryGetValue(siteCollectionId, null);
                if (flattenedChanges == null)
                {
                    //if not changed, we should add a representation for it
                    flattenedChanges = new ChangeItem<WebAppData>();
                    flattenedWebAppChanges.Add(siteCollectionId, flattenedChanges);
                }
                updateAction(flattenedChanges, currentWebApp);
            }
        }
    }
}

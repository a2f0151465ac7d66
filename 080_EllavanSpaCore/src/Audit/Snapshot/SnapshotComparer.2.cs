using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.SharePoint.Audit.Services.Interfaces;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Data;
using Ellavan.Spa.Common.Data.Snapshot;
using Ellavan.Spa.Core.Reports;

namespace Ellavan.Spa.Core.Audit.Snapshot
{
    /// <summary>
    /// Each kind of data is read from both snapshots, ordered by id and paired: only in the
    /// previous one (removed), only in the current one (added), or in both (for the change
    /// builders to compare). A snapshot that does not exist yet reads as empty.
    /// </summary>
    public static partial class SnapshotComparer
    {
        private static IEnumerable<ChangeItem<FarmData>> CompareFarms(ISnapshotAccessor previous, ISnapshotAccessor current, CancellationToken cancellationToken)
        {
            return Compare(previous, current, x => x.GetFarmData(), cancellationToken).ToList();
        }

        private static IEnumerable<ChangeItem<SiteData>> CompareSiteCollections(ISnapshotAccessor previous, ISnapshotAccessor current, CancellationToken cancellationToken)
        {
            return Compare(previous, current, x => x.GetSitesData(), cancellationToken).ToList();
        }

        private static IEnumerable<ChangeItem<ServerData>> CompareServers(ISnapshotAccessor previous, ISnapshotAccessor current, CancellationToken cancellationToken)
        {
            return Compare(previous, current, x => x.GetServersData(), cancellationToken).ToList();
        }

        /// <summary>
        /// Also records, for every changed site collection, the web application that holds it in
        /// each snapshot.
        /// </summary>
        private static IEnumerable<ChangeItem<WebAppData>> CompareWebApps(ISnapshotAccessor previous, ISnapshotAccessor current, HashSet<Guid> changedSites, IDictionary<Guid, ChangeItem<WebAppData>> parentWebApps, CancellationToken cancellationToken)
        {
            var oldApps = Read(previous, x => x.GetWebAppsData(), cancellationToken).ToList();
            var newApps = Read(current, x => x.GetWebAppsData(), cancellationToken).ToList();
            oldApps.ForEach(x => UpdateFlattenedChanges(parentWebApps, changedSites, x, (change, app) => change.OldValue = app));
            newApps.ForEach(x => UpdateFlattenedChanges(parentWebApps, changedSites, x, (change, app) => change.NewValue = app));
            return Pair(oldApps, newApps, cancellationToken).ToList();
        }

        private static IEnumerable<ChangeItem<T>> Compare<T>(ISnapshotAccessor previous, ISnapshotAccessor current, Func<ISnapshotAccessor, IDataSetAccessor<T>> data, CancellationToken cancellationToken) where T : class
        {
            return Pair(Read(previous, data, cancellationToken).ToList(), Read(current, data, cancellationToken).ToList(), cancellationToken);
        }

        private static IEnumerable<ChangeItem<T>> Pair<T>(IEnumerable<T> oldItems, IEnumerable<T> newItems, CancellationToken cancellationToken) where T : class
        {
            var comparer = new KeyEqualityComparer<T, Guid>(x => ((ObjectIdentifier)(object)x).Id);
            return SortedCollectionUtils.GetDifference(oldItems.OrderBy(x => ((ObjectIdentifier)(object)x).Id), newItems.OrderBy(x => ((ObjectIdentifier)(object)x).Id), comparer, cancellationToken);
        }

        private static IEnumerable<T> Read<T>(ISnapshotAccessor snapshot, Func<ISnapshotAccessor, IDataSetAccessor<T>> data, CancellationToken cancellationToken) where T : class
        {
            if (!snapshot.Exists)
            {
                yield break;
            }
            var accessor = data(snapshot);
            if (!accessor.Exists)
            {
                yield break;
            }
            using (var reader = accessor.OpenReader())
            {
                foreach (var x in ReadData(reader, cancellationToken))
                {
                    yield return x;
                }
            }
        }
    }
}

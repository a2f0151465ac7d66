/*
 * Turns the old and new snapshot of one server into SnapshotChange records. GetChanges first
 * checks that the pair is comparable. It then hands the pair to SnapshotChangeHelper with the
 * server's address as its name and the central administration value as its parent. It passes two
 * callbacks: one records property differences and one sets shared properties. The difference
 * callback also compares the service lists, matched by Id. Each service pair goes through the same
 * helper as a Service object whose parent is the server name, so server and service changes come
 * out in one flat sequence.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.SharePoint.Audit.Services.Interfaces;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Data;
using Ellavan.Spa.Common.Data.Snapshot;
using Ellavan.Spa.Core.Properties;

namespace Ellavan.Spa.Core.Audit.Snapshot
{
    internal class ServerChangeBuilder
    {
        /// <summary>
        /// Added to every server and service change as the CentralAdministration property, and used
        /// as the parent name of server changes.
        /// </summary>
        private readonly string spCentralAdministration;
        private readonly SnapshotChangeHelper snapshotChangeHelper;
        private readonly ICompareServerItemErrorHandler compareErrorHandler;

        public ServerChangeBuilder(string spCentralAdministration, DateTime updateTime,
            ICompareServerItemErrorHandler compareErrorHandler)
        {
            this.spCentralAdministration = spCentralAdministration;
            this.snapshotChangeHelper = new SnapshotChangeHelper(updateTime);
            this.compareErrorHandler = compareErrorHandler;
        }

        public IEnumerable<SnapshotChange> GetChanges(ChangeItem<ServerData> changeItem)
        {
            // A pair that cannot be compared goes to the error handler and yields an empty list,
            // so one bad server does not stop the whole comparison.
            if (changeItem.IsComparable())
            {
                var serverName = GetServerName(changeItem);
                return this.snapshotChangeHelper.GetChanges(
                    changeItem,
                    ObjectType.Server,
                    serverName,
                    this.spCentralAdministration,
                    (by, x) => this.InsertAdditionData(by, x, serverName),
                    (by, x) => this.ApplyCommonProperties(by));
            }

            this.compareErrorHandler.OnCompareError(changeItem);

            return new List<SnapshotChange>();
        }

        /// <summary>
        /// Prefers the old address, then the new one, then an empty string: old null and new "srv1"
        /// gives "srv1".
        /// </summary>
        private static string GetServerName(ChangeItem<ServerData> item)
        {
            if (item.OldValue == null)
            {
                return item.NewValue == null ? string.Empty : item.NewValue.Address;
            }

            return item.OldValue.Address;
        }

        private IEnumerable<SnapshotChange> InsertAdditionData(SnapshotChange snapshotChange,
            ChangeItem<ServerData> item, string serverName)
        {
            this.ApplyCommonProperties(snapshotChange);

            // string.Equals here is ordinal and case-sensitive, so "SRV1" against "srv1" is
            // recorded as an address change.
            if (!string.Equals(item.OldValue.Address, item.NewValue.Address))
            {
                DetailsChangeHelper.Add(
                    snapshotChange.Details,
                    CommonItems.Address,
                    item.OldValue.Address,
                    item.NewValue.Address);
            }

            // Reads both OldValue and NewValue, so it needs both sides to be present.
            return this.ApplyServices(serverName, item);
        }

        private IEnumerable<SnapshotChange> ApplyServices(string serverName, ChangeItem<ServerData> item)
        {
            // Both service lists are ordered by Id and compared with an Id-keyed comparer, so a
            // service that is present in both snapshots becomes one change item. The query runs
            // lazily when it is enumerated.
            return from x in SortedCollectionUtils.GetDifference(
                       item.OldValue.Services.OrderBy(x => x.Id),
                       item.NewValue.Services.OrderBy(x => x.Id),
                       new KeyEqualityComparer<ServiceInstanceData, Guid>(x => x.Id),
                       CancellationToken.None)
                   from y in this.GetChanges(x, serverName)
                   select y;
        }

        private IEnumerable<SnapshotChange> GetChanges(ChangeItem<ServiceInstanceData> item, string serverName)
        {
            var name = GetFullName(item);

            return this.snapshotChangeHelper.GetChanges(
                item,
                ObjectType.Service,
                name,
                serverName,
                this.ApplyAdditionalProperties,
                (by, @do) =>
                {
                    // Either side of the pair may be null, so the status comes from the old value
                    // when it exists and from the new one otherwise.
                    var serviceInstance = @do.OldValue ?? @do.NewValue;

                    this.ApplyCommonProperties(by);
                    by.ObjectProperties.Add(CommonItems.Status, ToString(serviceInstance.Status));
                });
        }

        /// <summary>
        /// Same fallback as GetServerName, applied to the service Name instead of the address.
        /// </summary>
        private static string GetFullName(ChangeItem<ServiceInstanceData> item)
        {
            if (item.OldValue == null)
            {
                return item.NewValue == null ? string.Empty : item.NewValue.Name;
            }

            return item.OldValue.Name;
        }

        private IEnumerable<SnapshotChange> ApplyAdditionalProperties(SnapshotChange snapshotChange,
            ChangeItem<ServiceInstanceData> item)
        {
            this.ApplyCommonProperties(snapshotChange);

            var oldItemValue = item.OldValue;
            var newItemValue = item.NewValue;

            if (!string.Equals(oldItemValue.Name, newItemValue.Name))
            {
                DetailsChangeHelper.Add(
                    snapshotChange.Details,
                    CommonItems.Name,
                    oldItemValue.Name,
                    newItemValue.Name);
            }

            // A service whose name and status both match adds no details to the change.
            if (!oldItemValue.Status.Equals(newItemValue.Status))
            {
                DetailsChangeHelper.Add(
                    snapshotChange.Details,
                    CommonItems.Status,
                    ToString(oldItemValue.Status),
                    ToString(newItemValue.Status));
            }

            // Returns null rather than a sequence, because service instances have no nested items
            // to compare.
            return null;
        }

        /// <summary>
        /// Any status other than Offline or Online, including an undefined value, is shown as the
        /// unknown text.
        /// </summary>
        private static string ToString(ObjectStatus status)
        {
            switch (status)
            {
                case ObjectStatus.Offline:
                    return Resources.SPStatusOfline;
                case ObjectStatus.Online:
                    return Resources.SPStatusOnline;
                default:
                    return Resources.SPStatusUknown;
            }
        }

        /// <summary>
        /// Called on every path that builds a change, so each server and service record carries the
        /// central administration value.
        /// </summary>
        private void ApplyCommonProperties(SnapshotChange snapshotChange)
        {
            snapshotChange.ObjectProperties.Add(CommonItems.CentralAdministration, this.spCentralAdministration);
        }
    }
}

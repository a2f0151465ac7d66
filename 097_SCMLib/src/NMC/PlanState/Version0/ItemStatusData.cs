/*
 * Keeps a list of per-item statuses, and all its query and update methods take a private
 * per-instance lock. Items are found by ordinal, case-sensitive match on ItemId, and the first
 * match wins. Reading a component of an unknown item returns Completed, and setting one on an
 * unknown item appends a new entry. Removal methods return false when no item matches. Clone
 * copies every entry under the lock into a fresh instance, which gets its own list and lock.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using SCMLib.ConfServer.DataCollection;
using SCMLib.ServerSessions;
using DataCollectionStatus = EllaVan.ChangeReporterConfigurator.DataCollectionStatus.State;

namespace SCMLib.NMC.PlanState.Version0
{
    [Serializable]
    [DebuggerDisplay("{DebuggerDisplay}")]
    public class ItemStatusData
    {
        /// <summary>
        /// ItemStatusList hands out this list itself, not a copy, and reads through it take no
        /// lock.
        /// </summary>
        private Collection<ItemStatus> itemStatusList = new Collection<ItemStatus>();
        /// <summary>
        /// Every instance creates its own lock object, so a clone never shares a lock with the
        /// instance it was copied from.
        /// </summary>
        private object collectionStateLock = new object();

        public ItemStatusData()
        {
        }

        public string DebuggerDisplay
        {
            get
            {
                var sb = new StringBuilder();
                // Each entry is shown as its item ID followed by its total status.
                foreach (var itemStatus in ItemStatusList)
                {
                    sb.Append(itemStatus.ItemId);
                    sb.Append(" - ");
                    sb.Append(itemStatus.GetTotalStatus());
                    sb.Append(", ");
                }
                if (sb.Length > 0)
                {
                    sb.Remove(sb.Length - 3, 3);
                }
                else
                {
                    sb.Append("");
                }
                return sb.ToString();
            }
        }

        public Collection<ItemStatus> ItemStatusList
        {
            get
            {
                return this.itemStatusList;
            }
        }

        public IDictionary<string, DataCollectionStatus> GetItemStatuses()
        {
            lock (collectionStateLock)
            {
                // Case-insensitive keys mean IDs that differ only in case, for example "Host1" and
                // "host1", end up as one key holding the later entry's status.
                var result = new Dictionary<string, DataCollectionStatus>(StringComparer.OrdinalIgnoreCase);
                foreach (var itemStatus in itemStatusList)
                {
                    result[itemStatus.ItemId] = itemStatus.GetTotalStatus();
                }
                return result;
            }
        }

        public void SetItemStatuses(ICollection<ItemStatus> statusList)
        {
            lock (collectionStateLock)
            {
                // The list is cleared and refilled in place, so anyone holding ItemStatusList sees
                // the new contents. The given entries are stored as they are, not copied, and a
                // null argument throws after the list has already been cleared.
                itemStatusList.Clear();
                foreach (var itemStatus in statusList)
                {
                    itemStatusList.Add(itemStatus);
                }
            }
        }

        public DataCollectionStatus GetItemComponentStatus(string itemId, StatusComponent sc)
        {
            lock (collectionStateLock)
            {
                // Ordinal match, so "Host1" and "host1" are different items here, even though
                // GetItemStatuses merges them.
                var statusEntry = itemStatusList.FirstOrDefault(
                    i => StringComparer.Ordinal.Equals(i.ItemId,itemId));
                if (statusEntry == null)
                {
                    // An item with no entry is reported as Completed.
                    return DataCollectionStatus.Completed;
                }
                return statusEntry.GetComponentStatus(sc);
            }
        }
        public bool SetItemStatus(string itemId, StatusComponent sc, DataCollectionStatus dcs)
        {
            lock (collectionStateLock)
            {
                var statusEntry = itemStatusList.FirstOrDefault(
                    i => StringComparer.Ordinal.Equals(i.ItemId, itemId));
                if (statusEntry == null)
                {
                    // A new entry always reports true, whatever the component container returns
                    // for the first value.
                    statusEntry = new ItemStatus(itemId);
                    statusEntry.SetComponentStatus(sc, dcs);
                    itemStatusList.Add(statusEntry);
                    return true;
                }
                // For an existing item the result comes from the component container.
                return statusEntry.SetComponentStatus(sc, dcs);
            }
        }

        public bool RemoveItemStatus(string itemId)
        {
            lock (collectionStateLock)
            {
                var statusEntry = itemStatusList.FirstOrDefault(
                    i => StringComparer.Ordinal.Equals(i.ItemId, itemId));
                // The && operator skips Remove when there is no match, so an unknown ID returns
                // false.
                return (statusEntry != null) && ItemStatusList.Remove(statusEntry);
            }
        }

        public bool RemoveComponentStatuses(string itemId)
        {
            lock (collectionStateLock)
            {
                var statusEntry = itemStatusList.FirstOrDefault(
                    i => StringComparer.Ordinal.Equals(i.ItemId, itemId));
                // Clears only this item's component statuses and leaves its entry in the list; an
                // unknown ID returns false.
                return (statusEntry != null) && statusEntry.ComponentStatuses.RemoveComponentStatuses();
            }
        }

        public virtual object Clone()
        {
            // Built outside the lock because it is a new object no other thread can reach yet.
            var objectClone = new ItemStatusData();

            lock (collectionStateLock)
            {
                foreach (var itemStatus in itemStatusList)
                {
                    // Each entry is cloned, so the copy and the original share no ItemStatus
                    // objects.
                    objectClone.itemStatusList.Add((ItemStatus)itemStatus.Clone());
                }
            }

            return objectClone;
        }
    }
}

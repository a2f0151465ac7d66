using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Ellavan.WSA.Common;
using SCMLib.HostImpl.Queue;
using SCMLib.Omits;
using SCMLib.ServerSessions.Listeners;

namespace SCMLib.HostImpl
{
    internal class BasePlanInfo
    {
        private string mPlanId;
        private IOmitListProvider mOmitListProvider;
        private IErrorListener mErrorListener;

        /// <summary>
        /// Server ids are case-insensitive here, while item ids below are case-sensitive.
        /// </summary>
        protected ConcurrentDictionary<string, List<ItemInfo>> serverToItems = new ConcurrentDictionary<string, List<ItemInfo>>(System.StringComparer.OrdinalIgnoreCase);
        protected ConcurrentDictionary<string, List<string>> itemIdToServers = new ConcurrentDictionary<string, List<string>>(System.StringComparer.Ordinal);

        /// <summary>
        /// Gets or sets the plan ID.
        /// </summary>
        public string PlanId
        {
            get { return this.mPlanId; }
            protected set { this.mPlanId = value; }
        }

        /// <summary>
        /// Returns the servers count.
        /// </summary>
        public int ServerCount
        {
            get { return this.serverToItems.Count; }
        }

        /// <summary>
        /// Gets the collection of PlanServers.
        /// </summary>
        public ICollection<PlanServer> ServerCollection
        {
            get { return new List<PlanServer>(this.serverToItems.Keys.Select(serverId => new PlanServer(this.PlanId, serverId))); }
        }

        /// <summary>
        /// Gets or sets the omit list provider.
        /// </summary>
        public IOmitListProvider OmitListProvider
        {
            get { return this.mOmitListProvider; }
            set { this.mOmitListProvider = value; }
        }

        /// <summary>
        /// Gets the error listener.
        /// </summary>
        public IErrorListener ErrorListener
        {
            get { return this.mErrorListener; }
            set { this.mErrorListener = value; }
        }

        /// <summary>
        /// Finds the first ItemDisplayInfo for specific serverId in a thread safe manner for reading.
        /// </summary>
        /// <param name="serverId">The id of the collecting server.</param>
        /// <param name="itemDisplayInfo"> ItemDisplayInfo if succeded or null if failed.</param>
        /// <returns>True if succeded in finding ItemDisplayInfo based on the Ellavan.Collector.ItemDisplayInfo.ServerID.  </returns>
        public bool TryFindItemDisplayInfoByServer(string serverId, out ItemDisplayInfo itemDisplayInfo)
        {
            itemDisplayInfo = null;

            List<ItemInfo> lItemDisplayInfos;
            // The Count check plus First is not atomic against concurrent AddItemInfo calls,
            // because the inner list is a plain List.
            if (this.serverToItems.TryGetValue(serverId, out lItemDisplayInfos))
            {
                if (lItemDisplayInfos.Count > 0)
                {
                    itemDisplayInfo = lItemDisplayInfos.First().Displayinfo;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Finds all ItemDisplayInfo for specific serverId in a thread safe manner for reading.
        /// </summary>
        /// <param name="serverId">The id of the collecting server.</param>
        /// <returns>All ItemDisplayInfo.</returns>
        public ICollection<ItemDisplayInfo> FindAllItemDisplayInfoByServer(string serverId)
        {
            ItemInfo lItemInfo;
            List<ItemDisplayInfo> lItemDisplayInfos = new List<ItemDisplayInfo>();

            if (this.serverToItems.TryGetValue(serverId, out var lItems))
                foreach (var item in lItems)
                {
                    lItemInfo = item;
                    lItemDisplayInfos.Add(lItemInfo.Displayinfo);
                }
            return lItemDisplayInfos;
        }

        /// <summary>
        /// Finds all ServerIds for specific itemId in a thread safe manner for reading.
        /// </summary>
        /// <param name="itemId">The id of the item.</param>
        /// <returns>All ServerId.</returns>
        public ICollection<string> FindAllServersByItemId(string itemId)
        {
            List<string> lServerIds;
            if (!this.itemIdToServers.TryGetValue(itemId, out lServerIds))
                return new List<string>();

            // Returns a copy, so callers can change the result without touching the shared list.
            return new List<string>(lServerIds);
        }

        public bool ItemIsEmpty(string itemId)
        {
            List<string> lServerIds;
            if (this.itemIdToServers.TryGetValue(itemId, out lServerIds))
            {
                return lServerIds.Count == 0; 
            }
            // An unknown item id counts as empty, the same as one with no servers.
            return true;
        }
        /// <summary>
        /// Creates the error listener which is wrapper around <see cref="OmitErrorFilter.ApplyOmitToListener"/>
        /// in terms of 'list of errors is getting filtered against omit list'
        /// </summary>
        /// <param name="errorServerWrapper">The inner listener.</param>
        /// <returns>Wrapper which removes errors defined in omit list</returns>
        public IErrorListener CreateFilteredErrorListener(IErrorListener errorServerWrapper)
        {
            // Throws if OmitListProvider has not been set.
            return this.OmitListProvider.GetOmitErrorFilter().ApplyOmitToListener(errorServerWrapper);
        }

        /// <summary>
        /// Adds the item to the collecting servers.
        /// </summary>
        /// <param name="firstItemList">Dictionary ServerId to first displayInfoList.</param>
        /// <param name="secondItemList">Dictionary ItemId to servers.</param>
        /// <param name="serverID">Identifier of the server.</param>
        /// <param name="itemInfo">ItemInfo.</param>
        protected static void AddItemInfo(IDictionary<string, List<ItemInfo>> firstItemList,
                                    IDictionary<string, List<string>> secondItemList, string serverID, ItemInfo itemInfo)
        {
            List<ItemInfo> items;
            if (!firstItemList.TryGetValue(serverID, out items))
            {
                items = new List<ItemInfo>();
                // Add throws if the key appears between the lookup and the insert. The generic
                // dictionary gives no atomic get-or-add here.
                firstItemList.Add(serverID, items);
            }

            items.Add(itemInfo);

            List<string> listServers;
            if (!secondItemList.TryGetValue(itemInfo.Displayinfo.Id, out listServers))
            {
                listServers = new List<string>();
                secondItemList.Add(itemInfo.Displayinfo.Id, listServers);
            }
            // Duplicate server ids are not filtered out. Adding the same pair twice lists the
            // server twice.
            listServers.Add(serverID);
        }

        protected void AddItemInfo(string serverId, ItemInfo itemInfo)
        {
            if (!this.serverToItems.TryGetValue(serverId, out var items))
            {
                items = new List<ItemInfo>();
                // If another thread won the TryAdd race, this local list is discarded and the item
                // added to it is lost from the map.
                this.serverToItems.TryAdd(serverId, items);
            }

            items.Add(itemInfo);

            List<string> listServers;
            if (!this.itemIdToServers.TryGetValue(itemInfo.Displayinfo.Id, out listServers))
            {
                listServers = new List<string>();
                this.itemIdToServers.TryAdd(itemInfo.Displayinfo.Id, listServers);
            }
            // The inner lists are plain List instances changed without a lock. The thread safety
            // of ConcurrentDictionary covers only the outer maps.
            listServers.Add(serverId);
        }
    }
}

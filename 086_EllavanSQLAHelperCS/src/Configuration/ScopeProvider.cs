/*
 * Indexes the scope items enumerated from a ServerInfoList by their lower-cased invariant name. A
 * name becomes usable only after AddServer(string, ...) finds it among all items for the first
 * time. That call marks it as processed and maps a new Server, with its databases, to the item.
 * Name lookups read the processed set, and server lookups read the server map. One lock guards all
 * dictionaries, and the query methods return copied lists so callers can enumerate them outside
 * the lock.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using Ellavan.AuditCore;
using Ellavan.SQLA.Common.ScopeProvider;

namespace Ellavan.SQLA.Helper.CS.Configuration
{
    public class ScopeProvider : IScopeProvider
    {
        private readonly ServerInfoList _serverInfoList;
      
        /// <summary>
        /// The ServerInfoList keeps both nodes and disposes them when this provider is disposed.
        /// </summary>
        public ScopeProvider(IACNode scopeItemsNode, IACNode defaultAccountNode)
        {
           
            _serverInfoList = new ServerInfoList(scopeItemsNode, defaultAccountNode);

            // Field initializers run before the constructor body, so _AllItems already exists here
            // even though it is declared further down.
            foreach (var item in _serverInfoList)
            {
                var itemName = item.Name.ToLower(CultureInfo.InvariantCulture);
                // Names differing only in case share a key, so for "SRV1" and "srv1" the first
                // item enumerated is kept and the second dropped.
                if (!_AllItems.ContainsKey(itemName))
                {
                    _AllItems.Add(itemName, item);
                }
            }
        }

        public void Dispose()
        {
            if (null != _serverInfoList)
                _serverInfoList.Dispose();
        }

      
        private readonly Object _lock = new Object();
        private readonly IDictionary<string, IItemInfo> _AllItems = new Dictionary<string, IItemInfo>();
        /// <summary>
        /// Holds items already claimed by AddServer(string, ...), so each name is claimed at most
        /// once.
        /// </summary>
        private readonly IDictionary<string, IItemInfo> _ProcessedItems = new Dictionary<string, IItemInfo>();

        private readonly IDictionary<IServer, IItemInfo> _servers = new Dictionary<IServer, IItemInfo>();

      
        public IEnumerable<IItemInfo> GetAllItems()
        {
            var result = new List<IItemInfo>();
            lock (_lock)
            {
                result.AddRange(_AllItems.Values);
            }
            return result;
        }

        public IEnumerable<IItemInfo> GetServerItems()
        {
            var result = new List<IItemInfo>();

            lock (_lock)
            {
                result.AddRange(_AllItems.Values.Where(item => item.ItemType == ItemType.Server));
            }

            return result;
        }

        public IEnumerable<IItemInfo> GetAgItems()
        {
            var result = new List<IItemInfo>();

            lock (_lock)
            {
                result.AddRange(_AllItems.Values.Where(item => item.ItemType == ItemType.AvailabilityGroup));
            }

            return result;
        }

       

        public IEnumerable<IServer> GetAllServers()
        {
            var result = new List<IServer>();
            lock (_lock)
            {
                // Availability group endpoints are left out here and returned by GetAgEndPoints
                // instead.
                result.AddRange(_servers.Keys.Where(itm => !itm.IsAgEndPoint));
            }
            return result;
        }

        public IEnumerable<IServer> GetAgEndPoints()
        {
            var result = new List<IServer>();
            lock (_lock)
            {
                result.AddRange(_servers.Keys.Where(itm => itm.IsAgEndPoint));
            }
            return result;
        }

        public IEnumerable<IServer> GetSingleServers()
        {
            var result = new List<IServer>();

            lock (_lock)
            {
                // Selects servers whose GroupId is null or empty, with no check of IsAgEndPoint.
                result.AddRange(_servers.Keys.Where(itm => string.IsNullOrEmpty(itm.GroupId)));
            }
            return result;
        }

        public void AddServer(string serverName, List<string> dbNames)
        {
            IItemInfo itemInfo = null;
            lock (_lock)
            {
                var key = serverName.ToLower(CultureInfo.InvariantCulture);
                // A name that is not in scope, or one already claimed in any letter case, does
                // nothing and leaves itemInfo null.
                if (_AllItems.ContainsKey(key) && !_ProcessedItems.ContainsKey(key))
                {
                    itemInfo = _AllItems[key];
                    _ProcessedItems.Add(key, itemInfo);

                    Trace.TraceInformation(@"Server: " + key + @", ItemName: " + itemInfo.Name + @", ItemId: " + itemInfo.Id);
                }
            }

            // The claim is recorded under the lock first, so two calls with the same name cannot
            // both reach this point. The Server is then built outside the lock.
            if (null != itemInfo)
            {
                var server = new Common.ScopeProvider.Server(serverName);
                server.AddDatabases(dbNames);
                AddServer(server, itemInfo);
            }
        }

        public void AddServer(IServer server, IItemInfo itemInfo)
        {
            lock (_lock)
            {
                // A server already mapped keeps its first item, and the new mapping is only logged
                // as a warning.
                if (_servers.ContainsKey(server))
                {
                    Trace.TraceWarning(@"Key " + server + " already exists in _servers");
                    return;
                }

                _servers.Add(server, itemInfo);
                Trace.TraceInformation(String.Format(@"Server: {0}, ItemName: {1}, ItemId: {2}", server, itemInfo.Name, itemInfo.Id));
            }
        }

        public IItemInfo GetItem(string serverName)
        {
            lock (_lock)
            {
                var key = serverName.ToLower(CultureInfo.InvariantCulture);
                // Only claimed items are found; an item that is in scope but was never passed to
                // AddServer(string, ...) yields null and an error trace.
                if (_ProcessedItems.ContainsKey(key))
                {
                    return _ProcessedItems[key];
                }
                Trace.TraceError(@"Key does not exist in _serversDict: " + key);
                return null;
            }
        }

        public IItemInfo GetItem(IServer server)
        {
            lock (_lock)
            {
                if (_servers.ContainsKey(server))
                {
                    return _servers[server];
                }
                Trace.TraceError(String.Format("Key does not exist in _serversDict: {0}", server));
                return null;
            }
        }
    }
}

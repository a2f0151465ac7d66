using System;
using System.Collections.Generic;

namespace Ellavan.SQLA.Common.ScopeProvider
{
    /// <summary>
    /// The monitored scope of one managed object: its configured items and the servers found for
    /// them during collection.
    /// </summary>
    public interface IScopeProvider : IDisposable
    {
        IEnumerable<IItemInfo> GetAllItems();
        IEnumerable<IItemInfo> GetServerItems();
        IEnumerable<IItemInfo> GetAgItems();
        IEnumerable<IServer> GetAllServers();
        IEnumerable<IServer> GetAgEndPoints();
        IEnumerable<IServer> GetSingleServers();
        void AddServer(string serverName, List<string> dbNames);
        void AddServer(IServer server, IItemInfo itemInfo);
        IItemInfo GetItem(string serverName);
        IItemInfo GetItem(IServer server);
    }
}

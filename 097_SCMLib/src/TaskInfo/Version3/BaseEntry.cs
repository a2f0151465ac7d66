using System;
using System.Collections.Generic;
using sessioninterfaces.ComputerCollectionTypes;

namespace SCMLib.TaskInfo.Version3
{
    /// <summary>
    /// An item of a plan's scope (a server, an address range, a directory container) and the servers
    /// it stands for, as last resolved by Refresh.
    /// </summary>
    [Serializable]
    public abstract class BaseEntry
    {
        private List<string> serverList = new List<string>();

        protected BaseEntry(DiscoverySharedObject sharedObject)
        {
            SharedObject = sharedObject;
        }

        public DiscoverySharedObject SharedObject { get; private set; }

        public SharedObjectSource ObjectSource
        {
            get { return SharedObject.Source; }
        }

        public ICollection<string> ServerList
        {
            get { return serverList; }
        }

        /// <summary>
        /// Resolves the item's servers again: a server is itself, a range is its addresses, a
        /// directory container or domain is its computers.
        /// </summary>
        public void Refresh()
        {
            var servers = new List<string>();
            var source = ObjectSource;
            if (source is NameSource name)
            {
                servers.Add(name.Name);
            }
            else if (source is ADContainerSource container)
            {
                servers.AddRange(container.GetComputers());
            }
            else if (source is ADSource ad)
            {
                servers.AddRange(ad.GetComputers());
            }
            else if (source is IPRangeSource range && range.IncludeRange != null)
            {
                for (uint ip = range.IncludeRange.StartIP.Value; ip <= range.IncludeRange.EndIP.Value && ip >= range.IncludeRange.StartIP.Value; ip++)
                    servers.Add(new IP(ip).ToString());
            }
            serverList = servers;
        }

        public override string ToString()
        {
            return ObjectSource == null ? string.Empty : ObjectSource.ToStringEx();
        }
    }

    /// <summary>
    /// A scope item of Windows servers.
    /// </summary>
    [Serializable]
    public class WindowsEntry : BaseEntry
    {
        public WindowsEntry(DiscoverySharedObject sharedObject) : base(sharedObject)
        {
        }
    }
}

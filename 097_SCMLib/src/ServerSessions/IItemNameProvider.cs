using System;
using System.Collections.Generic;
using Ellavan.WSA.Common;
using SCMLib.HostImpl;
using SCMLib.LogManagement;

namespace SCMLib.ServerSessions
{
    public interface IItemNameProvider
    {
        bool TryGetItemName(string itemID, out string itemName);
    }
}

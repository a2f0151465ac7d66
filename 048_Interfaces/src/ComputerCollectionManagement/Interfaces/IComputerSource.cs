/*
 * A computer source enumerates computer items and exposes its kind and its backing discovery
 * object.
 */
using System;
using System.Collections.Generic;

namespace ComputerCollectionManagement.Interfaces
{
    public interface IComputerSource : IEnumerable<IComputerItem>
    {
        ComputerSourceType Type { get; }
        sessioninterfaces.ComputerCollectionTypes.DiscoverySharedObject DiscoveryObject { get; }
    }
}

using System.Collections.Generic;
using Ellavan.Common.Sit.Keys;

namespace Ellavan.Common.Sit
{
    /// <summary>
    /// The level of each container and of each item at one moment.
    /// </summary>
    public sealed class StatusState
    {
        public IDictionary<ContainerKey, StatusLevel> ContainersStatusesLevels { get; } = new Dictionary<ContainerKey, StatusLevel>();

        public IDictionary<ItemKey, StatusLevel> ItemsStatusesLevels { get; } = new Dictionary<ItemKey, StatusLevel>();
    }
}

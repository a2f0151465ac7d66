/*
 * Extends the container configuration with update command details and can resolve the single
 * container it targets.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SCMLib.StateInTime.StorageAuditConfiguration
{
    public class StateInTimeCommandConfiguration : StateInTimeConfiguration
    {
        public Guid UpdateCommandIdentificator { get; set; }

        public string CommandName { get; set; }

        public bool TryGetContainerId(out Guid containerId)
        {
            var containerIds = new HashSet<Guid>();
            containerId = Guid.Empty;

            foreach (var container in LongTermContainers)
            {
                containerIds.Add(container.ContainerGuid);
            }

            foreach (var container in DatabaseContainers)
            {
                containerIds.Add(container.ContainerGuid);
            }

            // Success needs exactly one distinct GUID across both lists: a container listed as
            // both long-term and database counts once, while empty lists or two different GUIDs
            // fail and leave Guid.Empty.
            var hasSingleContainer = containerIds.Count == 1;

            if (hasSingleContainer)
            {
                containerId = containerIds.First();
            }

            return hasSingleContainer;
        }
    }
}

using System;
using System.Collections.Generic;

namespace SCMLib.ServerSessions
{
    /// <summary>
    /// The data collection status of one component of a server's processing.
    /// </summary>
    [Serializable]
    public class ComponentStatusValue : ICloneable
    {
        public ComponentStatusValue(StatusComponent component, EllaVan.ChangeReporterConfigurator.DataCollectionStatus.State status)
        {
            Component = component;
            Status = status;
        }

        public StatusComponent Component { get; set; }

        public EllaVan.ChangeReporterConfigurator.DataCollectionStatus.State Status { get; set; }

        public object Clone()
        {
            return new ComponentStatusValue(Component, Status);
        }
    }
}

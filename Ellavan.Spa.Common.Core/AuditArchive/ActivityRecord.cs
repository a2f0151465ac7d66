using System;
using Ellavan.AuditCore;
using Ellavan.Common.AuditCore.AuditArchive.Interfaces;

namespace Ellavan.Spa.Common.Core.AuditArchive.Models
{
    /// <summary>
    /// An archive activity record of a Spa managed object (its node name is the object's Guid),
    /// with the changed object's URL.
    /// </summary>
    public class ActivityRecord : Ellavan.Common.AuditCore.AuditArchive.Models.ActivityRecord
    {
        public ActivityRecord(Guid auditSystem, IManagedObject managedObject, int action, DateTime time)
            : base(auditSystem, new Guid(managedObject.Name), action, time)
        {
            ManagedObjectName = managedObject.DisplayName;
        }

        public string Url { get; set; }
    }
}

namespace Ellavan.Spa.Common.Core.AuditArchive
{
    /// <summary>
    /// Builds an activity record's archive node, its account linked to a membership snapshot.
    /// </summary>
    public class RecordNodeBuilder : Ellavan.Common.AuditCore.AuditArchive.Membership.ActivityRecordNodeBuilder
    {
        public RecordNodeBuilder(Ellavan.Common.AuditCore.AuditArchive.Interfaces.ICreationPolicy<IACNode> nodeFactory)
            : base(nodeFactory)
        {
        }
    }
}

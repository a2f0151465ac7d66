using SCMLib.StateInTime.Library.Common.Configuration;
using SCMLib.StateInTime.Library.SnapshotSync;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SCMLib.StateInTime
{
    public interface ILongTermArchiveSnapshotReader
    {
        IEnumerable<ISnapshotInformation> ReadSnapshots( IContainerConfiguration configuration, IAuditArchiveSettings auditArchiveSettings);
    }
}

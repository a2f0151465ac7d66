using System;
using System.Collections.Generic;

namespace SCMLib.StateInTime.StorageAudit
{
    public interface IAuditedSystemStateInTimeManager
    {
    }
}

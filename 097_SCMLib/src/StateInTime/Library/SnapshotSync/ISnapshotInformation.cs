using System;
using System.Collections.Generic;

namespace SCMLib.StateInTime.Library.SnapshotSync
{
    public interface ISnapshotInformation
    {
        DateTime TimeOfSnapshot { get; set; }
    }
}

using Ellavan.AuditCore;
using Ellavan.WSA;
using Ellavan.WSA.Common;
using SCMLib.StateInTime.Library.Common.Configuration;
using SCMLib.StateInTime.Library.Common.ConfigurationProvider;
using SCMLib.StateInTime.Library.Common.Helper;
using SCMLib.StateInTime.Library.Common.Threading;
using SCMLib.StateInTime.Library.EllavanLogging;
using SCMLib.StateInTime.Library.SnapshotSync;
using SCMLib.StateInTime.StorageAuditConfiguration;
using SCMLib.StaticReports;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Timers;

namespace SCMLib.StateInTime.StorageAudit
{
    public interface IAuditedSystemStateInTimeManager
    {
        bool IsRunning { get; }
        void Start();
        void Stop();
        void UpdateDisplayState();
        void Refresh();
    }
}

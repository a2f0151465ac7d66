using Ellavan.AuditCore;
using SCMLib.StateInTime.Helpers;
using SCMLib.StateInTime.Library.Common;
using SCMLib.StateInTime.Library.EllavanLogging;
using SCMLib.StateInTime.StorageAuditConfiguration;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SCMLib.StateInTime
{
    public interface IStateInTimeConfigurator
    {
        void UpdateState(StateInTimeStateConfiguration sitState);
    }
}

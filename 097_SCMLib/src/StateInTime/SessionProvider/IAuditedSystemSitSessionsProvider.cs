using SCMLib.Impersonation;
using SCMLib.StateInTime.Library.Common.ContextLock;
using SCMLib.StateInTime.Library.Common.Storage;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SCMLib.StateInTime.SessionProvider
{
    public interface IAuditedSystemSitSessionsProvider
    {
        System.Collections.Generic.IEnumerable<SCMLib.StateInTime.SessionProvider.IContainerSitSessionsProvider> GetContainerSitSessionProviders();
        SCMLib.StateInTime.SessionProvider.IContainerSitSessionsProvider GetContainerSitSessionProvider(string containerId);
    }
}

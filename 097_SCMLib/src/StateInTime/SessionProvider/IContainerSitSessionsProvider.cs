using SCMLib.Impersonation;
using SCMLib.StateInTime.Library.Common.ContextLock;
using SCMLib.StateInTime.Library.Common.Lock;
using SCMLib.StateInTime.Library.Common.Storage;
using SCMLib.StateInTime.Library.Common.Threading;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SCMLib.StateInTime.SessionProvider
{
    public interface IContainerSitSessionsProvider
    {
        void Delete();
        ISitSessionProvider GetSitSessionProvider(string sessionName);
        string ContainerId { get; }
        IEnumerable<ISitSessionProvider> GetSitSessionProviders();
    }
}

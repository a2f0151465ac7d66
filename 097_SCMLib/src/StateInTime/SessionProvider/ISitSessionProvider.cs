using SCMLib.Impersonation;
using SCMLib.StateInTime.Library.Common.Helper;
using SCMLib.StateInTime.Library.Common.Lock;
using SCMLib.StateInTime.Library.Common.Threading;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SCMLib.StateInTime.SessionProvider
{
    public interface ISitSessionProvider
    {
        String ContainerId { get; }
        void DeleteServerSession(IServerSessionProvider serverSessionProvider);
        DateTime CreationTime { get; set; }
        void Delete();
        IEnumerable<IServerSessionProvider> GetServerSessionProviders();
        String Name { get; }
        StateInTimeSessionState State { get; set; }
        IServerSessionProvider AddServerSession(IServerSessionProvider serverSessionProvider);
    }
}

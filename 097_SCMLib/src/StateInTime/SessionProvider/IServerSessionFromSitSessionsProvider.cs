using SCMLib.Impersonation;
using SCMLib.ServerSessions;
using SCMLib.ServerSessions.Version4;
using SCMLib.StateInTime.Helpers;
using SCMLib.StateInTime.Library.Common.FileStorage;
using SCMLib.StateInTime.Library.Common.Storage;
using System;
using System.Collections.Concurrent;
using System.IO;

namespace SCMLib.StateInTime.SessionProvider
{
    public interface IServerSessionFromSitSessionsProvider
    {
        void Delete();
        string ServerName { get; }
        int SitSessionIndex { get; }
    }
}

using Ellavan.WSA.Common;
using SCMLib.Impersonation;
using SCMLib.RiskAssessment;
using SCMLib.ServerSessions;
using SCMLib.ServerSessions.Version4;
using SCMLib.StateInTime.Helpers;
using SCMLib.StateInTime.Library.Common.Configuration;
using SCMLib.StateInTime.Library.Common.ContextTaskExecutor;
using SCMLib.StateInTime.Library.Common.FileStorage;
using SCMLib.StateInTime.Library.Common.Storage;
using SCMLib.StateInTime.Library.EllavanLogging;
using SCMLib.StateInTime.ProviderManager;
using SCMLib.StaticReports;
using SCMLib.StaticReports.DataBase;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace SCMLib.StateInTime.SessionProvider
{
    public interface IServerSessionProvider
    {
        string ContainerId { get; }
        System.Collections.Generic.IEnumerable<ItemServerSnapshotReader> GetSystemSnapshotReaders();
        string ItemType { get; }
        string ServerName { get; }
        void Delete();
        System.Collections.Generic.IEnumerable<SystemSnapshotFileStream> GetSystemSnapshotFileStreams();
        string ItemName { get; }
        DateTime SessionEndTime { get; }
    }
}

using Ellavan.WSA.Common;
using SCMLib.Agent.Http;
using SCMLib.Agent.Http.Operations;
using SCMLib.Agent.Impl;
using SCMLib.ConfigurationManagement;
using SCMLib.RiskAssessment;
using SCMLib.ServerSessions.Listeners;
using SCMLib.ServerSessions.Version4;
using SCMLib.StateInTime.Helpers;
using SCMLib.StateInTime.Library.Common;
using SCMLib.StateInTime.Library.Common.Configuration;
using SCMLib.StateInTime.Library.Common.ConfigurationProvider;
using SCMLib.StateInTime.Library.Common.ContextTaskExecutor;
using SCMLib.StateInTime.Library.Common.SitTaskExecutor;
using SCMLib.StateInTime.Library.EllavanLogging;
using SCMLib.StateInTime.Library.SnapshotSync;
using SCMLib.StateInTime.ProviderManager;
using SCMLib.StateInTime.SessionProvider;
using SCMLib.StateInTime.StorageAuditConfiguration;
using SCMLib.StaticReports;
using SCMLib.StaticReports.DataBase;
using SCMLib.ThreadManagement;
using SCMLib.UsageStatistics;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;

namespace SCMLib.ServerSessions
{
    public interface IServerSessionConsumer
    {
        void AddServerSnapshot(ServerSession serverSession, string sessionFolder, string monitoringPlanId);
    }
}

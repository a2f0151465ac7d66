using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Ellavan.AuditCore;
using Ellavan.Common.SitLib.Management;
using Ellavan.Common.SitLib.Management.Database;
using Ellavan.Common.SitLib.Management.Snapshot;
using Ellavan.Common.SitLib.Management.Utils;
using Ellavan.Vma.Common;
using Ellavan.Vma.Common.Configurations;
using Ellavan.Vma.SitProcessing.Database;
using Ellavan.Vma.SitProcessing.Sessions;
using Security.Tests.AuditCore;
using Security.Tests.SitSync;
using Xunit;

namespace Security.Tests.SitZeroSession
{
    /// <summary>
    /// The session manager as 020 builds it, over a laid-out SIT folder, and the statuses 020
    /// writes from it into the collection's SitUpload node.
    /// </summary>
    [Collection("AuditCore store")]
    public class SessionManagerTests : StoreFolderTest
    {
        const string Mo = SyncRunnerTests.Mo;

        StateInTimeSessionManager Manager(string sit, Func<SitCollection, IDatabaseSessionHandler> database, List<string> locks) =>
            new StateInTimeSessionManager(ConfigServerFactory.GetInstance(), CollectorConfigStorePaths.CollectorGuid, new StorageSessionHandler(sit), database,
                (container, type) =>
                {
                    var names = new List<string> { type + "_" + container.Id };
                    locks.AddRange(names);
                    return names;
                }, CancellationToken.None);

        [Fact]
        public void StateAndZeroStateSessionsReachTheDatabaseUnderTheirLocks()
        {
            SyncRunnerTests.StoreSitCollection();
            string sit = Path.Combine(Dir, "sit");
            string item = SyncRunnerTests.LayOut(sit, "2026-03-01-00-00-00.crvm", "2026-03-02-00-00-00.crvm");
            var database = new SyncRunnerTests.Database();
            var locks = new List<string>();

            StateInTimeSessionManager manager = Manager(sit, c => database, locks);
            manager.Start(SessionType.State | SessionType.ZeroState, Mo);

            Assert.Equal(new[] { "State_" + Mo, "ZeroState_" + Mo }, locks);
            Assert.Equal(new[] { "State", "ZeroState" }, database.Saved.Select(s => s.Type.ToString()));
            // The state is each item's latest snapshot; the zero state has none.
            Assert.Equal(new[] { Path.Combine(item, "2026-03-02-00-00-00.crvm") }, database.Saved[0].Files);
            Assert.Empty(database.Saved[1].Files);
            Assert.Equal(new Dictionary<string, bool> { { "State", false }, { "ZeroState", false } }, manager.Status[Mo]);
        }

        [Fact]
        public void TheDatabaseHandlerAsksTheConfiguredSqlServerThrough049()
        {
            SyncRunnerTests.StoreSitCollection();
            using (IACNode root = ACNodeFactory.CreateNode("_CONFIGURATION"))
            {
                IACNode sql = root.AddChild("Common").AddChild("SQLReportingSettings");
                sql.SetAttribute("Enabled", true);
                sql.SetAttribute("SQLReportingSettingsWindowsAuthentication", false);
                // Nothing listens on this loopback port.
                sql.SetAttribute("SQLReportingSettingsSqlServerInstance", "127.0.0.1,1");
                sql.SetAttribute("SQLReportingSettingsDatabase", "VmaSit");
                sql.SetAttribute("Username", "sit");
                sql.SetAttribute("Password", "secret");
                ConfigServerFactory.GetInstance().Store(root, EnumStoreMode.esmUpdate);
            }
            var collection = new SitCollection(Guid.Parse(Mo), "Virtual plan");
            var handler = new DatabaseSessionHandler(collection, new CancellationTokenWrapper(CancellationToken.None));

            var session = new SitSession(collection, SessionType.ZeroState, "ZeroState", new string[0]);
            Assert.IsType<Ellavan.DatabaseInterop.DatabaseSqlException>(Record.Exception(() => handler.SaveSession(session)));
        }

        [Fact]
        public void SessionsThatFailAreErrorsInTheSitUploadNode()
        {
            SyncRunnerTests.StoreSitCollection();
            using (IACNode collectors = ACNodeFactory.CreateNode("Collectors"))
            {
                collectors.AddChild(CollectorConfigStorePaths.CollectorGuid).AddChild(Mo);
                ConfigServerFactory.GetInstance().Store(collectors, EnumStoreMode.esmUpdate);
            }
            var traces = new List<string>();
            Action<string, string, HealthLogTracer.ErrorCode, string[]> trace = (category, source, code, args) => traces.Add(code + " " + string.Join(",", args));
            HealthLogTracer.OnTrace += trace;
            StateInTimeSessionManager manager;
            try
            {
                // No snapshot for the state; no state-in-time database set for the zero state.
                manager = Manager(Path.Combine(Dir, "sit"), c => new DatabaseSessionHandler(c, new CancellationTokenWrapper(CancellationToken.None)), new List<string>());
                manager.Start(SessionType.State | SessionType.ZeroState, Mo);
            }
            finally
            {
                HealthLogTracer.OnTrace -= trace;
            }
            Assert.Equal(2, traces.Count);
            Assert.Contains("SessionFailed No state-in-time database is set for Virtual plan", traces);

            // As 020 writes them: one failed session makes the run an Error.
            Dictionary<string, bool> statuses = manager.Status[Mo];
            var updater = new StatusUpdater(Mo, CancellationToken.None, StatusUpdater.SITUploadStatusNodeName);
            updater.WriteStatus(statuses.Values.Any(failed => failed) ? StatusUpdater.Error : StatusUpdater.Completed,
                statuses.ToDictionary(p => p.Key, p => p.Value ? StatusUpdater.Error : StatusUpdater.Completed));

            var written = new StatusUpdater(Mo, CancellationToken.None, StatusUpdater.SITUploadStatusNodeName);
            Assert.Equal(StatusUpdater.Error, written.InitialStatus);
            Assert.Equal(new Dictionary<string, string> { { "State", StatusUpdater.Error }, { "ZeroState", StatusUpdater.Error } }, written.InitialItemsStatus);
        }
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Ellavan.AuditCore;
using Ellavan.Common.SitLib.Management;
using Ellavan.Common.SitLib.Management.Snapshot;
using Ellavan.Common.SitLib.Management.Utils;
using Ellavan.Vma.Common.Configurations;
using Ellavan.Vma.SitProcessing.Sessions;
using Security.Tests.AuditCore;
using Xunit;

namespace Security.Tests.SitSync
{
    /// <summary>
    /// The sync runner as 019 builds it, over a SIT folder laid out as the collector's SIT runs leave
    /// it (collection, scope item, snapshots), for a collection with state-in-time on.
    /// </summary>
    [Collection("AuditCore store")]
    public class SyncRunnerTests : StoreFolderTest
    {
        internal const string Mo = "5c0e5b0e-7a37-4c1c-9a43-1d7c2a9b6f10";

        internal sealed class Database : IDatabaseSessionHandler
        {
            public readonly List<SitSession> Saved = new List<SitSession>();
            public Exception Failure;

            public void SaveSession(SitSession session)
            {
                if (Failure != null)
                    throw Failure;
                Saved.Add(session);
            }
        }

        internal static void StoreSitCollection(bool enabled = true)
        {
            using (IACNode root = ACNodeFactory.CreateNode("_CONFIGURATION"))
            {
                root.AddChild("Common");
                IACNode mo = root.AddChild("/ManagedObjects").AddChild(Mo);
                mo.SetAttribute("Name", "Virtual plan");
                mo.AddChild("AuditedSystems").AddChild(CollectorConfigStorePaths.CollectorGuid).AddChild("StateInTime").SetAttribute("Enabled", enabled);
                ConfigServerFactory.GetInstance().Store(root, EnumStoreMode.esmUpdate);
            }
        }

        internal static string LayOut(string sit, params string[] snapshots)
        {
            string item = Path.Combine(sit, Mo, "item-1");
            Directory.CreateDirectory(item);
            foreach (string name in snapshots)
                File.WriteAllText(Path.Combine(item, name), "");
            return item;
        }

        [Fact]
        public void EachSessionReachesTheDatabaseOldestFirstAndLeavesTheStorage()
        {
            StoreSitCollection();
            string sit = Path.Combine(Dir, "sit");
            string item = LayOut(sit, "2026-03-02-00-00-00.crvm", "2026-03-01-00-00-00.crvm", "2026-03-01-00-00-00.crvm.1.0.5.evt", "tmp_2026-03-03-00-00-00.crvm");
            var database = new Database();
            var verbose = new List<string>();
            Action<string> log = verbose.Add;
            VerboseTracer.OnMessageLogged += log;
            try
            {
                new StateInTimeSyncManagerRunner(ConfigServerFactory.GetInstance(), CollectorConfigStorePaths.CollectorGuid,
                    new StorageSessionHandler(sit), config => { Assert.Equal("Virtual plan", config.Name); return database; }, CancellationToken.None).Start();
            }
            finally
            {
                VerboseTracer.OnMessageLogged -= log;
            }

            // The run still being written (temp mark) stays for the next sync.
            Assert.Equal(new[] { "2026-03-01-00-00-00", "2026-03-02-00-00-00" }, database.Saved.Select(s => s.Name));
            Assert.Equal(new[] { "tmp_2026-03-03-00-00-00.crvm" }, Directory.GetFiles(item).Select(Path.GetFileName));
            Assert.Equal(2, verbose.Count);
        }

        [Fact]
        public void AFailedCollectionIsReportedAndItsSessionsStay()
        {
            StoreSitCollection();
            string sit = Path.Combine(Dir, "sit");
            string item = LayOut(sit, "2026-03-01-00-00-00.crvm");
            var traces = new List<string>();
            Action<string, string, HealthLogTracer.ErrorCode, string[]> trace = (category, source, code, args) => traces.Add(source + ": " + code + " " + string.Join(",", args));
            HealthLogTracer.OnTrace += trace;
            try
            {
                new StateInTimeSyncManagerRunner(ConfigServerFactory.GetInstance(), CollectorConfigStorePaths.CollectorGuid,
                    new StorageSessionHandler(sit), config => new Database { Failure = new InvalidOperationException("database down") }, CancellationToken.None).Start();
            }
            finally
            {
                HealthLogTracer.OnTrace -= trace;
            }

            Assert.Equal(new[] { "Virtual plan: SyncFailed database down" }, traces);
            Assert.Single(Directory.GetFiles(item));

            // A collection with state-in-time off is not synchronized.
            StoreSitCollection(false);
            var database = new Database();
            new StateInTimeSyncManagerRunner(ConfigServerFactory.GetInstance(), CollectorConfigStorePaths.CollectorGuid,
                new StorageSessionHandler(sit), config => database, CancellationToken.None).Start();
            Assert.Empty(database.Saved);
        }
    }
}

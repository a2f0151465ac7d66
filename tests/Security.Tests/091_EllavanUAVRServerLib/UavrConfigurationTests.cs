using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Serialization;
using Configuration;
using Ellavan.AuditCore;
using Ellavan.Common.DataPathResolver;
using Ellavan.UAVR.Common.EventLog;
using Ellavan.UAVR.Common.Helpers;
using Ellavan.UAVR.ConfigurationModel;
using Ellavan.UAVR.ServerLib.Configuration;
using Ellavan.UAVR.ServerLib.Configuration.Loaders;
using Ellavan.UAVR.ServerLib.Configuration.Tracker;
using Security.Tests.AuditCore;
using UAVR.Common;
using Xunit;

namespace Security.Tests.UAVRServerLib
{
    /// <summary>
    /// The UAVR server's configuration as the configurator stores it: archive settings and
    /// account, default account, UAVR share settings and managed objects with their UAVR
    /// audited system and computer sources.
    /// </summary>
    [Collection("AuditCore store")]
    public class UavrConfigurationTests : StoreFolderTest
    {
        const string Servers = "mo-servers", Range = "mo-range", Broken = "mo-broken";
        readonly IConfigServer server = ConfigServerFactory.GetInstance();
        readonly ILogger logger = new CommonLogger("test");
        readonly Events events = new Events();
        readonly IACNode root = ACNodeFactory.CreateNode("Configuration");

        sealed class Events : ILogWriter
        {
            public readonly List<LogEventInfo> Records = new List<LogEventInfo>();
            public void AppendRecord(LogEventInfo record) { lock (Records) Records.Add(record); }
        }

        public UavrConfigurationTests()
        {
            FileLocations.DataPathResolver = DefaultDataPathResolver.Instance;
            IACNode common = root.AddChild("CommonSettings");
            IACNode archive = common.AddChild("AuditArchiveSettings");
            archive.SetAttribute("AuditArchivePath", @"%UAVR_TEST_ARCHIVE%\Archive");
            archive.SetAttribute("UseCustomAccount", true);
            IACNode account = common.AddChild("AccountInfo");
            account.SetAttribute("UserName", @"CORP\uavr");
            account.SetAttribute("Password", "default-secret");
            common.AddChild("UavrSettings").SetAttribute("UseCustomShare", false);

            IACNode mos = root.AddChild("ManagedObjects");
            IACNode names = AddManagedObject(mos, Servers, "File servers", Raw(30)).AddChild("ComputerCollectionItems").AddChild("1");
            names.SetAttribute("PlatformId", 4);
            names.AddChild("ComputerNameSource").SetAttribute("Name", "srv-a");
            IACNode rangeMo = AddManagedObject(mos, Range, "Lab", Raw(7));
            IACNode own = rangeMo.AddChild("AccountInfo");
            own.SetAttribute("UseDefaultAccount", false);
            own.SetAttribute("UserName", @"LAB\recorder");
            own.SetAttribute("Password", "lab-secret");
            IACNode range = rangeMo.AddChild("ComputerCollectionItems").AddChild("1").AddChild("IPRangeSource");
            range.SetAttribute("StartIP", 0x0A000001u);
            range.SetAttribute("EndIP", 0x0A000003u);
            AddManagedObject(mos, Broken, "Broken", "<ServerConfiguration><videoRetentionPeriodDays>");
            server.Store(root, EnumStoreMode.esmReplace);

            using (IACNode archiveAccount = ACNodeFactory.CreateNode("AuditArchive"))
            {
                archiveAccount.SetAttribute("AccountName", "archiver");
                archiveAccount.SetAttribute("AccountPassword", "archive-secret");
                server.Store(archiveAccount, EnumStoreMode.esmReplace);
            }
            Environment.SetEnvironmentVariable("UAVR_TEST_ARCHIVE", Dir);
        }

        static IACNode AddManagedObject(IACNode mos, string guid, string name, string raw)
        {
            IACNode mo = mos.AddChild(guid);
            mo.SetAttribute("Name", name);
            IACNode uavr = mo.AddChild("AuditedSystems").AddChild(ConfigSettingsConstants.CollectorGuid);
            uavr.SetAttribute("Enabled", true);
            uavr.SetAttribute("RawConfiguration", raw);
            return mo;
        }

        static string Raw(int retentionDays)
        {
            var writer = new StringWriter();
            new XmlSerializer(typeof(ServerConfiguration)).Serialize(writer, new ServerConfiguration { videoRetentionPeriodDays = retentionDays });
            return writer.ToString();
        }

        void Store() => server.Store(root, EnumStoreMode.esmUpdate);

        IACNode Common(string name) => root.GetChildByName("CommonSettings").GetChildByName(name);

        [Fact]
        public void LoadsTheArchiveAndManagedObjectsWithTheirComputersAndSkipsABrokenOne()
        {
            UavrServerConfiguration config = new UavrConfigurationProvider(logger, events).GetActualConfiguration();

            Assert.Equal(Path.Combine(Dir, "Archive"), config.ArchivePath.Replace('\\', '/'));
            Assert.Equal("archiver", config.ArchiveAccount.UserName);
            Assert.Equal("archive-secret", config.ArchiveAccount.Password);
            Assert.Equal(new[] { Range, Servers }, config.ManagedObjectNames.OrderBy(n => n));

            ManagedObjectDefinition servers = config.Find(Servers);
            Assert.Equal("File servers", servers.DisplayName);
            Assert.Equal(30, servers.VideoRetentionPeriodDays);
            Assert.True(servers.ContainsComputers());
            Assert.Equal(@"CORP\uavr", Assert.Single(servers.ComputerSources).Account.AccountName);

            var range = Assert.Single(config.Find(Range).ComputerSources);
            Assert.Equal(new[] { "10.0.0.1", "10.0.0.2", "10.0.0.3" }, range.Select(c => c.Name));
            Assert.Equal(@"LAB\recorder", range.Account.AccountName);
            Assert.Equal(7, config.Find(Range).VideoRetentionPeriodDays);

            Assert.Null(config.Find(Broken));
            LogEventInfo error = Assert.Single(events.Records);
            Assert.Equal((2007, LogEventLevel.Error, Broken), (error.Id, error.Level, error.Parameters[0]));
            Assert.StartsWith("Unable to add this Monitored Object", error.Parameters[2]);
        }

        [Fact]
        public void TheCustomShareAndItsAccountWinOverTheArchive()
        {
            IACNode share = Common("UavrSettings");
            share.SetAttribute("UseCustomShare", true);
            share.SetAttribute("VideoShareUncPath", @"\\nas\videos");
            share.SetAttribute("VideoShareUserName", @"NAS\writer");
            share.SetAttribute("VideoSharePassword", "nas-secret");
            Store();

            UavrServerConfiguration config = new UavrConfigurationProvider(logger, events).GetActualConfiguration();

            Assert.Equal(@"NAS\writer", config.ArchiveAccount.UserName);
            Assert.EndsWith(@"\\nas\videos", config.AbsoluteSessionStorage);
            Assert.EndsWith(Path.Combine(@"\\nas\videos", Servers), config.Find(Servers).StoragePath);
        }

        [Fact]
        public void AnEmptyArchivePathIsRefused()
        {
            Common("AuditArchiveSettings").SetAttribute("AuditArchivePath", "");
            Store();

            Assert.Throws<ArchivePathArgumentException>(() => new UavrConfigurationProvider(logger, events).GetActualConfiguration());
        }

        [Fact]
        public void TheTrackerRaisesChangedOnlyForAChangedConfigurationAndKeepsTheOldOneOnFailure()
        {
            var provider = new UavrConfigurationProvider(logger, events);
            var tracker = new ConfigurationTracker<UavrServerConfiguration>(logger, events, provider, TimeSpan.FromMilliseconds(100));
            var changes = new List<UavrServerConfiguration>();
            var changed = new AutoResetEvent(false);
            tracker.Changed += cfg => { lock (changes) changes.Add(cfg); changed.Set(); };
            tracker.Start();
            try
            {
                Assert.Single(changes);
                Thread.Sleep(500);
                Assert.Single(changes);
                changed.Reset();

                root.GetChildByName("ManagedObjects").GetChildByName(Servers).SetAttribute("Name", "Renamed");
                Store();
                Assert.True(changed.WaitOne(5000));
                Assert.Equal("Renamed", tracker.Configuration.Find(Servers).DisplayName);

                int before = events.Records.Count;
                Common("AuditArchiveSettings").SetAttribute("AuditArchivePath", "");
                Store();
                tracker.TryReadConfiguration();
                Assert.Equal("Renamed", tracker.Configuration.Find(Servers).DisplayName);
                LogEventInfo warning = events.Records.Skip(before).First(r => r.Level == LogEventLevel.Warn);
                Assert.Equal((2005, "Unable to update the Ellavan Auditor configuration"), (warning.Id, warning.Parameters[0]));
                Assert.Equal(2, changes.Count);
            }
            finally
            {
                tracker.Stop();
            }
        }
    }
}

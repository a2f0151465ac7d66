extern alias collector;

using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Ellavan.AuditCore;
using collector::Ellavan.SQLA.Collector.Common;
using collector::Ellavan.SQLA.Collector.Configuration;
using collector::Ellavan.SQLA.Collector.Configuration.Host.Common;
using collector::Ellavan.SQLA.Collector.Omits;
using Security.Tests.AuditCore;
using Security.Tests.PEA;
using Xunit;
using AuditCollectionJob = collector::AuditCollectionJob;
using CommandLineParser = collector::CommandLineParser;
using NamedLockRunner = collector::NamedLockRunner;
using ServerItemStore = collector::ServerItemStore;
using TaskContext = collector::TaskContext;

namespace Security.Tests.SQLACollector
{
    public class CollectorStartTests : IDisposable
    {
        readonly string dir = Path.Combine(Path.GetTempPath(), "sqla-collector-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(dir))
                Directory.Delete(dir, true);
        }

        [Fact]
        public void WithoutArgumentsTheUsageLineGoesToTheLog()
        {
            var start = new ProcessStartInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Ellavan.SQLA.Collector.exe"))
            { UseShellExecute = false };
            start.EnvironmentVariables["ALLUSERSPROFILE"] = dir;
            using (var process = Process.Start(start))
                Assert.True(process.WaitForExit(60000));

            string log = File.ReadAllText(Path.Combine(dir, "Ellavan Auditor", "Data360Dsp", "Logs", "Trace.log"));
            Assert.Contains("Information: 0 : -128508803", log);
        }

        [Fact]
        public void TheParserMapsTheSwitchesAndKeepsTheLastTaskType()
        {
            var context = new CommandLineParser(new[] { "container", "-a", "-s", "--d", "-q", "-m", "-u", "-i", "-dd" }).Parse();

            Assert.Equal(TaskType.Status, context.GetTaskType());
            Assert.Equal(OperationType.Snapshot | OperationType.SendMail | OperationType.ForceSit, context.GetOperationType());
            Assert.Equal(TaskType.Daily, new CommandLineParser(new[] { "container", "-u", "-d", "-z", "-l", "-r" }).Parse().GetTaskType());
        }
    }

    [Collection("AuditCore store")]
    public class AuditCollectionJobTests : StoreFolderTest
    {
        const string MoId = "mo1";

        static void Store(IACNode root)
        {
            using (root)
                ConfigServerFactory.GetInstance().Store(root, EnumStoreMode.esmUpdate);
        }

        void StoreTask(int smtpPort)
        {
            IACNode mos = ACNodeFactory.CreateNode("monitoringobjects");
            IACNode mo = mos.AddChild(MoId);
            mo.SetAttribute("Name", "Finance SQL");
            mo.AddChild("scope").AddChild("item1", "sqlserver").SetAttribute("Name", "SQL01");
            mo.AddChild("streams").SetAttribute("UserName", @"CORP\collector");
            IACNode notifications = mo.AddChild("Notifications");
            notifications.AddChild("CollectionComparisionNotification");
            IACNode address = notifications.AddChild("Emails").AddChild("a1", "MailAddress");
            address.SetAttribute("Address", "dba@corp.example");
            address.SetAttribute("Enabled", true);
            Store(mos);

            IACNode analyzer = ACNodeFactory.CreateNode("SQLAnalyzer");
            analyzer.AddChild("SQLAnalyzer").AddChild("MetaStore");
            Store(analyzer);

            IACNode config = ACNodeFactory.CreateNode("_CONFIGURATION");
            IACNode smtp = config.AddChild("Common").AddChild("SmtpSettings");
            smtp.SetAttribute("SmtpServer", "127.0.0.1");
            smtp.SetAttribute("SmtpPort", smtpPort);
            smtp.SetAttribute("SmtpFromAddress", "sqla@corp.example");
            Store(config);

            IACNode licenses = ACNodeFactory.CreateNode("LicenseCounters");
            IACNode info = licenses.AddChild("SQLA").AddChild("LicenseInfo", "LicenseInfo");
            info.SetAttribute("Type", "Enterprise");
            info.SetAttribute("ExpirationDate", DateTime.UtcNow.AddDays(-3).ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture));
            Store(licenses);
        }

        [Fact]
        public void AnExpiredLicenceStopsTheRunAndIsMailed()
        {
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + Path.Combine(Dir, "eventlog"));
            try
            {
                using (var smtp = new SmtpListener())
                {
                    StoreTask(smtp.Port);
                    var context = new TaskContext();
                    context.SetTaskType(TaskType.Daily);
                    context.SetOperationType(OperationType.Snapshot | OperationType.SendMail);

                    using (var job = new AuditCollectionJob(MoId, context, new ConfigSectionHandler(), Ellavan.Spa.Common.CancellationToken.None))
                        job.Run();

                    Assert.False(File.Exists(Path.Combine(Dir, "AuditArchive.log")));
                    for (int i = 0; i < 100 && smtp.Messages.Count == 0; i++)
                        Thread.Sleep(50);
                    var message = Assert.Single(smtp.Messages);
                    Assert.Equal("dba@corp.example", Assert.Single(message.To));
                    Assert.Contains("Finance SQL", message.Data);
                    Assert.Contains("Expired: True", message.Data);
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", null);
            }
        }
    }

    public class CollectorStoresTests : IDisposable
    {
        readonly string dir = Path.Combine(Path.GetTempPath(), "sqla-stores-" + Guid.NewGuid().ToString("N"));

        public CollectorStoresTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        [Fact]
        public void OmitsReaderReadsTheOmitLines()
        {
            string file = Path.Combine(dir, "omits.xml");
            File.WriteAllLines(file, new[] { "# comment", "Finance*,SQL01<-Sales,NtLogon,CORP\\svc,WS1,App", "", "*,SQL02,SqlLogon" });

            var omits = new OmitsReader(file).ReadOmits().ToList();

            Assert.Equal(2, omits.Count);
            Assert.Equal("SQL01", omits[0].Server);
            Assert.Equal("Sales", omits[0].DatabaseName);
            Assert.Equal("CORP\\svc", omits[0].Account);
            Assert.Equal("App", omits[0].ApplicationName);
            Assert.Equal("SqlLogon", omits[1].Event);
            Assert.Null(omits[1].Account);
        }

        [Fact]
        public void FileBackedStoreKeepsItemsAcrossInstances()
        {
            var item = new ServerItem { ItemKey = new ItemKey { MoId = "mo1", ItemValue = "SQL01" }, Path = "p1", SqlId = "7" };
            new ServerItemStore(dir).Add(item);

            var again = new ServerItemStore(dir);
            Assert.Equal("7", Assert.Single(again.GetItems()).SqlId);
            again.RemoveKeys(new[] { item.ItemKey });
            Assert.Empty(new ServerItemStore(dir).GetItems());
        }

        [Fact]
        public void NamedLockRunnerKeepsASecondHolderOut()
        {
            var name = Guid.NewGuid().ToString("N");
            var entered = new ManualResetEventSlim();
            var release = new ManualResetEventSlim();
            bool secondRan = false;
            var first = new Thread(() => NamedLockRunner.RunExclusiveByName(name, Ellavan.Spa.Common.CancellationToken.None, () =>
            {
                entered.Set();
                release.Wait();
            }));
            first.Start();
            entered.Wait();
            var second = new Thread(() => NamedLockRunner.RunExclusiveByName(name, Ellavan.Spa.Common.CancellationToken.None, () => secondRan = true));
            second.Start();

            Assert.False(second.Join(500));
            Assert.False(secondRan);
            release.Set();
            Assert.True(second.Join(5000));
            Assert.True(secondRan);
            first.Join();
        }
    }
}

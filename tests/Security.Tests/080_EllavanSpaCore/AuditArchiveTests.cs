using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using ManualResetEvent = System.Threading.ManualResetEvent;
using Ellavan.AuditCore;
using Ellavan.Spa.Core.Logging;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Common.Core.Configurations.Nodes;
using Ellavan.Spa.Common.Core.Logging;
using Ellavan.Spa.Common.Data;
using Ellavan.Spa.Common.Data.Audit;
using Ellavan.Spa.Common.Threading;
using Ellavan.Spa.Core;
using Ellavan.Spa.Core.Audit;
using Ellavan.Spa.Core.AuditArchive;
using Ellavan.Spa.Core.Configurations;
using Ellavan.Spa.Core.Membership;
using Ellavan.Vma.Common.Configurations.Host;
using MembershipTracker.Interfaces.Data;
using Security.Tests.AuditCore;
using Xunit;

namespace Security.Tests.SpaCore
{
    [Collection("AuditCore store")]
    public class AuditArchiveTests : StoreFolderTest
    {
        private sealed class NoMemberships : IMembershipProvider
        {
            public IDictionary<string, IUserMembership> CollectMemberships(HashSet<string> userNames) => new Dictionary<string, IUserMembership>();
            public IUserMembership GetMembership(Guid id) => null;
            public void ClearMembershipHistory() { }
            public void Dispose() { }
        }

        [Fact]
        public void DatabaseChangesOfAReportAreCopiedIntoTheArchiveAndRemoved()
        {
            var data = new AuditDataManager(Path.Combine(Dir, "data"));
            var report = data.CreateReport(new DateTime(2026, 1, 1));
            string file;
            using (var writer = ((IContextCreationPolicy<IFileDataSetWriter<DatabaseChange>, DateTime>)data).Create(new DateTime(2026, 1, 1, 10, 0, 0)))
            {
                foreach (var who in new[] { @"CORP\ann", @"CORP\bob" })
                    writer.AppendRecord(new DatabaseChange(new AuditChange { ChangeType = AuditChangeType.Modified, ObjectType = "List", ObjectPath = "sites/hr/Lists/Tasks", WhereChanged = "http://sp", WhenChanged = new DateTime(2026, 1, 1, 9, 0, 0), Who = who }, null));
                file = writer.Close();
            }
            report.AddFileToReport(file, true);

            var factory = new AuditArchiveDataFactory(report, new LogDataHolder(Path.Combine(Dir, "positions"), ".pos", new DataSetAccessorFactory(new Version(1, 0), new UTF8Encoding(false))), report, false);
            var console = new ProxyConsoleConfigurationProvider(new RootNode(ConfigServerFactory.GetInstance()),
                new SpaServiceConfiguration(new HostItemKey { ContainerId = "farm1", ItemId = "item1", ItemValue = "http://ca" }) { FolderName = "item1" }, Dir, new NoLockPolicy());
            var log = new List<LogEventInfo>();
            var copier = AuditArchiveManagerParams.GetDefaultAuditArchiveCopierFactory(
                new ManagedObject { Name = Guid.NewGuid().ToString(), DisplayName = "SharePoint farm" }, () => "http://ca", console,
                new WaitPolicy(new ManualResetEvent(false)), new LogEventsCollection(log));
            var manager = new AuditArchiveManager(new AuditArchiveManagerParams(factory, console,
                CreationPolicyFactory.Create<ISaveArchiveDataErrorHandler>(() => null), copier, new LogEventsCollection(log),
                new MultithreadedModel<MonitorResourceLock>(), CultureInfo.InvariantCulture, new DataSetCustomReader(new LogEventFactory())));

            manager.MoveToArchive(CreationPolicyFactory.Create<IMembershipProvider>(() => new NoMemberships()), CancellationToken.None);

            Assert.Empty(log);
            var archive = File.ReadAllLines(Path.Combine(Dir, "AuditArchive.log"));
            Assert.Equal(2, archive.Length);
            Assert.Contains(@"CORP\ann", archive[0]);
            Assert.Contains("sites/hr/Lists/Tasks", archive[1]);
            Assert.DoesNotContain(report.GetDatabaseChanges(), x => x.DataSetAccessor.Exists);
        }
    }
}

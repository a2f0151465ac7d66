using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ellavan.SharePoint.Audit.Services.Interfaces;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Common.Core.Configurations.Nodes;
using Ellavan.Spa.Common.Core.Logging;
using Ellavan.Spa.Common.Core.Reports;
using Ellavan.Spa.Common.Data.Snapshot;
using Ellavan.Spa.Core;
using Ellavan.Spa.Core.Audit;
using Ellavan.Spa.Core.Configurations;
using Ellavan.Spa.Core.Logging;
using Ellavan.Spa.Core.Reports;
using Ellavan.Spa.Services.Interfaces;
using Ellavan.Vma.Common.Configurations.Host;
using Security.Tests.SpaCoreCommonConfigurations;
using Xunit;

namespace Security.Tests.SpaCore
{
    [Collection("AuditCore store")]
    public class RepositoryReportTests : SpaStore
    {
        [Fact]
        public void TheSecondRunsReportHoldsTheFarmsChangeAgainstTheRepositorySnapshot()
        {
            Store();
            var item = new SpaServiceConfiguration(new HostItemKey { ContainerId = "farm1", ItemId = "item1", ItemValue = Url }) { FolderName = "item1" };
            // 067's default resolver reads ALLUSERSPROFILE once a process: point the one instance at this folder.
            var dataPath = typeof(Ellavan.Common.DataPathResolver.DefaultDataPathResolver).GetField("dataPath", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            object savedPath = dataPath.GetValue(Ellavan.Common.DataPathResolver.DefaultDataPathResolver.Instance);
            dataPath.SetValue(Ellavan.Common.DataPathResolver.DefaultDataPathResolver.Instance, Path.Combine(Dir, "Ellavan Auditor", "Data360Dsp") + Path.DirectorySeparatorChar);
            var console = new ProxyConsoleConfigurationProvider(new RootNode(Server), item, Dir, new NoLockPolicy());
            // The item's repository folder, as the service's start leaves it.
            Directory.CreateDirectory(console.DataPath);
            var log = new List<LogEventInfo>();
            var builder = new RepositoryReportBuilder(console, new LogEventsCollection(log), CancellationToken.None, new NoLockPolicy(), new LogEventFactory());
            string temp = Path.Combine(Dir, "report-temp");

            List<SnapshotChange> Run(Version version, DateTime time)
            {
                new AuditDataManager(temp).CreateReport(time);
                var service = (ISharePointDataService)new SnapshotTests.FarmService(version).GetTransparentProxy();
                using (var report = builder.BuildReport(service, new IFileEventWriter[0], Url, new ChangeSummaryReportParameters(temp, Path.Combine(Dir, "health"), time), true))
                {
                    var changes = new List<SnapshotChange>();
                    foreach (var file in report.Get().GetSnapshotChanges())
                        using (var reader = file.DataSetAccessor.OpenReader())
                            while (!reader.IsEof())
                                changes.Add(reader.GetNextRecord());
                    return changes;
                }
            }

            try
            {
                // The first run has no repository snapshot to compare with: an empty summary and an
                // invalid-snapshot event.
                Assert.Empty(Run(new Version(15, 0), new DateTime(2026, 1, 1, 0, 0, 0, DateTimeKind.Utc)));
                Assert.Equal(1259, Assert.Single(log).Id);
                log.Clear();
                var second = Run(new Version(16, 0), new DateTime(2026, 1, 2, 0, 0, 0, DateTimeKind.Utc));

                Assert.Empty(log);
                var farm = Assert.Single(second);
                Assert.Equal(ObjectType.Farm, farm.ObjectType);
                Assert.Equal(ChangeType.Modified, farm.ChangeType);
                Assert.Equal(new Version(16, 0), new AuditDataManager(console.DataPath).GetDefaultSnapshot().GetFarmData().OpenReader().GetNextRecord().Version);
            }
            finally
            {
                dataPath.SetValue(Ellavan.Common.DataPathResolver.DefaultDataPathResolver.Instance, savedPath);
            }
        }
    }
}

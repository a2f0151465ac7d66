using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using Ellavan.SharePoint.Audit.Services.Interfaces;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core.Logging;
using Ellavan.Spa.Common.Data.Snapshot;
using Ellavan.Spa.Core.Audit;
using Ellavan.Spa.Core.Audit.Snapshot;
using Security.Tests.SpaCommonData;
using Xunit;

namespace Security.Tests.SpaCore
{
    public class SnapshotTests
    {
        /// <summary>
        /// The farm as the agent's data service describes it: one farm of the given version, no
        /// servers or web applications.
        /// </summary>
        internal sealed class FarmService : RealProxy
        {
            private static readonly Guid FarmId = new Guid("0d2a4a0e-1111-4c22-9333-444455556666");
            private readonly Version version;

            public FarmService(Version version) : base(typeof(ISharePointDataService))
            {
                this.version = version;
            }

            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                object result;
                switch (call.MethodName)
                {
                    case "GetFarm":
                        result = new Farm { Id = FarmId, DisplayName = "Farm" };
                        break;
                    case "GetFarmData":
                        result = new FarmData(FarmId) { Version = version, ConfigDatabase = new DatabaseInfo { Database = "SP_Config", Server = "sql01" } };
                        break;
                    case "GetServersData":
                        result = new List<ServerData>();
                        break;
                    case "GetWebAppsData":
                        result = new List<WebAppData>();
                        break;
                    default:
                        throw new NotSupportedException(call.MethodName);
                }
                return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
            }
        }

        [Fact]
        public void TwoSnapshotsOfAFarmGiveItsChangedVersion()
        {
            using (var temp = new TempFolder())
            {
                var manager = new AuditDataManager(temp.Path);
                var logEvents = new List<LogEventInfo>();
                var before = SnapshotUtils.Create(manager, (ISharePointDataService)new FarmService(new Version(15, 0)).GetTransparentProxy(), new DateTime(2026, 1, 1), logEvents, CancellationToken.None);
                var after = SnapshotUtils.Create(manager, (ISharePointDataService)new FarmService(new Version(16, 0)).GetTransparentProxy(), new DateTime(2026, 1, 2), logEvents, CancellationToken.None);

                var changes = SnapshotComparer.CompareSnapshots(before, after, CancellationToken.None);
                var snapshotChanges = new SnapshotChangesBuilder(new DateTime(2026, 1, 2), "http://ca.example:2013", new CompareSnapshotItemErrorHandler(new LogEventsCollection(logEvents))).GetChanges(changes).ToList();

                Assert.Empty(logEvents);
                var farm = Assert.Single(snapshotChanges);
                Assert.Equal(ObjectType.Farm, farm.ObjectType);
                Assert.Equal(ChangeType.Modified, farm.ChangeType);
                var version = Assert.IsType<Ellavan.Spa.Common.Data.SingleChangeDetail>(Assert.Single(farm.Details));
                Assert.Equal("15.0", version.Value.OldValue);
                Assert.Equal("16.0", version.Value.NewValue);

                SnapshotUtils.Move(manager, manager, after);
                Assert.True(manager.GetDefaultSnapshot().Validate());
                Assert.Empty(manager.GetSnapshots());
            }
        }
    }
}

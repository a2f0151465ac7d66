using System;
using Ellavan.AuditCore;
using EllaVan.ChangeReporterConfigurator;
using Xunit;

namespace Security.Tests.ChangeReporterConfigurator
{
    [Collection("AuditCore store")]
    public class DataCollectionCommandManagerTests : ConfiguratorStore
    {
        public DataCollectionCommandManagerTests()
        {
            using (IACNode db = ACNodeFactory.CreateNode("AuditDB"))
            {
                db.AddChild("DataCollectionCommandNode");
                Server.Store(db, EnumStoreMode.esmReplace);
            }
        }

        [Fact]
        public void AddsStartAndStopReadsTheLatestAndRemovesUnits()
        {
            Guid customer = Guid.NewGuid(), ou = Guid.NewGuid(), otherOu = Guid.NewGuid();
            var manager = new DataCollectionCommandManager(Server);
            DateTime before = DateTime.Now.AddSeconds(-1);

            manager.AddStart(customer, ou);
            Assert.True(manager.TryGetCommand(customer, ou, out DataCollectionCommand start));
            Assert.Equal(DataCollectionCommand.State.Start, start.Command);
            Assert.InRange(start.CommandDateTime, before, DateTime.Now.AddSeconds(1));

            manager.AddStop(customer, ou);
            Assert.True(manager.TryGetCommand(customer, ou, out DataCollectionCommand stop));
            Assert.Equal(DataCollectionCommand.State.Stop, stop.Command);
            Assert.NotEqual(start.Identifier, stop.Identifier);

            manager.AddStart(customer, otherOu);
            manager.Remove(new[] { ou });
            Assert.False(manager.TryGetCommand(customer, ou, out _));
            Assert.True(manager.TryGetCommand(customer, otherOu, out _));
            Assert.False(manager.TryGetCommand(Guid.NewGuid(), otherOu, out _));
        }
    }
}

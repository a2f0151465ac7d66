using Ellavan.AuditCore;
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Core.Common.Configurations;
using Ellavan.Spa.Core.Common.Configurations.Nodes;
using Xunit;
using Item = Ellavan.Spa.Core.Configurations.Interfaces.Nodes.AuditedSystems.SpaCollectorNode.ScopeItems.Item;

namespace Security.Tests.SpaCoreCommonConfigurations
{
    [Collection("AuditCore store")]
    public class NodeWrapperTests : SpaStore
    {
        [Fact]
        public void ASpaCollectorIsFoundOrNotByEachManagedObjectNode()
        {
            Store();
            using (var farm = Farm())
            using (IACNode collector = farm.TryGetSpaCollectorNode())
                Assert.True(collector.GetAttributeBool("Enabled"));
            using (var farm = new ManagedObjectNode2(Retrieve("/_CONFIGURATION/ManagedObjects/farm1"), true))
            using (IACNode collector = farm.TryGetSpaCollectorNode())
                Assert.NotNull(collector.CheckChildByName("ScopeItems"));

            Server.DeleteByPath(CollectorPath + Ellavan.Spa.Core.Configurations.Interfaces.Nodes.AuditedSystems.SpaCollectorNode.Name);
            using (var farm = Farm())
            {
                Assert.Null(farm.TryGetSpaCollectorNode());
                Assert.Throws<Hrx>(() => farm.GetSpaCollectorNode());
            }
            using (var farm = new ManagedObjectNode2(Retrieve("/_CONFIGURATION/ManagedObjects/farm1"), true))
            {
                Assert.Null(farm.TryGetSpaCollectorNode());
                Assert.Throws<Hrx>(() => farm.GetSpaCollectorNode());
            }
        }

        [Fact]
        public void TheCurrentRetentionNodeWinsOverTheTraditionalOne()
        {
            IACNode traditional = ScopeItem.AddChild(Item.RetentionTraditional.Name).AddChild(Item.Retention.SharePointEvent.Name);
            traditional.SetAttribute(Item.Retention.SharePointEvent.Period, 1L);
            using (var item = new CollectorItemNode2(ScopeItem.ShallowCopy(), true))
            {
                using (IACNode node = item.GetSharePointEventRetentionNode())
                    Assert.Equal(864000000000L, node.GetAttributeInt64(Item.Retention.SharePointEvent.Period));
                ScopeItem.RemoveChild(ScopeItem.GetChildByName(Item.Retention.Name));
                using (IACNode node = item.GetSharePointEventRetentionNode())
                    Assert.Equal(1L, node.GetAttributeInt64(Item.Retention.SharePointEvent.Period));
            }
        }

        [Fact]
        public void GetManagedObjectGivesNameAndDisplayName()
        {
            Store();
            using (var farm = Farm())
            {
                ManagedObject managedObject = new ConfigurationHelper().GetManagedObject(farm);
                Assert.Equal("farm1", managedObject.Name);
                Assert.Equal("SharePoint farm", managedObject.DisplayName);
            }
        }
    }
}

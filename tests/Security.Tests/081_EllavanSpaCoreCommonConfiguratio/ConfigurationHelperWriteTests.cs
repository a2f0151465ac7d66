using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.AuditCore;
using Ellavan.Spa.Common.Core.Configurations.Interfaces;
using Ellavan.Spa.Core.Common.Configurations;
using Ellavan.Spa.Core.Common.Configurations.Nodes;
using Ellavan.Spa.Core.Configurations.Interfaces;
using Xunit;

namespace Security.Tests.SpaCoreCommonConfigurations
{
    [Collection("AuditCore store")]
    public class ConfigurationHelperWriteTests : SpaStore
    {
        readonly ConfigurationHelper helper = new ConfigurationHelper();

        [Fact]
        public void SavesLogonDeploymentMethodAndRecipients()
        {
            Store();
            using (var collector = new CollectorNode2(Retrieve(CollectorPath + Ellavan.Spa.Core.Configurations.Interfaces.Nodes.AuditedSystems.SpaCollectorNode.Name), true))
            {
                helper.SaveLogon(collector, false, false);
                using (IACNode node = collector.GetNode())
                    Server.Store(node, EnumStoreMode.esmReplace);
            }
            IACNode deploy = ScopeItem.GetChildByName("Deploy");
            helper.SaveDeploymentMethod(deploy, DeploymentMethod.RdpSession);
            Assert.Equal(DeploymentMethod.RdpSession, helper.GetDeploymentMethod(deploy));
            deploy.DeleteAttribute("Method");
            Assert.Equal(DeploymentMethod.Farm, helper.GetDeploymentMethod(deploy, DeploymentMethod.Farm));
            Assert.ThrowsAny<Exception>(() => helper.GetDeploymentMethod(deploy));

            using (var farm = new ManagedObjectNode2(Retrieve("/_CONFIGURATION/ManagedObjects/farm1"), true))
            {
                var report = new ReportConfiguration();
                report.Recipients.Add(Guid.NewGuid(), new Recipient { Email = "audit@example.com", Enabled = false });
                helper.Save(farm, report);
                using (IACNode node = farm.GetNode())
                    Server.Store(node, EnumStoreMode.esmReplace);
            }

            var config = new ConfigurationFactory().Create(Url);
            using (var farm = Farm())
                helper.Load(farm, config, Url);
            Assert.False(config.CollectWorkstation);
            Assert.False(config.ResolveMacAddress);
            Recipient recipient = config.ReportConfiguration.Recipients.Values.Single();
            Assert.Equal("audit@example.com", recipient.Email);
            Assert.False(recipient.Enabled);
        }

        [Fact]
        public void SelectedItemsKeepTheAuditTypeAsUInt64AndMergeByStoredKey()
        {
            IACNode node = ACNodeFactory.CreateNode("item");
            var item = new CustomAuditItem("http://sp", SharePointObjectType.WebApplication, SharePointAuditTypes.All);
            var serializer = new CustomAuditItemSerializer();
            serializer.Serialize(node, item);
            Assert.Equal(7ul, node.GetAttributeUInt64("AuditType"));
            Assert.Equal(item, serializer.Deserialize(node));

            IACNode items = ScopeItem.GetChildByName("SelectedAuditItems");
            IACNode old = items.AddChild(Guid.NewGuid().ToString());
            old.SetAttribute("Url", "http://sp/sites/old");
            old.SetAttribute("ObjectType", "Farm");
            old.SetAttribute("AuditType", 1ul);
            var stored = new CustomAuditItem("http://SP/sites/HR", SharePointObjectType.SiteCollection, SharePointAuditTypes.Security | SharePointAuditTypes.Content);
            var added = new CustomAuditItem("http://sp/sites/it", SharePointObjectType.SiteCollection, SharePointAuditTypes.Errors);

            helper.SaveItems(items, new HashSet<CustomAuditItem> { stored, added });

            var loaded = new Dictionary<Guid, CustomAuditItem>();
            helper.Load(items, loaded);
            Assert.Equal(2, loaded.Count);
            Assert.Equal(stored, loaded[StoredItemKey]);
            Assert.Equal(added, loaded[added.Guid]);
        }
    }
}

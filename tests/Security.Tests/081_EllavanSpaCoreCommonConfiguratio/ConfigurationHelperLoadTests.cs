using System;
using System.Linq;
using Ellavan.AuditCore;
using Ellavan.Spa.Core.Common.Configurations;
using Ellavan.Spa.Core.Common.Configurations.Nodes;
using Ellavan.Spa.Core.Configurations.Interfaces;
using Xunit;

namespace Security.Tests.SpaCoreCommonConfigurations
{
    [Collection("AuditCore store")]
    public class ConfigurationHelperLoadTests : SpaStore
    {
        [Fact]
        public void LoadFillsAConfigurationFromTheManagedObjectsSpaCollector()
        {
            Store();
            var config = new ConfigurationFactory().Create(null);
            using (var farm = Farm())
                new ConfigurationHelper().Load(farm, config, Url);

            Assert.Equal(Url, config.CentralAdministrationUrl);
            Assert.True(config.Enabled);
            Assert.False(config.AutomaticAuditConfiguration);
            Assert.False(config.CollectGroupMemberships);
            Assert.True(config.CollectWorkstation);
            Assert.True(config.ResolveMacAddress);
            Assert.Equal(6010, config.EventServicePort);
            Assert.Equal(100u, config.EventsPerRequestCount);
            Assert.False(config.AuditSecurityEvents);
            Assert.True(config.AuditContentEvents);
            Assert.False(config.AuditAllFarm);
            Assert.Equal(TimeSpan.FromMinutes(10), config.SynchronizeTimePeriod);
            Assert.Equal(TimeSpan.FromMinutes(30), config.ConfigurationTimePeriod);
            Assert.Equal(TimeSpan.FromHours(2), config.SynchronizationTaskWaitTimeout);
            Assert.Equal(3, config.DefaultSiteCollectionLogRetention);
            Assert.Equal(4u, config.MaxThreadsForSites);

            Assert.Equal(DeploymentMethod.CopyToTarget, config.DeployConfiguration.DeploymentMethod);
            Assert.Equal("web01", config.DeployConfiguration.TargetComputer);
            Assert.Equal(TimeSpan.FromMinutes(20), config.DeployConfiguration.DeployTimeout);
            Assert.True(config.AuditConfiguration.ViewConfiguration.AuditChildWebSites);
            CustomAuditItem item = config.AuditConfiguration.SelectedItems[StoredItemKey];
            Assert.Equal(new CustomAuditItem("http://sp/sites/hr", SharePointObjectType.SiteCollection, SharePointAuditTypes.Security | SharePointAuditTypes.Content), item);
            Assert.False(config.RetentionConfiguration.SharePointEvent.Enabled);
            Assert.Equal(TimeSpan.FromDays(1), config.RetentionConfiguration.SharePointEvent.Period);
            Assert.Equal(@"CORP\spaudit", config.Account.UserName);
            Assert.Equal("secret", config.Account.Password);
            Assert.Equal("admin@example.com", config.ReportConfiguration.Recipients.Values.Single().Email);
        }

        [Fact]
        public void MissingNodesThrowOnlyWhenItemsAreRequired()
        {
            ScopeItem.RemoveChild(ScopeItem.GetChildByName("Deploy"));
            ManagedObject.SetAttribute("Enabled", false);
            Store();

            using (var farm = Farm())
                Assert.Throws<Hrx>(() => new ConfigurationHelper().Load(farm, new ConfigurationFactory().Create(Url), Url));

            var config = new ConfigurationFactory().Create(Url);
            using (var farm = new ManagedObjectNode2(Retrieve("/_CONFIGURATION/ManagedObjects/farm1"), true))
                new ConfigurationHelper().Load(farm, config, Url, false);
            Assert.False(config.Enabled);
            Assert.Equal(6010, config.EventServicePort);
            Assert.Equal(DeploymentMethod.Farm, config.DeployConfiguration.DeploymentMethod);
            Assert.Equal(TimeSpan.FromMinutes(10), config.DeployConfiguration.DeployTimeout);

            config = new ConfigurationFactory().Create("http://other");
            using (var farm = Farm())
                new ConfigurationHelper().Load(farm, config, "http://other", false);
            Assert.Equal(5010, config.EventServicePort);
            Assert.Empty(config.AuditConfiguration.SelectedItems);
            Assert.True(config.RetentionConfiguration.SharePointEvent.Enabled);
        }
    }
}

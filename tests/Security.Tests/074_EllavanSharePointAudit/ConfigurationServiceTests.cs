using System;
using System.Linq;
using System.Threading;
using Ellavan.SharePoint.Audit.Services.Interfaces;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Xunit;

namespace Security.Tests.SharePointAudit
{
    [Collection("SharePoint farm")]
    public class ConfigurationServiceTests : SharePointFarm
    {
        private static AuditConfiguration ListAudit(bool withWeb)
        {
            var list = new ListAuditConfiguration { Id = ListId };
            list.ItemOperations.Add(ItemAuditOperation.ItemAdded);
            var web = new WebAuditConfiguration { Id = RootWebId };
            if (withWeb)
                web.AuditView = true;
            web.ListConfigurations.Add(list);
            var site = new SiteAuditConfiguration { Id = new SiteKey(SiteId, WebAppId), SecurityOperations = SecurityOperations.SecGroupCreate };
            site.WebConfigurations.Add(web);
            var configuration = new AuditConfiguration();
            configuration.SiteConfigurations.Add(site);
            return configuration;
        }

        private static SPList TasksList()
        {
            using (var site = new SPSite(SiteId))
                return site.RootWeb.Lists[ListId];
        }

        [Fact]
        public void SetsReceiversAndFlagsSyncAndAsyncStoresThemAndRemovesThem()
        {
            var service = Client<IConfigurationService>("Ellavan.SharePoint.Audit.Services.Interfaces.IConfigurationService");

            var result = service.SetAuditConfiguration(ListAudit(true), false, new AuditConfiguration());

            var receiver = TasksList().EventReceivers.Single();
            Assert.Equal(SPEventReceiverType.ItemAdded, receiver.Type);
            Assert.Equal("Ellavan.SharePoint.Audit.EventReceivers.ItemEventReceiver", receiver.Class);
            using (var site = new SPSite(SiteId))
            {
                Assert.Equal(SPAuditMaskType.View, site.Audit.AuditFlags & SPAuditMaskType.View);
                Assert.Equal(SPAuditMaskType.SecurityChange, site.Audit.AuditFlags & SPAuditMaskType.SecurityChange);
            }
            var listStatus = result.AddedConfiguration.ListItems.Single().Value;
            Assert.Empty(listStatus.Operations[AuditOperation.ItemAdded].Errors);

            var stored = service.GetAuditConfiguration().SiteConfigurations.Single().WebConfigurations.Single();
            Assert.Equal(ListId, stored.ListConfigurations.Single().Id);

            // The list left out of the configuration loses its receiver; asynchronously.
            Assert.Equal(AsyncState.Starting, service.SetAuditConfigurationAsync(new AuditConfiguration(), false, ListAudit(false)));
            var state = AsyncState.Starting;
            for (var i = 0; i < 100 && state != AsyncState.Finished; i++)
            {
                Thread.Sleep(100);
                state = service.GetAsyncSetAuditOpeationState();
            }
            Assert.Equal(AsyncState.Finished, state);
            Assert.NotNull(service.GetAsyncSetAuditOperationResult());
            Assert.Empty(TasksList().EventReceivers);
            Assert.Empty(service.GetAuditConfiguration().SiteConfigurations);
        }
    }
}

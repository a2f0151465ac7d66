using System;
using System.IO;
using System.Linq;
using Ellavan.SharePoint.Audit.Services.Interfaces;
using Ellavan.SharePoint.Diagnostics;
using Ellavan.SharePoint.Diagnostics.NLog;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using NLog;
using NLog.Config;
using Xunit;

namespace Security.Tests.SharePointAudit
{
    [Collection("SharePoint farm")]
    public class FarmFeatureTests : SharePointFarm
    {
        private static readonly Guid FarmFeatureId = new Guid("003b998f-3b94-4a6e-969c-a64179cd8398");

        [Fact]
        public void ActivationRegistersLoggingAndDeactivationRemovesTheAuditConfiguration()
        {
            var features = SPWebService.ContentService.Features;
            features.Remove(FarmFeatureId);
            Assert.Null(LoggingService.GetLocal());

            features.Add(FarmFeatureId);
            var service = LoggingService.GetLocal();
            Assert.Equal(SPObjectStatus.Online, service.Status);
            var category = LoggingService.GetCategoryName(SharePointCategoryId.Spa);
            Assert.Equal(TraceSeverity.Medium, service.Areas[service.AreaName].Categories[category].TraceSeverity);

            var target = new SharePointLogTarget { CategoryName = category, Layout = "${message}" };
            var config = new LoggingConfiguration();
            config.AddRule(LogLevel.Trace, LogLevel.Fatal, target);
            var logger = new LogFactory(config).GetLogger("test");
            logger.Info("written at medium");
            logger.Debug("skipped at verbose");
            var trace = File.ReadAllText(SPFarm.Local.LogFile);
            Assert.Contains("written at medium", trace);
            Assert.DoesNotContain("skipped at verbose", trace);

            var list = new ListAuditConfiguration { Id = ListId };
            list.ItemOperations.Add(ItemAuditOperation.ItemAdded);
            var web = new WebAuditConfiguration { Id = RootWebId };
            web.ListConfigurations.Add(list);
            var site = new SiteAuditConfiguration { Id = new SiteKey(SiteId, WebAppId) };
            site.WebConfigurations.Add(web);
            var audit = new AuditConfiguration();
            audit.SiteConfigurations.Add(site);
            Client<IConfigurationService>("Ellavan.SharePoint.Audit.Services.Interfaces.IConfigurationService").SetAuditConfiguration(audit, false, new AuditConfiguration());
            using (var spSite = new SPSite(SiteId))
                Assert.Single(spSite.RootWeb.Lists[ListId].EventReceivers);

            features.Remove(FarmFeatureId);
            Assert.Null(LoggingService.GetLocal());
            using (var spSite = new SPSite(SiteId))
                Assert.Empty(spSite.RootWeb.Lists[ListId].EventReceivers);
        }
    }
}

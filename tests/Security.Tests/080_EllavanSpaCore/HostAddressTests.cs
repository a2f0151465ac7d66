using System;
using System.IO;
using Ellavan.SharePoint.Audit.Services.Interfaces;
using Ellavan.Spa.Common;
using Ellavan.Spa.Core;
using Ellavan.Spa.Core.Audit;
using Ellavan.Spa.Core.Configurations;
using Ellavan.Vma.Common.Configurations.Host;
using Security.Tests.SpaCoreCommonConfigurations;
using Xunit;

namespace Security.Tests.SpaCore
{
    [Collection("AuditCore store")]
    public class HostAddressTests : SpaStore
    {
        private static WebSiteEvent Web(string client)
        {
            var site = new SiteKey(Guid.NewGuid(), Guid.NewGuid());
            return new WebSiteEvent(new WebSiteKey(Guid.NewGuid(), site), WebAuditOperation.WebMoved) { UserHostAddress = client };
        }

        [Fact]
        public void TheClientsMacComesFromTheArpTableAndAnUnknownAddressGetsNone()
        {
            Store();
            var item = new SpaServiceConfiguration(new HostItemKey { ContainerId = "farm1", ItemId = "item1", ItemValue = Url }) { FolderName = "item1" };
            IManagedObjectConfiguration configuration;
            using (var farm = Farm())
                configuration = new ConfigurationManager(Path.Combine(Dir, "config")).CreateItemConfiguration(farm, item, new NoLockPolicy());
            var arp = Path.Combine(Dir, "arp");
            File.WriteAllText(arp, "IP address       HW type     Flags       HW address            Mask     Device\n192.0.2.7        0x1         0x2         0a:1b:2c:3d:4e:5f     *        eth0\n");
            Environment.SetEnvironmentVariable("MACRESOLVER_ARP_FILE", arp);
            try
            {
                var preprocessor = new HostAddressPreprocessor(configuration, new MacAddressProvider(),
                    new DictionaryCache<string, string, MultithreadedModel<MonitorResourceLock>>(new TimeoutHelperFactory<MultithreadedModel<MonitorResourceLock>>(TimeSpan.FromMinutes(5)), TimeSpan.FromMinutes(5)));
                var known = Web("192.0.2.7");
                var unknown = Web("198.51.100.9");

                Assert.True(preprocessor.PreprocessEvent(known));
                Assert.True(preprocessor.PreprocessEvent(unknown));

                Assert.Equal("0A-1B-2C-3D-4E-5F", known.MacAddress);
                Assert.Null(unknown.MacAddress);
                Assert.Equal("198.51.100.9", unknown.UserHostAddress);
            }
            finally
            {
                Environment.SetEnvironmentVariable("MACRESOLVER_ARP_FILE", null);
            }
        }
    }
}

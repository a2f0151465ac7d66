using System.IO;
using System.Linq;
using System.Xml.Linq;
using Ellavan.Spa.Common;
using Ellavan.Spa.Core.Configurations;
using Ellavan.Vma.Common.Configurations.Host;
using Security.Tests.SpaCoreCommonConfigurations;
using Xunit;

namespace Security.Tests.SpaCore
{
    [Collection("AuditCore store")]
    public class ManagedObjectConfigurationTests : SpaStore
    {
        [Fact]
        public void CreatingAnItemWritesItsWcfConfigsAndLoadsItBack()
        {
            Store();
            var folder = Path.Combine(Dir, "config");
            var item = new SpaServiceConfiguration(new HostItemKey { ContainerId = "farm1", ItemId = "item1", ItemValue = Url }) { FolderName = "item1" };
            var manager = new ConfigurationManager(folder);
            IManagedObjectConfiguration created;
            using (var farm = Farm())
                created = manager.CreateItemConfiguration(farm, item, new NoLockPolicy());

            var service = XDocument.Load(created.ServiceConfigFile);
            var endpoints = service.Descendants("service").ToDictionary(x => (string)x.Attribute("name"), x => x.Element("endpoint"));
            Assert.StartsWith("net.pipe://localhost/", (string)endpoints["Ellavan.Spa.Services.TaskService"].Attribute("address"));
            Assert.Equal("netNamedPipeBinding", (string)endpoints["Ellavan.Spa.Services.TaskService"].Attribute("binding"));
            Assert.Matches("^net.tcp://[^/]+:6010/", (string)endpoints["Ellavan.Spa.Services.EventService"].Attribute("address"));
            Assert.Equal("netTcpBinding", (string)endpoints["Ellavan.Spa.Services.EventService"].Attribute("binding"));
            Assert.All(service.Descendants("client").Elements("endpoint"), x => Assert.StartsWith(Url + "/", (string)x.Attribute("address")));
            Assert.Equal("TransportCredentialOnly", (string)service.Descendants("binding").Single().Element("security").Attribute("mode"));
            Assert.All(XDocument.Load(created.ProviderConfigFile).Descendants("endpoint"), x => Assert.StartsWith("net.pipe://localhost/", (string)x.Attribute("address")));
            Assert.Matches("^net.tcp://[^/]+:6010/.*/IEventService$", (string)XDocument.Load(created.EventReceiverConfigFile).Descendants("endpoint").Single().Attribute("address"));

            IManagedObjectConfiguration loaded;
            using (var farm = Farm())
                loaded = manager.GetItemConfiguration(farm, item, new NoLockPolicy(), false);
            Assert.Equal(Url, loaded.CommonConfiguration.CentralAdministrationUrl);
            Assert.Equal(6010, loaded.CommonConfiguration.EventServicePort);
            Assert.Empty(loaded.ExcludedWebApplications);
        }
    }
}

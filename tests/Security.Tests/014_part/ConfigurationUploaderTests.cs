using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Ellavan.AuditCore;
using EllaVan.CommonHelper;
using MspServerStub;
using Security.Tests.LicenseUsageStatisticsSender;
using Xunit;

namespace Security.Tests.MspAuditCoreConfigurationUploader
{
    [Collection("AuditCore store")]
    public class ConfigurationUploaderTests : SenderRun
    {
        const string Uploader = "Ellavan.PELVEVO.MspAuditCoreConfigurationUploader.exe";

        [Fact]
        public void UploadsTheConfigurationOrExitsWithOneAndTheMessage()
        {
            Guid container = Guid.NewGuid(), system = Guid.NewGuid();
            IACNode mo = Configuration.GetChildByName("ManagedObjects").AddChild(container.ToString());
            mo.SetAttribute("Name", "Head office");
            mo.AddChild("AuditedSystems").AddChild(system.ToString()).AddChild("ScopeItems");
            StoreConfiguration();
            StoreWatchdogNode();
            using (IACNode msp = ACNodeFactory.CreateNode("SystemSettings"))
            {
                msp.AddChild("PELVEVOAssociatedProducts").AddChild("MSP").SetAttribute("CustomInstanceIdentificator", "customer-7");
                Server.Store(msp, EnumStoreMode.esmUpdate);
            }

            string output, traces;
            using (var server = new MspServer(Received))
            {
                ConsoleRegistryAccessor.SetValue(AddressValueName, server.Url);
                Assert.Equal(0, Run(Uploader, out output, out traces));
            }
            Assert.Equal(string.Empty, output);
            XElement sent = XElement.Load(Assert.Single(Directory.GetFiles(Received)));
            Assert.Equal("install-1", (string)sent.Element("InstallIdentificator"));
            Assert.Equal("customer-7", (string)sent.Element("CustomInstanceIdentificator"));
            XElement sentContainer = sent.Element("Containers").Elements("Container").Single();
            Assert.Equal(container.ToString(), (string)sentContainer.Attribute("Id"));
            Assert.Equal(system.ToString(), (string)sentContainer.Elements("AuditedSystem").Single());

            // The stand-in is gone: nothing listens at the address any more.
            Assert.Equal(1, Run(Uploader, out output, out traces));
            Assert.NotEmpty(output);
            Assert.Contains("Error: 0 : System.Net.WebException: " + output, traces);
        }
    }
}

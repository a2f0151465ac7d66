using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;
using EllaVan.ChangeReporterConfigurator;
using EllaVan.CommonHelper;

namespace Ellavan.PELVEVO.MSPHelper
{
    /// <summary>
    /// Sends the MSP AuditCore configuration, the install identity, the custom instance id and the
    /// audited systems of each container, as XML to the MSP address; any failure is thrown.
    /// </summary>
    public class MspAuditCoreConfigurationUploadFacade
    {
        /// <summary>
        /// The value under the console's key that holds the MSP address, the one the licence usage
        /// statistics sender reads; its name is a hidden string there, so it is its id here too.
        /// </summary>
        public const string AddressValueName = "-1284993929";

        private readonly InstallIdentityConfigurationReader installIdentityReader = new InstallIdentityConfigurationReader();

        private readonly MspAuditCoreConfigurationReader mspConfigurationReader = new MspAuditCoreConfigurationReader();

        public void Upload()
        {
            string address;
            if (!ConsoleRegistryAccessor.TryGetValue<string>(AddressValueName, out address) || string.IsNullOrEmpty(address))
                throw new InvalidOperationException("The MSP address is not set.");

            byte[] bytes = Encoding.UTF8.GetBytes(BuildConfiguration().ToString());
            Trace.TraceInformation("Uploading the MSP AuditCore configuration to '{0}'...", address);

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(address);
            request.Method = "POST";
            request.ContentType = "application/xml; charset=utf-8";
            request.ContentLength = bytes.Length;
            using (Stream requestStream = request.GetRequestStream())
            {
                requestStream.Write(bytes, 0, bytes.Length);
            }

            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            {
                Trace.TraceInformation("The MSP AuditCore configuration has been uploaded: {0}", response.StatusCode);
            }
        }

        private XElement BuildConfiguration()
        {
            using (ChangeReporterConfigurator configurator = new ChangeReporterConfigurator())
            {
                return new XElement("MSPAuditCoreConfiguration",
                    new XElement("InstallIdentificator", installIdentityReader.ReadInstallIdentificator()),
                    new XElement("CustomInstanceIdentificator", mspConfigurationReader.ReadCustomInstanceIdentificator()),
                    new XElement("Containers", configurator.GetContainerService().Read().Select(container =>
                        new XElement("Container",
                            new XAttribute("Id", container.Id),
                            new XAttribute("Name", container.Name ?? string.Empty),
                            container.AuditedSystems.Select(system => new XElement("AuditedSystem", system.Id))))));
            }
        }
    }
}

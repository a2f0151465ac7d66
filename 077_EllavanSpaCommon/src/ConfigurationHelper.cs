using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.ServiceModel.Configuration;

namespace Ellavan.Spa.Common
{
    /// <summary>
    /// The system.serviceModel settings of a configuration file other than the program's own,
    /// read and saved through that file's Configuration.
    /// </summary>
    public class ConfigurationHelper
    {
        private readonly Services.ConfigurationHelper helper;

        public ConfigurationHelper(string configurationFile)
        {
            if (string.IsNullOrEmpty(configurationFile)) throw new ArgumentNullException("configurationFile");
            Configuration = ConfigurationManager.OpenMappedExeConfiguration(
                new ExeConfigurationFileMap { ExeConfigFilename = configurationFile }, ConfigurationUserLevel.None);
            helper = new Services.ConfigurationHelper(Configuration);
        }

        public Configuration Configuration { get; private set; }

        public ServiceModelSectionGroup GetServiceModelSection()
        {
            return helper.GetServiceModelSection();
        }

        /// <summary>
        /// The file's service elements of the given name (the service's configuration name).
        /// </summary>
        public IEnumerable<ServiceElement> GetServiceElements(string serviceName)
        {
            return GetServiceModelSection().Services.Services.Cast<ServiceElement>().Where(x => x.Name == serviceName);
        }

        public IEnumerable<ChannelEndpointElement> GetClientChannelEndpoints(Type contractType)
        {
            return GetClientChannelEndpoints(contractType, null);
        }

        /// <summary>
        /// The file's basicHttpBinding configuration of the given name; null where there is none.
        /// </summary>
        public BasicHttpBindingElement GetBasicHttpBinding(string name)
        {
            return GetServiceModelSection().Bindings.BasicHttpBinding.Bindings.Cast<BasicHttpBindingElement>().FirstOrDefault(x => x.Name == name);
        }

        public IEnumerable<ChannelEndpointElement> GetClientChannelEndpoints(Type contractType, string endpointConfigurationName)
        {
            return helper.GetClientChannelEndpoints(contractType, endpointConfigurationName);
        }
    }
}

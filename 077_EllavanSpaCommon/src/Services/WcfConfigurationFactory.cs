using System;
using System.Configuration;

namespace Ellavan.Spa.Common.Services
{
    /// <summary>
    /// Opens a WCF configuration file (not the program's own) as a Configuration.
    /// </summary>
    public class WcfConfigurationFactory : ICreationPolicy<Configuration>
    {
        private readonly string configurationFile;

        public WcfConfigurationFactory(string configurationFile)
        {
            if (string.IsNullOrEmpty(configurationFile)) throw new ArgumentNullException("configurationFile");
            this.configurationFile = configurationFile;
        }

        public Configuration Create()
        {
            return ConfigurationManager.OpenMappedExeConfiguration(
                new ExeConfigurationFileMap { ExeConfigFilename = configurationFile }, ConfigurationUserLevel.None);
        }
    }
}

using Ellavan.AuditCore;

namespace EllaVan.ChangeReporterConfigurator
{
    /// <summary>
    /// The root of the configurator's part of the configuration store: the "Configuration" node with
    /// ManagedObjects, CommonSettings and MetaInformation below it.
    /// </summary>
    internal sealed class ConfigStore
    {
        public IACNode Get()
        {
            return ConfigServerFactory.GetInstance().RetrieveByPath(ConfigStorePaths.ConfigurationRootName);
        }
    }
}

/*
 * Exposes the attribute name for a container's name, read once from the resource strings.
 */
using EllaVan.ChangeReporterConfigurator.Resources;

namespace EllaVan.ChangeReporterConfigurator
{
    public static class ContainerConfigStorePaths
    {
        public static readonly string NameAttribute = ConfiguratorResource.ContainerNameAttribute;
    }
}

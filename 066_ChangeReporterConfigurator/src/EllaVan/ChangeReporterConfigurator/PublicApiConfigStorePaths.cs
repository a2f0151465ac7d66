/*
 * Gathers the names used to store public API settings: attribute names and protocol values read
 * from resources, one Guid node name, and two constant node names.
 */
using System;
using EllaVan.ChangeReporterConfigurator.Resources;

namespace EllaVan.ChangeReporterConfigurator
{
    public static class PublicApiConfigStorePaths
    {
        public static readonly string PublicApiEnabledAttribute = ConfiguratorResource.PublicApiEnabledAttribute;

        public static readonly string PublicApiPortAttribute = ConfiguratorResource.PublicApiPortAttribute;
        public static readonly string PublicApiProtocolAttribute = ConfiguratorResource.PublicApiProtocolAttribute;
        public static readonly string PublicApiThumbprintAttribute = ConfiguratorResource.PublicApiThumbprintAttribute;
        public static readonly string PublicApiStoreAttribute = ConfiguratorResource.PublicApiStoreAttribute;

        /// <summary>
        /// Parsed when the type initializes. If the resource text is not a valid Guid, the
        /// FormatException shows up as a TypeInitializationException on first use of any static
        /// readonly member.
        /// </summary>
        public static readonly Guid ApiObjectNodeName = new Guid(ConfiguratorResource.ApiObjectNodeName);

        public static readonly string PublicApiProtocolHttpValue = ConfiguratorResource.PublicApiProtocolHttpValue;
        public static readonly string PublicApiProtocolHttpsValue = ConfiguratorResource.PublicApiProtocolHttpsValue;

        /// <summary>
        /// Because these are const values, they are copied into calling assemblies at compile time,
        /// unlike the static readonly fields above.
        /// </summary>
        public const string PublicApiSettingsNodeName = "EllavanAPIObjects";
        public const string MetaInfoPublicApiSettingsNodeName = "EllavanAPIObjectsSettings";
    }
}

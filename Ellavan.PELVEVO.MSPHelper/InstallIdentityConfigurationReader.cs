namespace Ellavan.PELVEVO.MSPHelper
{
    /// <summary>
    /// Reads the identifier of this install from the configuration server.
    /// </summary>
    public class InstallIdentityConfigurationReader
    {
        public const string NodePath = "SystemSettings/InstallIdentity";

        public const string InstallIdentificatorAttribute = "InstallIdentificator";

        public string ReadInstallIdentificator()
        {
            return ConfigurationAttributeReader.Read(NodePath, InstallIdentificatorAttribute);
        }
    }
}

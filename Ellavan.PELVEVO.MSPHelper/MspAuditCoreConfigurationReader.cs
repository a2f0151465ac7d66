namespace Ellavan.PELVEVO.MSPHelper
{
    /// <summary>
    /// Reads the MSP settings the provider gave this install from the configuration server.
    /// </summary>
    public class MspAuditCoreConfigurationReader
    {
        public const string NodePath = "SystemSettings/PELVEVOAssociatedProducts/MSP";

        public const string CustomInstanceIdentificatorAttribute = "CustomInstanceIdentificator";

        public string ReadCustomInstanceIdentificator()
        {
            return ConfigurationAttributeReader.Read(NodePath, CustomInstanceIdentificatorAttribute);
        }
    }
}

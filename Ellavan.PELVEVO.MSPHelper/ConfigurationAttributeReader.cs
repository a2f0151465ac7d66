using Ellavan.AuditCore;

namespace Ellavan.PELVEVO.MSPHelper
{
    /// <summary>
    /// Reads one string attribute of a configuration server node; a missing node or attribute
    /// gives an empty string.
    /// </summary>
    internal static class ConfigurationAttributeReader
    {
        public static string Read(string nodePath, string attributeName)
        {
            using (IACNode node = ConfigServerFactory.GetInstance().RetrieveByPathIfExists(nodePath))
            {
                return node == null ? string.Empty : node.GetAttributeString(attributeName, string.Empty);
            }
        }
    }
}

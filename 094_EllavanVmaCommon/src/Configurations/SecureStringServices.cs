using System.Security;

namespace Ellavan.Vma.Common.Configurations
{
    /// <summary>
    /// Turns a password read from the configuration server into a SecureString. Written from its
    /// caller (ConfigurationManager).
    /// </summary>
    internal static class SecureStringServices
    {
        public static SecureString StringToSecureString(string value)
        {
            var result = new SecureString();
            foreach (char c in value ?? string.Empty)
                result.AppendChar(c);
            result.MakeReadOnly();
            return result;
        }
    }
}

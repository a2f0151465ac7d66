/*
 * Copies a plain string character by character into a new SecureString, which is returned still
 * writable; a null value throws.
 */
using System.Security;

namespace UAVR.Common.Impersonation
{
    public static class SecureStringServices
    {
        public static SecureString StringToSecureString(string value)
        {
            var result = new SecureString();

            foreach (var c in value.ToCharArray())
            {
                result.AppendChar(c);
            }

            return result;
        }
    }
}

/*
 * Converts between string and SecureString, and compares or hashes SecureString contents by
 * decoding them to ordinary strings.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace Ellavan.Spa.Common
{
    public static class SecureStringExtensions
    {
        public static SecureString ToSecureString(this string value)
        {
            var sc = new SecureString();
            // Null and empty input both give an empty SecureString; the result stays writable, and
            // the caller is responsible for disposing it.
            if (string.IsNullOrEmpty(value))
                return sc;

            foreach (var c in value.ToCharArray()) sc.AppendChar(c);
            return sc;
        }

        public static string GetString(this SecureString value)
        {
            // The content is copied to an unmanaged BSTR and turned into a managed string, and the
            // BSTR is freed in finally even if the conversion throws.
            IntPtr valuePtr = Marshal.SecureStringToBSTR(value);
            try
            {
                return Marshal.PtrToStringBSTR(valuePtr);
            }
            finally
            {
                Marshal.FreeBSTR(valuePtr);
            }
        }

        public static bool SecureStringEquals(this SecureString secureString1, SecureString secureString2, StringComparison stringComparison)
        {
            if (secureString1 == null)
            {
                throw new ArgumentNullException("secureString1");
            }

            if (secureString2 == null)
            {
                throw new ArgumentNullException("secureString2");
            }

            // Values of different lengths return false without either being decoded, whatever
            // comparison is asked for.
            if (secureString1.Length != secureString2.Length)
            {
                return false;
            }

            var string1 = secureString1.GetString();
            var string2 = secureString2.GetString();

            return string1.Equals(string2, stringComparison);
        }

        public static bool SecureStringEquals(this SecureString secureString1, SecureString secureString2)
        {
            return secureString1.SecureStringEquals(secureString2, StringComparison.Ordinal);
        }

        public static int GetSecureStringHashCode(this SecureString secureString)
        {
            // Hashes the decoded text, so values that are equal under the ordinal overload share a
            // hash code.
            return secureString.GetString().GetHashCode();
        }
    }
}

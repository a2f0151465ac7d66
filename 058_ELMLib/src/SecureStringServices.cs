/*
 * Converts between plain strings and SecureString: one appends each character to a new
 * SecureString, the other copies it into unmanaged Unicode memory, reads it back as a string and
 * zeroes and frees that memory in a finally block, even if reading fails.
 */
using System;
using System.Security;

namespace ELMLib
{
    public static class SecureStringServices
    {
        public static System.Security.SecureString StringToSecureString(String value)
        {
            SecureString ss = new SecureString();
            foreach (char c in value.ToCharArray())
            {
                ss.AppendChar(c);
            }
            return ss;
        }

        public static string SecureStringToString(SecureString value)
        {
            IntPtr ptr = System.Runtime.InteropServices.Marshal.SecureStringToGlobalAllocUnicode(value);
            try
            {
                return System.Runtime.InteropServices.Marshal.PtrToStringUni(ptr);
            }
            finally
            {
                System.Runtime.InteropServices.Marshal.ZeroFreeGlobalAllocUnicode(ptr);
            }
        }
    }
}

/*
 * Reads a certificate context property with the Win32 two-call pattern: one call learns the size,
 * a second fills an unmanaged buffer. TryGetCspProviderInfo then copies that buffer into a
 * CspProviderInfo and frees it.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;

namespace SCMLib.SSLCertification
{
    internal static class CertContextHelper
    {
        internal const int CRYPT_E_NOT_FOUND = unchecked((int)0x80092004);

        private static bool TryGetCertificateProperty(IntPtr certificateContext, int propertyId, out IntPtr ptr)
        {
            ptr = IntPtr.Zero;

            int dwDataLen = 0;

            // The first call passes a null buffer so that only dwDataLen receives the needed size;
            // a not-found error means the certificate lacks the property rather than a failure.
            if (!NativeMethods.CertGetCertificateContextProperty(certificateContext, propertyId, IntPtr.Zero, ref dwDataLen))
            {
                int lastError = Marshal.GetLastWin32Error();
                if (lastError == CRYPT_E_NOT_FOUND)
                {
                    // this property isn't specified
                    return false;
                }
                throw new CryptographicException(lastError);
            }

            // The caller owns this buffer and must release it with FreeHGlobal, as
            // TryGetCspProviderInfo does in its finally block.
            ptr = Marshal.AllocHGlobal(dwDataLen);

            if (!NativeMethods.CertGetCertificateContextProperty(certificateContext, propertyId, ptr, ref dwDataLen))
            {
                int lastError = Marshal.GetLastWin32Error();
                throw new CryptographicException(lastError);
            }

            return true;
        }

        public static bool TryGetCspProviderInfo(IntPtr certificateContext, out CspProviderInfo cspProviderInfo)
        {
            bool success;
            IntPtr ptr = IntPtr.Zero;
            cspProviderInfo = new CspProviderInfo();

            try
            {
                // A missing property returns false before any buffer is allocated, so finally has
                // nothing to free.
                if (!TryGetCertificateProperty(certificateContext, 2, out ptr))
                {
                    return false;
                }

                cspProviderInfo = (CspProviderInfo)Marshal.PtrToStructure(ptr, typeof(CspProviderInfo));
                cspProviderInfo.rgProvParam = IntPtr.Zero; // we don't need these
                success = true;
            }
            catch (CryptographicException ex)
            {
                // Other native failures are traced and reported as false instead of being
                // rethrown.
                Tracer.TraceInfo(string.Format("can't get csp provider info: {0}", ex));
                success = false;
            }
            finally
            {
                if (ptr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(ptr);
                }
            }

            return success;
        }
    }
}

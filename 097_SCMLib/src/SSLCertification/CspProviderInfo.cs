using System;
using System.Runtime.InteropServices;

namespace SCMLib.SSLCertification
{
    /// <summary>CRYPT_KEY_PROV_INFO, the certificate's key provider property.</summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct CspProviderInfo
    {
        public string pwszContainerName;
        public string pwszProvName;
        public int dwProvType;
        public int dwFlags;
        public int cProvParam;
        public IntPtr rgProvParam;
        public int dwKeySpec;
    }
}

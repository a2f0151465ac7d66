using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using Microsoft.Win32.SafeHandles;

namespace SCMLib.SSLCertification
{
    /// <summary>
    /// The crypt32 and ncrypt calls the certificate helpers make.
    /// </summary>
    internal static class NativeMethods
    {
        [DllImport("crypt32.dll", SetLastError = true)]
        internal static extern IntPtr CertCreateSelfSignCertificate(
            IntPtr hCryptProvOrNCryptKey,
            CryptoApiBlob pSubjectIssuerBlob,
            int dwFlags,
            CspProviderInfo[] pKeyProvInfo,
            CryptAlgorithmIdentifier pSignatureAlgorithm,
            SystemTime pStartTime,
            SystemTime pEndTime,
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(CertExtensionsArrayMarshaler))] X509Extension[] pExtensions);

        [DllImport("crypt32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool CertCloseStore(IntPtr hCertStore, int dwFlags);

        [DllImport("crypt32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool CertFreeCertificateContext(IntPtr pCertContext);

        [DllImport("crypt32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool CertGetCertificateContextProperty(IntPtr pCertContext, int dwPropId, IntPtr pvData, ref int pcbData);

        [DllImport("ncrypt.dll")]
        internal static extern int NCryptOpenStorageProvider(out SafeNCryptProviderHandle phProvider, [MarshalAs(UnmanagedType.LPWStr)] string pszProviderName, int dwFlags);

        [DllImport("ncrypt.dll")]
        internal static extern int NCryptEnumKeys(SafeNCryptProviderHandle hProvider, [MarshalAs(UnmanagedType.LPWStr)] string pszScope, out IntPtr ppKeyName, ref IntPtr ppEnumState, int dwFlags);

        [DllImport("ncrypt.dll")]
        internal static extern int NCryptFreeObject(IntPtr hObject);
    }

    /// <summary>CRYPT_INTEGER_BLOB.</summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct CryptoApiBlob
    {
        public int cbData;
        public IntPtr pbData;
    }

    /// <summary>CRYPT_ALGORITHM_IDENTIFIER.</summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct CryptAlgorithmIdentifier
    {
        [MarshalAs(UnmanagedType.LPStr)]
        public string pszObjId;
        public CryptoApiBlob Parameters;
    }

    /// <summary>CERT_EXTENSION.</summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct CertExtension
    {
        [MarshalAs(UnmanagedType.LPStr)]
        public string pszObjId;
        [MarshalAs(UnmanagedType.Bool)]
        public bool fCritical;
        public CryptoApiBlob Value;
    }

    /// <summary>CERT_EXTENSIONS.</summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct CertExtensionsArray
    {
        public int cExtension;
        public IntPtr rgExtension;
    }

    /// <summary>CERT_CONTEXT.</summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct CertContext
    {
        public int dwCertEncodingType;
        public IntPtr pbCertEncoded;
        public int cbCertEncoded;
        public IntPtr pCertInfo;
        public IntPtr hCertStore;
    }
}

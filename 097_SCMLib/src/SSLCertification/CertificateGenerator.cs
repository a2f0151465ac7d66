using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace SCMLib.SSLCertification
{
    /// <summary>
    /// Basic support for generating Private Certificates (minimal X509 V3 support for SSL).
    /// </summary>
    /// <remarks>
    /// Provides support for basic requirements of generating X509 V3
    /// certificates.
    /// </remarks>
    public class CertificateGenerator
    {
        #region Member Variables
        private readonly CertGenerationInfo certGenerationInfo;
        #endregion

        public CertificateGenerator(CertGenerationInfo ci)
        {
            this.certGenerationInfo = ci;
        }

        #region Properties

        public CertGenerationInfo CertGenerationInfo
        {
            get { return this.certGenerationInfo; }
        }

        #endregion

        /// <summary>
        /// Create a self-signed certificate.
        /// </summary>
        /// <param name="privateKey">The private key for the peer creating the cert.</param>
        /// <returns>ASN1 encoded certificate with the peer's public key.</returns>
        public X509Certificate2 CreateSelfSignedCertificate(CngKey privateKey)
        {
            // The raw handle is only valid while privateKey stays alive; the key must not be
            // disposed before this call returns.
            return CreateSelfSignedCertificate(privateKey.Handle.DangerousGetHandle());
        }

        /// <summary>
        /// Create a self-signed certificate.
        /// </summary>
        /// <param name="privateKeyPtr">The handle of the private key for the peer creating the cert.</param>
        /// <returns>ASN1 encoded certificate with the peer's public key.</returns>
        private X509Certificate2 CreateSelfSignedCertificate(IntPtr privateKeyPtr)
        {
            // Date parts are copied as they stand, with no conversion between local time and UTC.
            SystemTime notBefore = FromDateTime(this.CertGenerationInfo.NotBefore);
            SystemTime notAfter = FromDateTime(this.CertGenerationInfo.NotAfter);

            CryptAlgorithmIdentifier signatureAlgorithm = new CryptAlgorithmIdentifier()
            {
                pszObjId = this.CertGenerationInfo.SignatureAlgorithm.Value
            };

            byte[] nameBlob = this.CertGenerationInfo.IssuedBy.RawData;
            GCHandle nameHandle = new GCHandle();
            IntPtr certContext = IntPtr.Zero;
            X509Certificate2 selfSignedCertificate;

            try
            {
                // We handle our own memory when dealing with native bound calls
                nameHandle = GCHandle.Alloc(nameBlob, GCHandleType.Pinned);

                CryptoApiBlob issuerBlob = new CryptoApiBlob()
                {
                    pbData = nameHandle.AddrOfPinnedObject(),
                    cbData = nameBlob.Length
                };

                // The extensions pass through CertExtensionsArrayMarshaler, which allocates native
                // copies before the call and frees them after.
                certContext = NativeMethods.CertCreateSelfSignCertificate(
                    privateKeyPtr,
                    issuerBlob,
                    0,
                    null, // default, we don't have a provider
                    signatureAlgorithm,
                    notBefore,
                    notAfter,
                    this.CertGenerationInfo.Extensions.ToArray() // X509Extensions
                    );

                if (certContext == IntPtr.Zero)
                {
                    // returned null, which is a failure
                    throw new CryptographicException(Marshal.GetLastWin32Error());
                }

                // workaround -- prevent a handle leak
                CertContext contextObj = (CertContext)Marshal.PtrToStructure(certContext, typeof(CertContext));
                // The returned context holds an open store handle of its own; closing it here
                // keeps that handle from outliving this method.
                NativeMethods.CertCloseStore(contextObj.hCertStore, 0);

                // convert to a X509Certificate2
                selfSignedCertificate = new X509Certificate2(certContext);
            }
            finally
            {
                // Cleanup runs on both success and failure, so neither the pin nor the native
                // context outlives the call.
                if (nameHandle.IsAllocated)
                {
                    nameHandle.Free();
                }

                if (certContext != IntPtr.Zero)
                {
                    NativeMethods.CertFreeCertificateContext(certContext);
                }
            }

            return selfSignedCertificate;
        }

        /// <summary>
        /// Convert a managed DateTime class into the native SystemTime value.
        /// </summary>
        /// <param name="value">DateTime value to convert to native.</param>
        /// <returns>The resultant SystemTime.</returns>
        private static SystemTime FromDateTime(DateTime value)
        {
            // Each part is cast to ushort; every DateTime component fits, since years run only
            // from 1 to 9999.
            SystemTime st = new SystemTime();
            st.wYear = (ushort)value.Year; // must be short
            st.wMonth = (ushort)value.Month;
            st.wDay = (ushort)value.Day;
            st.wDayOfWeek = (ushort)value.DayOfWeek;
            st.wHour = (ushort)value.Hour;
            st.wMinute = (ushort)value.Minute;
            st.wSecond = (ushort)value.Second;
            st.wMilliseconds = (ushort)value.Millisecond;
            return st;
        }
    }
}

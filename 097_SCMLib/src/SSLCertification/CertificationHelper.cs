using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace SCMLib.SSLCertification
{
    /// <summary>
    /// The certificate of the host's HTTPS endpoint for agents: the one in the machine's personal
    /// store whose key carries KeyName and whose issuer is this machine, else a self-signed one made
    /// on the spot and stored there.
    /// </summary>
    public static class CertificationHelper
    {
        public const string KeyName = "Ellavan Wsa Host HTTP Key";
        private const int KeyLength = 2048;
        private const string Sha256WithRsa = "1.2.840.113549.1.1.11";
        private const string ServerAuthentication = "1.3.6.1.5.5.7.3.1";

        public static string HttpCertificateThumbprint => GetHttpCertificate().Thumbprint;

        public static X509Certificate2 GetHttpCertificate()
        {
            var issuedBy = ServerAnalysis.ServerHelper.MachineName;
            var store = new LogicalStore(StoreName.My.ToString(), StoreLocation.LocalMachine);
            if (store.TryGet(KeyName, issuedBy, out X509Certificate2 cert))
                return cert;

            var keys = new CryptographyNextGenerationHelper(CngProvider.MicrosoftSoftwareKeyStorageProvider, CngAlgorithm.Rsa.Algorithm);
            if (!keys.TryOpenPrivateKey(KeyName, out CngKey key))
                key = keys.CreatePrivateKey(KeyName, KeyLength);
            using (key)
            {
                var info = new CertGenerationInfo(issuedBy, DateTime.UtcNow.AddDays(-1), DateTime.UtcNow.AddYears(10), new Oid(Sha256WithRsa),
                    new List<X509Extension> { new X509EnhancedKeyUsageExtension(new OidCollection { new Oid(ServerAuthentication) }, false) });
                cert = new CertificateGenerator(info).CreateSelfSignedCertificate(key);
            }
            store.Add(cert);
            return cert;
        }
    }
}

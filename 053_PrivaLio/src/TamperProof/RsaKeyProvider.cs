using System.Security.Cryptography;

namespace PrivaLio.TamperProof
{
    /// <summary>
    /// The RSA key the tamper-proof signatures are made and checked with: the key pair in the
    /// account's "EllaVanTamperProof" key container, made there on first use.
    /// </summary>
    public static class RsaKeyProvider
    {
        private const string KeyContainerName = "EllaVanTamperProof";

        public static RSAParameters GetKey()
        {
            CspParameters parameters = new CspParameters();
            parameters.KeyContainerName = KeyContainerName;
            using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(parameters))
            {
                return rsa.ExportParameters(true);
            }
        }
    }
}

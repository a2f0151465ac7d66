using System.Security.Cryptography;

namespace PrivaLio.TamperProof
{
    /// <summary>
    /// The RSA key the tamper-proof signatures are made and checked with: the machine's key pair in
    /// the "EllaVanTamperProof" key container, made there on first use.
    /// </summary>
    public static class RsaKeyProvider
    {
        private const string KeyContainerName = "EllaVanTamperProof";

        public static RSAParameters GetKey()
        {
            CspParameters parameters = new CspParameters();
            parameters.KeyContainerName = KeyContainerName;
            parameters.Flags = CspProviderFlags.UseMachineKeyStore;
            using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(parameters))
            {
                return rsa.ExportParameters(true);
            }
        }
    }
}

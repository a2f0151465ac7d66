/*
 * Creates and opens machine-wide CNG private keys in one key storage provider with one algorithm,
 * both fixed when the helper is built. CreatePrivateKey sets how the key may be used and stored,
 * then hands them to CngKey.Create. TryOpenPrivateKey turns a failed open into a false result
 * instead of an exception.
 */
using System;
using System.Security.Cryptography;

namespace SCMLib.SSLCertification {
    public class CryptographyNextGenerationHelper {

        private readonly CngProvider _keyStorageProvider;
        private readonly CngAlgorithm _algorithm;

        public CryptographyNextGenerationHelper(CngProvider keyStorageProvider, string algorithmName) {
            _keyStorageProvider = keyStorageProvider;
            _algorithm = new CngAlgorithm(algorithmName);
        }

        private CngProvider GetProvider() {
            return _keyStorageProvider;
        }

        private CngAlgorithm GetAlgorithm() {
            return _algorithm;
        }

        /// <summary>
        /// The key is a machine key that cannot be exported, may only sign, shows no UI and
        /// replaces any key already stored under keyName.
        /// </summary>
        public CngKey CreatePrivateKey(string keyName, int keyLenght) {
            var creationParameters = new CngKeyCreationParameters {
                ExportPolicy = CngExportPolicies.None,
                KeyCreationOptions = CngKeyCreationOptions.MachineKey | CngKeyCreationOptions.OverwriteExistingKey,
                KeyUsage = CngKeyUsages.Signing,
                Provider = GetProvider(),
                UIPolicy = new CngUIPolicy(CngUIProtectionLevels.None)
            };

            // The bit length goes in as the four BitConverter bytes of the int, and Persist stores
            // it with the key.
            var lenght = new CngProperty("Length", BitConverter.GetBytes(keyLenght), CngPropertyOptions.Persist);
            creationParameters.Parameters.Add(lenght);

            return CngKey.Create(GetAlgorithm(), keyName, creationParameters);
        }

        /// <summary>
        /// Only CryptographicException is caught: it is traced, privateKey is set to null and false
        /// is returned. Other exceptions reach the caller.
        /// </summary>
        public bool TryOpenPrivateKey(string keyName, out CngKey privateKey) {
            try {
                privateKey = CngKey.Open(keyName, GetProvider(), CngKeyOpenOptions.MachineKey);
                return true;
            }
            catch (CryptographicException ex) {
                Tracer.TraceInfo("CNG, TryOpenPrivateKey: " + ex);
                privateKey = null;
                return false;
            }
        }
    }
}

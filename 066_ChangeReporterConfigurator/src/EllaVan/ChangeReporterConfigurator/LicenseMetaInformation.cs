/*
 * Pairs a registry key with its product codes. The constructor sets both once without checking for
 * null, and they are read-only after that.
 */
using System.Collections.Generic;

namespace EllaVan.ChangeReporterConfigurator
{
    public class LicenseMetaInformation
    {
        public LicenseMetaInformation(string registryKey, IEnumerable<string> productCodes)
        {
            RegistryKey = registryKey;
            ProductCodes = productCodes;
        }
        
        public string RegistryKey
        {
            get;
            private set;
        }

        public IEnumerable<string> ProductCodes
        {
            get;
            private set;
        }
    }

}

/*
 * Wraps one X.509 certificate store, named and placed when built, with add, find and remove calls.
 * Each call opens its own X509Store and closes it when done. Both TryGet overloads pass
 * TryGetInternal a test that returns true for certificates to skip, and the first certificate it
 * lets through is the result.
 */
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Runtime.InteropServices;

namespace SCMLib.SSLCertification {
    public class LogicalStore {
        private readonly string _storeName;
        private readonly StoreLocation _storeLocation;

        public LogicalStore(string storeName, StoreLocation storeLocation) {
            _storeName = storeName;
            _storeLocation = storeLocation;
        }

        public string Name => _storeName;

        public StoreLocation Location => _storeLocation;

        public void Add(X509Certificate2 certificate) {
            // ReadWrite is needed to add; the using block closes the store after each call.
            using(var store = new X509Store(Name, Location)) {
                store.Open(OpenFlags.ReadWrite);
                store.Add(certificate);
            }
        }

        public bool TryGet(string keyName, string issuedBy, out X509Certificate2 cert) {
            // The issuer text is turned into a distinguished name so it can be compared with
            // IssuerName.Name.
            var issuedByDn = CertGenerationInfo.MakeDistinguishedName(issuedBy);

            X509Certificate2 match;
            // A certificate matches only if its CSP container name equals keyName and its issuer
            // equals the built name, both ignoring case; otherwise the test returns true to skip
            // it.
            if(TryGetInternal(c => {
                CspProviderInfo providerInfo;
                return !(CertContextHelper.TryGetCspProviderInfo(c.Handle, out providerInfo) &&
                    StringComparer.OrdinalIgnoreCase.Equals(providerInfo.pwszContainerName, keyName) &&
                    StringComparer.OrdinalIgnoreCase.Equals(c.IssuerName.Name, issuedByDn.Name));
            }, out match)) {
                cert = match;
                return true;
            }
            cert = null;
            return false;
        }

        public bool TryGet(string thumbprint, out X509Certificate2 cert) {
            X509Certificate2 match;
            if(TryGetInternal(c => !StringComparer.OrdinalIgnoreCase.Equals(c.Thumbprint, thumbprint), out match)) {
                cert = match;
                return true;
            }
            cert = null;
            return false;
        }

        public void Remove(X509Certificate2 cert) {
            using(var store = new X509Store(Name, Location)) {
                store.Open(OpenFlags.ReadWrite);
                store.Remove(cert);
            }
        }

        /// <summary>
        /// Returns false if the store cannot be opened or nothing matches.
        /// </summary>
        private bool TryGetInternal(Func<X509Certificate2, bool> criteria, out X509Certificate2 result) {
            result = null;
            using(var store = new X509Store(Name, Location)) {
                try {
                    // OpenExistingOnly makes a missing store throw, which is turned into false;
                    // IncludeArchived also lists archived certificates.
                    store.Open(OpenFlags.OpenExistingOnly | OpenFlags.IncludeArchived);
                }
                catch(CryptographicException ex) {
                    Marshal.GetHRForException(ex);
                    return false;
                }

                var certs = store.Certificates;
                foreach(var cert in certs) {
                    if(criteria(cert))
                        continue;
                    result = cert;
                    return true;
                }
            }
            return false;
        }
    }
}

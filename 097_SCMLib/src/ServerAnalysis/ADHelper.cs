/*
 * Finds computer objects in Active Directory, by servicePrincipalName or canonicalName. The LDAP
 * path is a host that gets two requests: a RootDSE bind through DirectoryEntry to read
 * defaultNamingContext as the search base, then a subtree search over LdapConnection. The Domain
 * overloads first find a domain controller or domain and then search from it. Results come back as
 * plain lists so the directory objects can be disposed before return.
 */
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.DirectoryServices;
using System.DirectoryServices.ActiveDirectory;
using System.DirectoryServices.Protocols;
using System.Runtime.InteropServices;
using System.Text;

namespace SCMLib.ServerAnalysis {
    class ADHelper {
        /// <summary>
        /// Values are passed straight to secur32 TranslateName, so they must keep the native
        /// numbering.
        /// </summary>
        private enum ExtendedNameFormat {
            Unknown = 0,
            FullyQualifiedDN = 1,
            SamCompatible = 2,
            Display = 3,
            UniqueId = 6,
            Canonical = 7,
            UserPrincipal = 8,
            CanonicalEx = 9,
            ServicePrincipal = 10,
            DnsDomain = 12
        }

        [DllImport("secur32.dll", SetLastError = true)]
        static extern int TranslateName(string name, ExtendedNameFormat format, ExtendedNameFormat wantedFormat
            , StringBuilder result, ref int resultLength);

        /// <summary>
        /// Finds one domain controller of the domain and runs the LDAP search against its name; the
        /// controller is disposed even if the search throws.
        /// </summary>
        public List<string> SearchServersBySpn(string spnForSearch, Domain domain) {
            var context = new DirectoryContext(DirectoryContextType.Domain, domain.Name);
            DomainController domainController = null;
            try {
                domainController = DomainController.FindOne(context);
                return SearchServersBySpn(spnForSearch, domainController.Name);
            }
            finally {
                if(domainController != null)
                    domainController.Dispose();
            }
        }

        /// <summary>
        /// Searches from the domain's root entry with DirectorySearcher and returns the
        /// SearchResult objects with distinguishedName and dnsHostName.
        /// </summary>
        public ICollection SearchByCanonicalName(string canonicalName, DirectoryContextType contextType, string domain) {
            var context = new DirectoryContext(contextType, domain);
            Domain root = null;
            DirectoryEntry rootEntry = null;
            DirectorySearcher searcher = null;
            SearchResultCollection searchRes = null;
            try {
                root = System.DirectoryServices.ActiveDirectory.Domain.GetDomain(context);
                rootEntry = root.GetDirectoryEntry();
                string filter = string.Format("(&(objectClass=computer)(canonicalName={0}))", canonicalName);
                searcher = new DirectorySearcher(rootEntry, filter, new string[] { "distinguishedName", "dnsHostName" });
                // A page size lets FindAll page through results rather than stopping at the
                // server's size limit.
                searcher.PageSize = 1000;
                var list = new ArrayList();
                searchRes = searcher.FindAll();
                // The results are copied into an ArrayList because the finally block disposes the
                // collection.
                list.AddRange(searchRes);
                return list;
            }
            finally {
                if(root != null)
                    root.Dispose();
                if(rootEntry != null)
                    rootEntry.Dispose();
                if(searcher != null)
                    searcher.Dispose();
                if(searchRes != null)
                    searchRes.Dispose();
            }
        }

        /// <summary>
        /// Does the same search over a raw LdapConnection with Negotiate auth and returns
        /// SearchResultEntry objects.
        /// </summary>
        public ICollection SearchByCanonicalName(string canonicalName, string domainLdapPath) {
            using(var connection = new LdapConnection(domainLdapPath)) {
                connection.AuthType = AuthType.Negotiate;
                string filter = string.Format("(&(objectClass=computer)(canonicalName={0}))", canonicalName);
                string[] properties = {"distinguishedName", "dnsHostName"};
                var request = new SearchRequest(GetDomainPath(domainLdapPath), filter, System.DirectoryServices.Protocols.SearchScope.Subtree, properties);
                var res = (SearchResponse)connection.SendRequest(request);
                var list = new ArrayList();
                list.AddRange(res.Entries);
                return list;
            }
        }

        /// <summary>
        /// Returns the distinguishedName of every computer whose servicePrincipalName matches the
        /// filter value, using Kerberos auth.
        /// </summary>
        public List<string> SearchServersBySpn(string spnForSearch, string domainLdapPath) {
            var results = new List<string>();
            using(var connection = new LdapConnection(domainLdapPath)) {
                connection.AuthType = AuthType.Kerberos;
                string filter = string.Format("(&(objectClass=computer)(servicePrincipalName={0}))", spnForSearch);
                string[] properies = { "distinguishedName" };
                var request = new SearchRequest(GetDomainPath(domainLdapPath), filter, System.DirectoryServices.Protocols.SearchScope.Subtree, properies);
                var response = (SearchResponse)connection.SendRequest(request);
                foreach(SearchResultEntry entry in response.Entries) {
                    Tracer.TraceFormatInfo("FindDomainServers: server '{0}' has servicePrincipalName '{1}'.", domainLdapPath, entry.DistinguishedName);
                    DirectoryAttribute attribute = entry.Attributes["distinguishedName"];
                    // Entries with no distinguishedName value are skipped; only the first value is
                    // taken.
                    if(attribute.Count > 0) {
                        results.Add((string)attribute.GetValues(typeof(string))[0]);
                        Tracer.TraceFormatInfo("FindDomainServers: DomainControllerHelper got SPN '{0}' '{1}'.", spnForSearch, results[results.Count - 1]);
                    }
                }
            }
            return results;
        }

        /// <summary>
        /// Reads defaultNamingContext from the host's RootDSE, the naming context the subtree
        /// searches start from.
        /// </summary>
        private string GetDomainPath(string domainLdapPath) {
            string dn = null;
            using(var ldapEntry = new DirectoryEntry(string.Format("LDAP://{0}/RootDSE", domainLdapPath))) {
                string root = (string)ldapEntry.Properties["defaultNamingContext"].Value;
                dn = root;
            }
            return dn;
        }

        /// <summary>
        /// Converts a name from DNS domain form to a fully qualified DN, with a 1024-char buffer. A
        /// zero return from the native call means failure, turned into a Win32Exception from the
        /// last error.
        /// </summary>
        private string TranslateName(string input) {
            var result = new StringBuilder(1024);
            int sizeResult = result.Capacity;
            if(TranslateName(input, ExtendedNameFormat.DnsDomain, ExtendedNameFormat.FullyQualifiedDN, result, ref sizeResult) == 0)
                throw new Win32Exception(Marshal.GetLastWin32Error());
            return result.ToString();
        }
}
}

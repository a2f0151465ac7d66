using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.DirectoryServices;
using Ellavan.Common.ActiveDirectory.AdConnectionFactory;

namespace Ellavan.ADA.Common
{
    /// <summary>
    /// A group policy object of a domain, found by its display name or id under
    /// CN=Policies,CN=System; a policy that cannot be found is created with its error.
    /// </summary>
    public class Policy
    {
        public Policy(string domainName, string nameOrId)
        {
            Policy_Name = nameOrId;
            try
            {
                string filter = string.Format("(&(objectClass=groupPolicyContainer)(|(displayName={0})(cn={0})))", Escape(nameOrId));
                using (DirectoryEntry root = AdConnectionFactoryCreator.Instance.DirectoryServiceConnectionFactory.GetDirectoryEntry(
                    "LDAP://" + domainName + "/CN=Policies,CN=System," + Singleton<DomainConfiguration>.Instance.GetDomainDN(domainName)))
                using (DirectorySearcher searcher = AdConnectionFactoryCreator.Instance.DirectoryServiceConnectionFactory.GetDirectorySearcher(root, filter, new[] { "cn", "displayName" }, SearchScope.OneLevel))
                {
                    SearchResult found = searcher.FindOne();
                    if (found == null)
                    {
                        throw new InvalidOperationException("No group policy " + nameOrId + " in " + domainName);
                    }
                    Policy_ID = found.Properties["cn"][0].ToString();
                    Policy_Name = found.Properties["displayName"].Count > 0 ? found.Properties["displayName"][0].ToString() : Policy_ID;
                }
            }
            catch (Exception ex)
            {
                CreatedWithError = true;
                Error = ex.Message;
                Trace.TraceWarning("Group policy [{0}] of [{1}]: {2}", nameOrId, domainName, ex.Message);
            }
        }

        public string Policy_ID { get; private set; }

        public string Policy_Name { get; private set; }

        public bool CreatedWithError { get; private set; }

        public string Error { get; private set; }

        internal static string Escape(string value)
        {
            return value.Replace("\\", "\\5c").Replace("*", "\\2a").Replace("(", "\\28").Replace(")", "\\29");
        }
    }

    /// <summary>The group policies linked to a domain's Domain Controllers unit.</summary>
    public static class GroupPolicyLocator
    {
        public static IEnumerable<Policy> GetDomainControllersPolicies(string domainName)
        {
            var policies = new List<Policy>();
            string ou = "OU=Domain Controllers," + Singleton<DomainConfiguration>.Instance.GetDomainDN(domainName);
            using (DirectoryEntry entry = AdConnectionFactoryCreator.Instance.DirectoryServiceConnectionFactory.GetDirectoryEntry("LDAP://" + domainName + "/" + ou))
            {
                // gPLink: [LDAP://cn={id},cn=policies,cn=system,DC=...;0][...]
                string links = Convert.ToString(entry.Properties["gPLink"].Value) ?? string.Empty;
                foreach (string link in links.Split(new[] { '[', ']' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    int start = link.IndexOf("cn=", StringComparison.OrdinalIgnoreCase);
                    int end = link.IndexOf(',', start + 3);
                    if (start >= 0 && end > start)
                    {
                        policies.Add(new Policy(domainName, link.Substring(start + 3, end - start - 3)));
                    }
                }
            }
            return policies;
        }
    }

    /// <summary>A problem a check found, from where.</summary>
    public class EllaVanError
    {
        public EllaVanError(string source, string message)
        {
            Source = source;
            Message = message;
        }

        public string Source { get; private set; }

        public string Message { get; private set; }

        public override string ToString()
        {
            return Source + ": " + Message;
        }
    }

    /// <summary>Where the audit wizard goes when a step fails: the index of its results page.</summary>
    public enum OperationStatus
    {
        Error = 5,
        Failed = Error
    }
}

using System.Collections.Generic;
using System.Security.Principal;

namespace SCMLib.EventAnalysis.Filters
{
    /// <summary>
    /// Resolves names in Negotiate (NTLM, Kerberos) SID form into SID.
    /// </summary>
    public class NameResolver
    {
        private List<string> m_domain = new List<string>();

        /// <summary>
        /// Lookups ignore case, so names that differ only in case share one cache entry.
        /// </summary>
        private Dictionary<string, SecurityIdentifier> m_cache = new Dictionary<string, SecurityIdentifier>(System.StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Creates new instance of the <see cref="NameResolver"/> class.
        /// </summary>
        /// <param name="resolveOn">A list of domains on which resolver will perform name resolution.</param>
        public NameResolver(IList<string> resolveOn)
        {
            m_domain = new List<string>(resolveOn);
        }

        /// <summary>
        /// Tries to resolve name into sid.
        /// </summary>
        /// <param name="name">Name in Negotiate (NTLM, Kerberos) SID form.</param>
        /// <param name="sid">Resolved SID (if resolve was succeded).</param>
        /// <returns>True if resolve was succeded, otherwise - false.</returns>
        public bool TryResolve(string name, out SecurityIdentifier sid)
        {
            // Failed lookups are cached as null, so a name that failed once returns false at once
            // without querying the domains again.
            if (m_cache.TryGetValue(name, out sid))
                return sid != null;

            // Domains are tried in the given order and the first one that succeeds wins; any
            // exception counts as a miss for that domain.
            foreach (string domain in m_domain)
            {
                try
                {
                    sid = SCMLib.ServerAnalysis.ServerHelper.LookupAccountName(domain, name);
                    m_cache.Add(name, sid);
                    return true;
                }
                catch (System.Exception)
                {
                }
            }

            m_cache.Add(name, null);
            return false;
        }
    }
}

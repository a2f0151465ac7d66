using System;
using System.DirectoryServices;

namespace Ellavan.PEA.Library
{
    /// <summary>
    /// Finds the account of a SID in the given domains, as domain\sAMAccountName.
    /// </summary>
    public class SidResolver
    {
        private readonly string[] _domains;

        public SidResolver(string[] domains)
        {
            _domains = domains;
        }

        /// <summary>
        /// Sets name from the first domain that holds the SID; leaves it as it was when none does.
        /// </summary>
        public void ResolveSid(string sid, ref string name)
        {
            foreach (string domain in _domains)
            {
                using (var entry = new DirectoryEntry(string.Format("LDAP://{0}/<SID={1}>", domain, sid)))
                {
                    try
                    {
                        name = domain + "\\" + entry.Properties["sAMAccountName"].Value;
                        return;
                    }
                    catch (Exception ex)
                    {
                        System.Diagnostics.Trace.TraceWarning("SID {0} not resolved in {1}: {2}", sid, domain, ex.Message);
                    }
                }
            }
        }
    }
}

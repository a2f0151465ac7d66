using System.DirectoryServices.ActiveDirectory;
using System.Security.Principal;
using EllaVan.Parsers;

namespace SCMLib.Agent
{
    /// <summary>
    /// Names the accounts of SIDs through a SID resolver (the audited server and its domain's
    /// global catalog); a SID it can't resolve is shown as itself.
    /// </summary>
    public class SidTranslator : IIdentityTranslator
    {
        private readonly SidResolver resolver;

        public SidTranslator(SidResolver resolver)
        {
            this.resolver = resolver;
        }

        public string Sid2Name(SecurityIdentifier sid)
        {
            string name;
            return resolver.ResolveSid(sid, out name) ? name : sid.Value;
        }

        /// <summary>
        /// The name of a global catalog server of the domain's forest.
        /// </summary>
        public static string GetGlobalCatalogNameByDomain(string domainDnsName)
        {
            var context = new DirectoryContext(DirectoryContextType.Domain, domainDnsName);
            using (var domain = Domain.GetDomain(context))
            using (var gc = domain.Forest.FindGlobalCatalog())
                return gc.Name;
        }
    }
}

using System;
using System.DirectoryServices.ActiveDirectory;
using System.Linq;

namespace Ellavan.ADA.Common
{
    /// <summary>Names and controllers of the domains a run works with.</summary>
    public class DomainConfiguration
    {
        public DomainConfiguration()
        {
            DomainControllersProvider = new DomainControllersProvider();
        }

        public DomainControllersProvider DomainControllersProvider { get; private set; }

        /// <summary>The distinguished name of a domain given by its DNS name (corp.local gives DC=corp,DC=local).</summary>
        public string GetDomainDN(string domainName)
        {
            return string.Join(",", domainName.Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries).Select(part => "DC=" + part));
        }
    }

    /// <summary>Finds a domain's controller through the domain locator.</summary>
    public class DomainControllersProvider
    {
        public string GetDomainController(string domainName, bool forceRediscovery)
        {
            Domain domain = Domain.GetDomain(new DirectoryContext(DirectoryContextType.Domain, domainName));
            return forceRediscovery
                ? domain.FindDomainController(LocatorOptions.ForceRediscovery).Name
                : domain.FindDomainController().Name;
        }
    }
}

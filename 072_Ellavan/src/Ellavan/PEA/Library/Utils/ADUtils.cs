using System.DirectoryServices.ActiveDirectory;

namespace Ellavan.PEA.Library.Utils
{
    /// <summary>
    /// Directory lookups of the notifier's dialogs.
    /// </summary>
    public static class ADUtils
    {
        /// <summary>
        /// A domain controller of the domain, found through the locator.
        /// </summary>
        public static DomainController GetDomainController(string domainName)
        {
            return DomainController.FindOne(new DirectoryContext(DirectoryContextType.Domain, domainName));
        }
    }
}

/*
 * Picks a searcher by machine name: the local registry when DnsNameResolver treats the name as
 * this computer, otherwise one that opens the named machine's registry.
 */
using UAVR.Helpers;

namespace UAVR.Common.InstalledProductsSearcher
{
    public class InstalledProductSearcherFactory:IInstalledProductSearcherFactory
    {
        public IInstalledProductSearcher MakeSearcher(string machineName)
        {
            if (!DnsNameResolver.IsLocalComputer(machineName))
            {
                return new RemoteInstalledProductSearcher(machineName);
            }
            return new LocalInstalledProductSearcher();
        }
    }
}

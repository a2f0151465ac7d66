/*
 * Supplies the local HKEY_LOCAL_MACHINE root to the base searcher's registry reads.
 */
using Microsoft.Win32;

namespace UAVR.Common.InstalledProductsSearcher
{
    public class LocalInstalledProductSearcher: BaseInstalledProductSearcher
    {
        protected override RegistryKey GetLocalMachineRootKey()
        {
            return Registry.LocalMachine;
        }
    }
}

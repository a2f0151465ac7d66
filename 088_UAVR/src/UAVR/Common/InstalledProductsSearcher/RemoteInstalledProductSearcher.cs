/*
 * Reads the HKEY_LOCAL_MACHINE hive of a named machine through RegistryKey.OpenRemoteBaseKey. The
 * call throws when that machine's registry cannot be reached, and each call opens a new key for
 * the base class to dispose.
 */
using Microsoft.Win32;

namespace UAVR.Common.InstalledProductsSearcher
{
    public class RemoteInstalledProductSearcher : BaseInstalledProductSearcher
    {
        private readonly string _targetMachineName;

        public RemoteInstalledProductSearcher(string targetMachineName)
        {
            _targetMachineName = targetMachineName;
        }

        protected override RegistryKey GetLocalMachineRootKey()
        {
            return RegistryKey.OpenRemoteBaseKey(RegistryHive.LocalMachine, _targetMachineName);
        }
    }
}

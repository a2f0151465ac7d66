using System;
using Microsoft.Win32;
using Ellavan.RegistryKey;
using Ellavan.Win32Api;

namespace Ellavan.Registry
{
    /// <summary>
    /// Opens the root keys of a hive through advapi32: on this machine, on another machine (remote
    /// registry), or of a hive file loaded under the hive's root.
    /// </summary>
    public static class AdvapiRegistryFactory
    {
        public static IRegistryKey OpenLocalRegistry(RegistryHive hive)
        {
            return new PrimaryHandleCounter(new IntPtr((int)hive));
        }

        public static IRegistryKey OpenRemoteMachineRegistry(RegistryHive hive, string machineName)
        {
            IntPtr handle;
            int result = RegistryNative.ConnectRegistry(machineName, new IntPtr((int)hive), out handle);
            if (result != Win32Consts.ERROR_SUCCESS)
                throw new Win32ErrorException(result);
            return new PrimaryHandleCounter(handle);
        }

        /// <summary>
        /// Loads the hive file under subkeyName of the hive's root; the key returned opens that
        /// subkey once, and the hive is unloaded when it is closed.
        /// </summary>
        public static IRegistryKey LoadFromFileAndOpenHive(RegistryHive hive, string subkeyName, string filePath, bool useBackupPrivilege)
        {
            return new RegistryHiveHandle(hive, subkeyName, filePath);
        }
    }
}

/*
 * Mounts a registry hive file under a subkey of an open registry key and unmounts it on Dispose.
 * Load and Unload use the loaded flag, so repeated calls do nothing. When privileges are on, both
 * calls first enable the restore and backup privileges.
 */
using Ellavan.ServerAnalysis;
using System;

namespace Ellavan.Registry
{
    public class RegistryLoader : IDisposable
    {
        private readonly bool privilegesEnabled;
        private bool loaded;
        private bool disposed;
        /// <summary>
        /// The open key that the hive is mounted under, together with registrySubkey.
        /// </summary>
        private readonly IntPtr registryHandle;
        private readonly string registrySubkey;
        private readonly string filePath;

        public RegistryLoader(IntPtr registryHandle, string registrySubkey, string filePath, bool loadImmediately = false, bool usePrivileges=true)
        {
            this.registryHandle = registryHandle;
            this.registrySubkey = registrySubkey;
            this.filePath = filePath;
            this.privilegesEnabled = usePrivileges;
            if (loadImmediately)
            {
                Load();
            }
        }

        public void Load()
        {
            CheckDisposed();
            // A second Load is a no-op, so a hive is never mounted twice by one instance.
            if (loaded) 
                return;

            if (privilegesEnabled)
            {
                Ellavan.Win32Api.Security.EnablePrivilegeByName("SeRestorePrivilege");
                Ellavan.Win32Api.Security.EnablePrivilegeByName("SeBackupPrivilege");
            }
            NetApiNative.ThrowWin32Error(Ellavan.Win32Api.Registry.RegLoadKey(registryHandle, registrySubkey, filePath));
            // The flag is set only after the status check, so Dispose unloads only a hive that was
            // mounted.
            loaded = true;
        }

        public void Dispose()
        {
            if (disposed)
                return;
            // If Unload throws, disposed stays false and Dispose can be called again.
            Unload();
            disposed = true;
        }

        private void Unload()
        {
            if (!loaded)
                return;
            if (privilegesEnabled)
            {
                Ellavan.Win32Api.Security.EnablePrivilegeByName("SeRestorePrivilege");
                Ellavan.Win32Api.Security.EnablePrivilegeByName("SeBackupPrivilege");
            }
            NetApiNative.ThrowWin32Error(Ellavan.Win32Api.Registry.RegUnLoadKey(registryHandle, registrySubkey));
            loaded = false;
        }

        private void CheckDisposed()
        {
            if (disposed)
                throw new ObjectDisposedException(null);
        }
    }
}

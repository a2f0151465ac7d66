using System;
using Microsoft.Win32;
using System.ComponentModel;

namespace FSCRLib.AuditConfigurator
{
    /// <summary>
    /// Helper class for RegistryWrapper
    /// </summary>
    internal class RegistryHelper
    {
        /// <summary>
        /// Open subkey of HKEY_LOCAL_MACHINE
        /// </summary>
        /// <param name="machine">Local machine name</param>
        /// <param name="subkey">Key path</param>
        /// <param name="desiredRights">Desired rights</param>
        /// <returns>Opened key</returns>
        internal static RegistryKey OpenHklmSubkey(string machine, string subkey, RegistryWrapper.Regsam desiredRights)
        {
            RegistryKey hklm = null;
            try
            {
                // A null machine means the local registry; otherwise the remote base key is
                // opened.
                hklm = (machine != null ? RegistryKey.OpenRemoteBaseKey(RegistryHive.LocalMachine, machine) : Registry.LocalMachine);
                // The opened subkey stays usable after its base key is closed in the finally
                // block; the caller owns and must close it.
                RegistryKey rkey = hklm.OpenSubKey(subkey, RegistryKeyPermissionCheck.ReadWriteSubTree, (System.Security.AccessControl.RegistryRights)desiredRights);
                if (rkey == null)
                    throw new Win32Exception(3);
                return rkey;
            }
            finally
            {
                if (hklm != null)
                    hklm.Close();
            }
        }
        /// <summary>
        /// Force KEY_WOW64_64KEY rights flag if key path is on HKEY_LOCAL_MACHINE\Software
        /// </summary>
        /// <param name="path">Full key path</param>
        /// <param name="desiredRights">Existing flags</param>
        /// <returns>New flags</returns>
        internal static RegistryWrapper.Regsam Force64BitKey(string path, RegistryWrapper.Regsam desiredRights)
        {
            // Only paths starting with SOFTWARE\ are redirected for 32-bit processes, so only
            // those get the 64-bit view flag.
            if (path.StartsWith(@"SOFTWARE\", StringComparison.OrdinalIgnoreCase))
                return desiredRights | RegistryWrapper.Regsam.KEY_WOW64_64KEY;

            return desiredRights;
        }

        /// <summary>
        /// Check if value with the specified name exists
        /// </summary>
        /// <param name="key">Key to check</param>
        /// <param name="name">Value name</param>
        /// <returns>True if exists</returns>
        internal static bool ValueExists(RegistryKey key, string name)
        {
            // A value that exists but holds null cannot occur in the registry, so null means
            // missing.
            return key.GetValue(name) != null;
        }

        /// <summary>
        /// Get registry value text representation
        /// </summary>
        /// <param name="key">Registry key</param>
        /// <param name="name">Value name</param>
        /// <param name="valueKind">Out parameter for value kind</param>
        /// <returns>Value</returns>
        internal static object GetValue(RegistryKey key, string name, out RegistryValueKind valueKind)
        {
            // GetValueKind throws if the value does not exist, so this method is not a safe
            // existence test; use ValueExists first.
            valueKind = key.GetValueKind(name);
            return key.GetValue(name);
        }
    }
}

/*
 * Reads two machine-wide policy flags from the local machine registry, each through OpenKey, which
 * starts from the hive's root key, checks the platform with OSBits and opens the given subkey
 * read-only. Both properties fall back to false when the subkey or the value is missing.
 */
using System;
using Microsoft.Win32;

namespace PrivaLio
{
    public class GroupPolicySettingsManager
    {
        public static bool DoNotAllowStorageOfPasswordsAndCredentials
        {
            get
            {
                // Stays false unless both the subkey and the named value exist; an existing value
                // goes through Convert.ToBoolean, so a DWORD of 0 gives false and 1 gives true.
                bool val = false;
                RegistryKey registryKey = OpenKey(RegistryHive.LocalMachine, StringLookup.hg(284433279));
                if (registryKey != null)
                {
                    object objValue = registryKey.GetValue(StringLookup.hg(284433232));
                    if (objValue != null)
                    {
                        val = Convert.ToBoolean(objValue);
                    }
                }
                return val;
            }
        }

        public static bool FipsAlgorithmPolicyUsed
        {
            get
            {
                // Same fallback and conversion as the property above, for a different key and
                // value name.
                bool val = false;
                RegistryKey registryKey = OpenKey(RegistryHive.LocalMachine, StringLookup.hg(284433211));
                if (registryKey != null)
                {
                    object objValue = registryKey.GetValue(StringLookup.hg(284433656));
                    if (objValue != null)
                    {
                        val = Convert.ToBoolean(objValue);
                    }
                }
                return val;
            }
        }

        /// <summary>
        /// Returns null when the subkey does not exist, so callers check the result before reading
        /// values.
        /// </summary>
        public static RegistryKey OpenKey(RegistryHive hive, String path)
        {
            RegistryKey key = null;
            if (hive == RegistryHive.LocalMachine)
            {
                key = Registry.LocalMachine;
            }
            OSBits osBits = new OSBits();
            OSBits.Platform platform = osBits.GetPlatform();
            if (platform == OSBits.Platform.X86)
            {
                key = key.OpenSubKey(path);
            }
            else if (platform == OSBits.Platform.X64)
            {
                // An IntPtr.Size of 8 means the process itself runs as 64-bit on the 64-bit
                // platform.
                if (IntPtr.Size == 8)
                {
                    key = key.OpenSubKey(path);
                }
                else
                {
                    key = key.OpenSubKey(path);
                }
            }
            else
            {
                key = key.OpenSubKey(path);
            }
            return key;
        }
    }
}

/*
 * Parses a full registry path that starts with the local-machine or users hive name into a hive
 * value and a sub-path, and keeps a recursion flag beside it; any other hive prefix is rejected.
 */
using System;
using System.Diagnostics;
using Microsoft.Win32;
using RegistryHive = Microsoft.Win32.RegistryHive;
namespace SCMLib.DataCollecting
{
    [DebuggerDisplay("RegistryKeyPathInfo: {Hive}/{KeySubPath},{Recursive}")]
    internal class RegistryKeyPathInfo
    {
        internal const string HKLM = "HKEY_LOCAL_MACHINE";
        internal const string HKU = "HKEY_USERS";

        public RegistryKeyPathInfo(string path, bool recursive)
        {
            var offset = 0;
            // The prefix test ignores case and needs no backslash after the hive name.
            if (path.StartsWith(HKLM, StringComparison.OrdinalIgnoreCase))
            {
                Hive = RegistryHive.LocalMachine;
                _hiveName = HKLM;
                offset = HKLM.Length;
            }
            else if (path.StartsWith(HKU, StringComparison.OrdinalIgnoreCase))
            {
                Hive = RegistryHive.Users;
                _hiveName = HKU;
                offset = HKU.Length;
            }
            else
            {
                throw new ArgumentOutOfRangeException("path", path, "Unsupported registry hive name.");
            }
            
            // Example: "HKEY_USERS\S-1-5\Soft\" gives offset 10 and the sub-path "S-1-5\Soft",
            // with backslashes trimmed at both ends.
            KeySubPath = path.Substring(offset).Trim('\\');
            Recursive = recursive;
        }

        public RegistryHive Hive { get; set; }

        public string KeySubPath { get; set; }

        /// <summary>
        /// Uses the upper-case hive name whatever the input's case, so an empty sub-path yields a
        /// trailing backslash.
        /// </summary>
        public string FullPath => _hiveName + @"\" + KeySubPath;

        public bool Recursive { get; set; }

        private readonly string _hiveName;
    }
}

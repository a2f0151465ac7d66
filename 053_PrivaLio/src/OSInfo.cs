using System;
using Microsoft.Win32;

namespace PrivaLio
{
    /// <summary>
    /// Name, edition and service pack of the operating system, as Windows records them under
    /// HKLM\SOFTWARE\Microsoft\Windows NT\CurrentVersion; where it records none, the runtime's
    /// own OS version text.
    /// </summary>
    public static class OSInfo
    {
        private const string CurrentVersionKey = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion";

        public static string Name
        {
            get
            {
                string name = ReadCurrentVersion("ProductName");
                return string.IsNullOrEmpty(name) ? Environment.OSVersion.VersionString : name;
            }
        }

        public static string Edition
        {
            get { return ReadCurrentVersion("EditionID"); }
        }

        public static string ServicePack
        {
            get { return Environment.OSVersion.ServicePack; }
        }

        private static string ReadCurrentVersion(string valueName)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(CurrentVersionKey))
            {
                object value = key == null ? null : key.GetValue(valueName);
                return value == null ? string.Empty : value.ToString();
            }
        }
    }
}

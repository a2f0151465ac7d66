using System;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32;

namespace Ellavan.Win32Api
{
    /// <summary>
    /// advapi32 registry functions
    /// </summary>
    public static class Registry
    {
        [DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
        public static extern int RegConnectRegistry(string lpMachineName, RegistryHive hKey, out IntPtr phkResult);

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
        public static extern int RegOpenKey(IntPtr hKey, string lpSubKey, out IntPtr phkResult);

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
        public static extern int RegEnumKeyEx(IntPtr hKey, int dwIndex, StringBuilder lpName, ref int lpcchName,
                                              IntPtr lpReserved, IntPtr lpClass, IntPtr lpcchClass, IntPtr lpftLastWriteTime);

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
        public static extern int RegQueryInfoKey(IntPtr hKey, StringBuilder lpClass, ref int lpcchClass, IntPtr lpReserved,
                                                 out int lpcSubKeys, out int lpcbMaxSubKeyLen, out int lpcbMaxClassLen,
                                                 out int lpcValues, out int lpcbMaxValueNameLen, out int lpcbMaxValueLen,
                                                 out int lpcbSecurityDescriptor, out long lpftLastWriteTime);

        [DllImport("advapi32.dll")]
        public static extern int RegCloseKey(IntPtr hKey);

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
        public static extern int RegOpenKeyEx(IntPtr hKey, string lpSubKey, int ulOptions, int samDesired, out IntPtr phkResult);

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
        public static extern int RegQueryValueEx(IntPtr hKey, string lpValueName, IntPtr lpReserved, out int lpType,
                                                 byte[] lpData, ref int lpcbData);

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
        public static extern int RegLoadKey(IntPtr hKey, string lpSubKey, string lpFile);

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
        public static extern int RegUnLoadKey(IntPtr hKey, string lpSubKey);
    }

    public static class Win32Error
    {
        public const int Success = 0;
    }
}

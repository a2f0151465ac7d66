/*
 * Declares the advapi32 registry functions and access flags used to open a key, count and
 * enumerate its values, and close it. Each function returns a Windows status code where zero means
 * success.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace EllaVan.CommonHelper
{
    public static class RegistryNativeAPI
    {
        [Flags]
        public enum RegSam
        {
            QueryValue = 0x0001,
            SetValue = 0x0002,
            CreateSubKey = 0x0004,
            EnumerateSubKeys = 0x0008,
            Notify = 0x0010,
            CreateLink = 0x0020,
            /// <summary>
            /// The two WOW64 flags pick the 32-bit or 64-bit registry view; Wow64Res is both bits
            /// together.
            /// </summary>
            Wow6432Key = 0x0200,
            Wow6464Key = 0x0100,
            Wow64Res = 0x0300,

            /// <summary>
            /// Read and Execute share one value, combining standard read rights with query,
            /// enumerate and notify.
            /// </summary>
            Read = 0x20019,
            Write = 0x20006,
            Execute = 0x20019,
            AllAccess = 0xF003F,
        }

        [DllImport("advapi32.dll", CharSet = CharSet.Auto)]
        public static extern int RegOpenKeyEx(System.UIntPtr hKey, string subKey, int ulOptions,
            int samDesired, out System.UIntPtr hkResult);

        [DllImport("advapi32.dll", CharSet = CharSet.Auto)]
        public static extern int RegQueryInfoKey(System.UIntPtr hKey, [Out] StringBuilder lpClass,
            out uint lpcchClass, System.IntPtr lpReserved, out uint lpcSubKeys,
            out uint lpcchMaxSubkeyLen, out uint lpcchMaxClassLen, out uint lpcValues,
            out uint lpcchMaxValueNameLen, out uint lpcbMaxValueLen, System.IntPtr lpSecurityDescriptor,
            System.IntPtr lpftLastWriteTime);


        [DllImport("advapi32.dll", CharSet = CharSet.Auto)]
        public static extern int RegEnumValue(System.UIntPtr hKey, uint dwIndex, StringBuilder lpValueName,
            ref uint lpcValueName, System.IntPtr lpReserved, System.IntPtr lpType, System.IntPtr lpData, System.IntPtr lpcbData);

        [DllImport("advapi32.dll")]
        public static extern int RegCloseKey(System.UIntPtr hKey);


        /// <summary>
        /// These are the predefined root key handles for HKEY_LOCAL_MACHINE and HKEY_CURRENT_USER,
        /// passed as hKey to RegOpenKeyEx.
        /// </summary>
        public static System.UIntPtr HkeyLocalMachine = new System.UIntPtr(0x80000002u);
        public static System.UIntPtr HkeyCurrentUser = new System.UIntPtr(0x80000001u);

    }
}

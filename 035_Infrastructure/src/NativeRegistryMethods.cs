/*
 * Declares raw advapi32 registry calls for opening, querying and closing keys by handle; each
 * returns a Win32 status code, which is zero on success.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

internal sealed class NativeRegistryMethods
{
    /// <summary>
    /// SetLastError lets callers read the error with Marshal.GetLastWin32Error after this call and
    /// after RegCloseKey.
    /// </summary>
    [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    internal static extern int RegQueryInfoKey(
        UIntPtr hKey, out StringBuilder lpClass, ref uint lpcbClass, 
        IntPtr lpReserved, out uint lpcSubKeys, out uint lpcbMaxSubKeyLen, 
        out uint lpcbMaxClassLen, out uint lpcValues,
        out uint lpcbMaxValueNameLen, out uint lpcbMaxValueLen,
        out uint lpcbSecurityDescriptor, ref System.Runtime.InteropServices.ComTypes.FILETIME lpftLastWriteTime);

    [DllImport("advapi32.dll", SetLastError = true)]
    internal static extern int RegCloseKey(
        UIntPtr hKey);

    /// <summary>
    /// Without SetLastError here, only the returned status reports a failure.
    /// </summary>
    [DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
    internal static extern int RegOpenKeyEx(
         UIntPtr hKey,
         string subKey,
         int ulOptions,
         int samDesired,
         out UIntPtr hkResult);
}

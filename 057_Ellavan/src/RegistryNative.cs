using System;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32;
using Ellavan.Registry;
using Ellavan.RegistryKey;
using Ellavan.Win32Api;

/// <summary>
/// advapi32 registry functions on key handles
/// </summary>
internal static class RegistryNative
{
    [DllImport("advapi32.dll", EntryPoint = "RegCloseKey")]
    public static extern int CloseKey(IntPtr hKey);

    [DllImport("advapi32.dll", EntryPoint = "RegFlushKey")]
    public static extern int FlushKey(IntPtr hKey);

    [DllImport("advapi32.dll", EntryPoint = "RegSaveKeyW", CharSet = CharSet.Unicode)]
    public static extern int SaveKey(IntPtr hKey, string lpFile, IntPtr lpSecurityAttributes);

    [DllImport("advapi32.dll", EntryPoint = "RegDeleteValueW", CharSet = CharSet.Unicode)]
    public static extern int DeleteValue(IntPtr hKey, string lpValueName);

    [DllImport("advapi32.dll", EntryPoint = "RegDeleteKeyExW", CharSet = CharSet.Unicode)]
    public static extern int DeleteKeyEx(IntPtr hKey, string lpSubKey, REGSAM samDesired, int reserved);

    [DllImport("advapi32.dll", EntryPoint = "RegSetKeySecurity")]
    public static extern int SetKeySecurity(IntPtr hKey, Security.SecurityInfo securityInformation, byte[] pSecurityDescriptor);

    [DllImport("advapi32.dll", EntryPoint = "RegGetKeySecurity")]
    public static extern int GetKeySecurity(IntPtr hKey, System.Security.AccessControl.SecurityInfos securityInformation,
                                            byte[] pSecurityDescriptor, ref int lpcbSecurityDescriptor);

    [DllImport("advapi32.dll", EntryPoint = "RegSetValueExW", CharSet = CharSet.Unicode)]
    public static extern int SetValueEx(IntPtr hKey, string lpValueName, int reserved, RegistryValueKind dwType,
                                        IntPtr lpData, int cbData);

    [DllImport("advapi32.dll", EntryPoint = "RegQueryValueExW", CharSet = CharSet.Unicode)]
    public static extern int QueryValueEx(IntPtr hKey, string lpValueName, IntPtr lpReserved, out RegistryValueKind lpType,
                                          byte[] lpData, ref int lpcbData);

    [DllImport("advapi32.dll", EntryPoint = "RegConnectRegistryW", CharSet = CharSet.Unicode)]
    public static extern int ConnectRegistry(string lpMachineName, IntPtr hKey, out IntPtr phkResult);

    [DllImport("advapi32.dll", EntryPoint = "RegOpenKeyExW", CharSet = CharSet.Unicode)]
    public static extern int OpenKeyEx(IntPtr hKey, string lpSubKey, int ulOptions, REGSAM samDesired, out IntPtr phkResult);

    [DllImport("advapi32.dll", EntryPoint = "RegCreateKeyExW", CharSet = CharSet.Unicode)]
    public static extern int CreateKeyEx(IntPtr hKey, string lpSubKey, int reserved, string lpClass, CreateKeyOptions dwOptions,
                                         REGSAM samDesired, SecurityAttributes lpSecurityAttributes, out IntPtr phkResult,
                                         out RegResult lpdwDisposition);

    [DllImport("advapi32.dll", EntryPoint = "RegEnumKeyExW", CharSet = CharSet.Unicode)]
    public static extern int EnumKeyEx(IntPtr hKey, int dwIndex, StringBuilder lpName, ref int lpcchName, IntPtr lpReserved,
                                       IntPtr lpClass, IntPtr lpcchClass, IntPtr lpftLastWriteTime);

    [DllImport("advapi32.dll", EntryPoint = "RegEnumValueW", CharSet = CharSet.Unicode)]
    public static extern int EnumValue(IntPtr hKey, int dwIndex, StringBuilder lpValueName, ref int lpcchValueName,
                                       IntPtr lpReserved, IntPtr lpType, IntPtr lpData, IntPtr lpcbData);

    [DllImport("advapi32.dll", EntryPoint = "RegQueryInfoKeyW", CharSet = CharSet.Unicode)]
    public static extern int QueryInfoKey(IntPtr hKey, StringBuilder lpClass, ref int lpcchClass, IntPtr lpReserved,
                                          out int lpcSubKeys, out int lpcbMaxSubKeyLen, out int lpcbMaxClassLen,
                                          out int lpcValues, out int lpcbMaxValueNameLen, out int lpcbMaxValueLen,
                                          out int lpcbSecurityDescriptor, out Win32Unicode.FILETIME lpftLastWriteTime);
}

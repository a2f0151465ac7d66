using System;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Text;
using Microsoft.Win32;
using Ellavan.RegistryKey;
using Ellavan.Win32Api;
using static Ellavan.Win32Api.Security;

namespace Ellavan.Registry
{
    /// <summary>
    /// Opens a hive file through the offline registry library (offreg.dll), without loading it into
    /// the live registry.
    /// </summary>
    public static class OfflineRegistryFactory
    {
        public static IRegistryKey GetHiveRootRegistryKey(string hivePath)
        {
            IntPtr hive;
            int result = OfflineRegistryNative.OROpenHive(hivePath, out hive);
            if (result != Win32Consts.ERROR_SUCCESS)
                throw new Win32ErrorException(result);
            return new OfflineRegistryKey(hive, true);
        }
    }

    /// <summary>
    /// A key of an offline hive; the root key closes the hive, the others their key handle.
    /// </summary>
    internal sealed class OfflineRegistryKey : IRegistryKey
    {
        private const int ERROR_NOT_SUPPORTED = 50;
        private IntPtr handle;
        private readonly bool isHive;

        public OfflineRegistryKey(IntPtr handle, bool isHive)
        {
            this.handle = handle;
            this.isHive = isHive;
        }

        public bool IsInvalid
        {
            get { return handle == IntPtr.Zero; }
        }

        public int Close()
        {
            if (IsInvalid)
                return Win32Consts.ERROR_SUCCESS;
            int result = isHive ? OfflineRegistryNative.ORCloseHive(handle) : OfflineRegistryNative.ORCloseKey(handle);
            handle = IntPtr.Zero;
            return result;
        }

        public void Dispose()
        {
            Close();
        }

        // An offline hive is changed in memory only and has no key-level flush, save or
        // object security call.
        public int Flush() { return ERROR_NOT_SUPPORTED; }

        public int Save(string filePath) { return ERROR_NOT_SUPPORTED; }

        public int SetSecurityInfo(SE_OBJECT_TYPE objectType, SecurityInfo securityInformation, byte[] owner, byte[] group, IntPtr dacl, IntPtr sacl)
        {
            return ERROR_NOT_SUPPORTED;
        }

        public int DeleteValue(string keyValueName)
        {
            return OfflineRegistryNative.ORDeleteValue(handle, keyValueName);
        }

        public int DeleteSubkey(string subkeyName, REGSAM desiredAccess)
        {
            return OfflineRegistryNative.ORDeleteKey(handle, subkeyName);
        }

        public int SetSecurity(SecurityInfo securityInfo, byte[] securityDescriptor)
        {
            return OfflineRegistryNative.ORSetKeySecurity(handle, (uint)securityInfo, securityDescriptor);
        }

        public int SetValue(string keyValueName, RegistryValueKind keyValueDataType, IntPtr keyValueData, int keyValueDataSize)
        {
            return OfflineRegistryNative.ORSetValue(handle, keyValueName, keyValueDataType, keyValueData, keyValueDataSize);
        }

        public int OpenSubkey(string subkeyName, REGSAM desiredAccess, out IRegistryKey subkey)
        {
            IntPtr key;
            int result = OfflineRegistryNative.OROpenKey(handle, subkeyName, out key);
            subkey = result == Win32Consts.ERROR_SUCCESS ? new OfflineRegistryKey(key, false) : null;
            return result;
        }

        public int EnumSubkey(int subkeyIndex, StringBuilder subkeyName, out int subkeyNameSize)
        {
            subkeyNameSize = subkeyName.Capacity;
            return OfflineRegistryNative.OREnumKey(handle, subkeyIndex, subkeyName, ref subkeyNameSize, null, IntPtr.Zero, IntPtr.Zero);
        }

        public int EnumValue(int keyValueIndex, StringBuilder keyValueName, out int keyValueNameSize)
        {
            keyValueNameSize = keyValueName.Capacity;
            return OfflineRegistryNative.OREnumValue(handle, keyValueIndex, keyValueName, ref keyValueNameSize, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
        }

        public int GetSecurity(SecurityInfos securityInfo, byte[] securityDescriptor, out int securityDescriptorSize)
        {
            securityDescriptorSize = securityDescriptor == null ? 0 : securityDescriptor.Length;
            return OfflineRegistryNative.ORGetKeySecurity(handle, securityInfo, securityDescriptor, ref securityDescriptorSize);
        }

        public int GetValue(string keyValueName, out RegistryValueKind keyValueDataType, byte[] keyValueData, out int keyValueDataSize)
        {
            keyValueDataSize = keyValueData == null ? 0 : keyValueData.Length;
            return OfflineRegistryNative.ORGetValue(handle, null, keyValueName, out keyValueDataType, keyValueData, ref keyValueDataSize);
        }

        public int CreateSubkey(string subkeyName, string subkeyClass, CreateKeyOptions options, REGSAM desiredAccess,
                                SecurityAttributes subkeySecurityDescriptor, out RegResult subkeyDisposition, out IRegistryKey newKey)
        {
            IntPtr key;
            int disposition;
            int result = OfflineRegistryNative.ORCreateKey(handle, subkeyName, subkeyClass, options, IntPtr.Zero, out key, out disposition);
            subkeyDisposition = (RegResult)disposition;
            newKey = result == Win32Consts.ERROR_SUCCESS ? new OfflineRegistryKey(key, false) : null;
            return result;
        }

        public int QueryInfoKey(StringBuilder keyClass, out int keyClassSize, out int subkeysCount, out int subkeyNameMaxSize,
                                out int subkeyClassNameMaxSize, out int keyValuesCount, out int keyValueNameMaxSize,
                                out int keyValueMaxSize, out int keySecurityDescriptorSize, out Win32Unicode.FILETIME lastWriteTime)
        {
            keyClassSize = keyClass == null ? 0 : keyClass.Capacity;
            return OfflineRegistryNative.ORQueryInfoKey(handle, keyClass, ref keyClassSize, out subkeysCount, out subkeyNameMaxSize,
                out subkeyClassNameMaxSize, out keyValuesCount, out keyValueNameMaxSize, out keyValueMaxSize,
                out keySecurityDescriptorSize, out lastWriteTime);
        }
    }

    /// <summary>
    /// The offline registry library's calls; each returns a Win32 code.
    /// </summary>
    internal static class OfflineRegistryNative
    {
        private const string Dll = "offreg.dll";

        [DllImport(Dll, CharSet = CharSet.Unicode)]
        public static extern int OROpenHive(string lpHivePath, out IntPtr phkResult);

        [DllImport(Dll)]
        public static extern int ORCloseHive(IntPtr handle);

        [DllImport(Dll, CharSet = CharSet.Unicode)]
        public static extern int OROpenKey(IntPtr handle, string lpSubKey, out IntPtr phkResult);

        [DllImport(Dll)]
        public static extern int ORCloseKey(IntPtr handle);

        [DllImport(Dll, CharSet = CharSet.Unicode)]
        public static extern int ORCreateKey(IntPtr handle, string lpSubKey, string lpClass, CreateKeyOptions dwOptions,
            IntPtr pSecurityDescriptor, out IntPtr phkResult, out int pdwDisposition);

        [DllImport(Dll, CharSet = CharSet.Unicode)]
        public static extern int ORDeleteKey(IntPtr handle, string lpSubKey);

        [DllImport(Dll, CharSet = CharSet.Unicode)]
        public static extern int OREnumKey(IntPtr handle, int dwIndex, StringBuilder lpName, ref int lpcName,
            StringBuilder lpClass, IntPtr lpcClass, IntPtr lpftLastWriteTime);

        [DllImport(Dll, CharSet = CharSet.Unicode)]
        public static extern int OREnumValue(IntPtr handle, int dwIndex, StringBuilder lpValueName, ref int lpcValueName,
            IntPtr lpType, IntPtr lpData, IntPtr lpcbData);

        [DllImport(Dll, CharSet = CharSet.Unicode)]
        public static extern int ORGetValue(IntPtr handle, string lpSubKey, string lpValue, out RegistryValueKind pdwType,
            byte[] pvData, ref int pcbData);

        [DllImport(Dll, CharSet = CharSet.Unicode)]
        public static extern int ORSetValue(IntPtr handle, string lpValueName, RegistryValueKind dwType, IntPtr lpData, int cbData);

        [DllImport(Dll, CharSet = CharSet.Unicode)]
        public static extern int ORDeleteValue(IntPtr handle, string lpValueName);

        [DllImport(Dll)]
        public static extern int ORGetKeySecurity(IntPtr handle, SecurityInfos securityInformation, byte[] pSecurityDescriptor,
            ref int lpcbSecurityDescriptor);

        [DllImport(Dll)]
        public static extern int ORSetKeySecurity(IntPtr handle, uint securityInformation, byte[] pSecurityDescriptor);

        [DllImport(Dll, CharSet = CharSet.Unicode)]
        public static extern int ORQueryInfoKey(IntPtr handle, StringBuilder lpClass, ref int lpcClass, out int lpcSubKeys,
            out int lpcMaxSubKeyLen, out int lpcMaxClassLen, out int lpcValues, out int lpcMaxValueNameLen,
            out int lpcMaxValueLen, out int lpcbSecurityDescriptor, out Win32Unicode.FILETIME lpftLastWriteTime);
    }
}

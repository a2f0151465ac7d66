using System;
using System.Security.AccessControl;
using System.Text;
using Microsoft.Win32;
using Ellavan.Registry;
using Ellavan.Win32Api;
using static Ellavan.Win32Api.Security;

namespace Ellavan.RegistryKey
{
    /// <summary>
    /// A registry key in the form of the Win32 registry functions: each call returns a Win32 code.
    /// </summary>
    public interface IRegistryKey : IDisposable
    {
        int Close();
        int Flush();
        int Save(string filePath);
        int DeleteValue(string keyValueName);
        int DeleteSubkey(string subkeyName, REGSAM desiredAccess);
        int SetSecurity(SecurityInfo securityInfo, byte[] securityDescriptor);
        int SetValue(string keyValueName, RegistryValueKind keyValueDataType, IntPtr keyValueData, int keyValueDataSize);
        int SetSecurityInfo(SE_OBJECT_TYPE objectType, SecurityInfo securityInformation, byte[] owner,
                            byte[] group, IntPtr dacl, IntPtr sacl);
        int OpenSubkey(string subkeyName, REGSAM desiredAccess, out IRegistryKey subkey);
        int EnumSubkey(int subkeyIndex, StringBuilder subkeyName, out int subkeyNameSize);
        int EnumValue(int keyValueIndex, StringBuilder keyValueName, out int keyValueNameSize);
        int GetSecurity(SecurityInfos securityInfo, byte[] securityDescriptor, out int securityDescriptorSize);
        int GetValue(string keyValueName, out RegistryValueKind keyValueDataType, byte[] keyValueData, out int keyValueDataSize);
        int CreateSubkey(string subkeyName, string subkeyClass, CreateKeyOptions options,
                         REGSAM desiredAccess, SecurityAttributes subkeySecurityDescriptor,
                         out RegResult subkeyDisposition, out IRegistryKey newKey);
        int QueryInfoKey(StringBuilder keyClass, out int keyClassSize, out int subkeysCount,
                         out int subkeyNameMaxSize, out int subkeyClassNameMaxSize, out int keyValuesCount,
                         out int keyValueNameMaxSize, out int keyValueMaxSize, out int keySecurityDescriptorSize,
                         out Win32Unicode.FILETIME lastWriteTime);
        bool IsInvalid { get; }
    }

    /// <summary>
    /// REG_OPTION_* values of RegCreateKeyEx
    /// </summary>
    [Flags]
    public enum CreateKeyOptions
    {
        NonVolatile = 0x0000,
        Volatile = 0x0001,
        BackupRestore = 0x0004,
    }
}

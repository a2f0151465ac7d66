using System;
using System.Security.AccessControl;
using System.Text;
using Ellavan.Registry;
using Ellavan.RegistryKey;
using Ellavan.Win32Api;
using Microsoft.Win32;
using static Ellavan.Win32Api.Security;

namespace Security.Tests.EllavanRegistry
{
    // Keys of Mono's registry in the two forms the wrappers take; only what the tests call is forwarded.
    internal class MonoKey : WinAPIRegistryKeyBase
    {
        public readonly Microsoft.Win32.RegistryKey Key;
        public bool Disposed;
        public MonoKey(Microsoft.Win32.RegistryKey key) { Key = key; }

        public override void Dispose() { Disposed = true; Key.Dispose(); }
        public override string Name => Key.Name;
        public override string[] GetSubKeyNames() => Key.GetSubKeyNames();
        public override object GetValue(string p) => Key.GetValue(p);
        public override bool SubKeyExist(string name) => Array.IndexOf(Key.GetSubKeyNames(), name) >= 0;
        public override WinAPIRegistryKeyBase OpenSubKeyBase(string p, bool calculateParent = false) => new MonoKey(Key.OpenSubKey(p));

        public override REGSAM LiteSam => throw new NotSupportedException();
        public override REGSAM DefaultREGSAM { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        public override RegistryHive HiveBase => throw new NotSupportedException();
        public override string Path => throw new NotSupportedException();
        public override WinAPIRegistryKeyBase ParentBase => throw new NotSupportedException();
        public override int SubKeyCount => throw new NotSupportedException();
        public override int ValueCount => throw new NotSupportedException();
        public override PlatformInfo TargetPlatformBase => throw new NotSupportedException();
        public override void Close() => throw new NotSupportedException();
        public override void Flush() => throw new NotSupportedException();
        public override WinAPIRegistryKeyBase OpenSubKeyBase(string name, REGSAM sam, bool calculateParent = false) => throw new NotSupportedException();
        public override WinAPIRegistryKeyBase CreateSubKeyBase(string subkey, bool calculateParent = false) => throw new NotSupportedException();
        public override WinAPIRegistryKeyBase CreateSubKeyBase(string subkey, REGSAM regSam, bool calculateParent = false) => throw new NotSupportedException();
        public override void DeleteSubKey(string subkey) => throw new NotSupportedException();
        public override void DeleteSubKey(string subkey, bool throwOnMissingSubKey) => throw new NotSupportedException();
        public override void DeleteSubKeyTree(string subkey) => throw new NotSupportedException();
        public override bool ValueExists(string valueName) => throw new NotSupportedException();
        public override object GetValue(string p, object def) => throw new NotSupportedException();
        public override object GetValue(string name, out RegistryValueKind type, object def = null) => throw new NotSupportedException();
        public override string[] GetValueNames() => throw new NotSupportedException();
        public override void SetValue(string name, object value) => throw new NotSupportedException();
        public override void SetValue(string name, object value, RegistryValueKind valueKind) => throw new NotSupportedException();
        public override void DeleteValue(string name) => throw new NotSupportedException();
        public override void DeleteValue(string name, bool throwOnMissingValue) => throw new NotSupportedException();
        public override bool ValuesEqualsBase(WinAPIRegistryKeyBase ext, params string[] valNames) => throw new NotSupportedException();
        public override RegistrySecurity GetAccessControl() => throw new NotSupportedException();
        public override RegistrySecurity GetAccessControl(AccessControlSections accessControlSections) => throw new NotSupportedException();
        public override void SetAccessControl(CommonObjectSecurity registrySecurity) => throw new NotSupportedException();
        public override void SetAccessControl(GenericSecurityDescriptor rawSD) => throw new NotSupportedException();
        public override void SetAccessControl(CommonObjectSecurity registrySecurity, SecurityInfo secInfos) => throw new NotSupportedException();
        public override byte[] RemotedGetAccessControl(AccessControlSections accessControlSections) => throw new NotSupportedException();
        public override void RemotedSetAccessControl(byte[] sddlBin) => throw new NotSupportedException();
        public override void RemotedSetAccessControl(byte[] sddlBin, SecurityInfo secInfos) => throw new NotSupportedException();
        public override void SaveKey(string path) => throw new NotSupportedException();
    }

    internal class MonoHandleKey : IRegistryKey
    {
        private readonly Microsoft.Win32.RegistryKey key;
        public MonoHandleKey(Microsoft.Win32.RegistryKey key) { this.key = key; }

        public int OpenSubkey(string subkeyName, REGSAM desiredAccess, out IRegistryKey subkey)
        {
            var k = key.OpenSubKey(subkeyName);
            subkey = k == null ? null : new MonoHandleKey(k);
            return k == null ? 2 : Win32Consts.ERROR_SUCCESS;
        }

        public int GetValue(string keyValueName, out RegistryValueKind keyValueDataType, byte[] keyValueData, out int keyValueDataSize)
        {
            keyValueDataType = key.GetValueKind(keyValueName);
            byte[] data = BitConverter.GetBytes((int)key.GetValue(keyValueName));
            data.CopyTo(keyValueData, 0);
            keyValueDataSize = data.Length;
            return Win32Consts.ERROR_SUCCESS;
        }

        public int DeleteValue(string keyValueName) => throw new UnauthorizedAccessException("read only");
        public int Close() { key.Close(); return Win32Consts.ERROR_SUCCESS; }
        public void Dispose() => key.Dispose();
        public bool IsInvalid => false;

        public int Flush() => throw new NotSupportedException();
        public int Save(string filePath) => throw new NotSupportedException();
        public int DeleteSubkey(string subkeyName, REGSAM desiredAccess) => throw new NotSupportedException();
        public int SetSecurity(SecurityInfo securityInfo, byte[] securityDescriptor) => throw new NotSupportedException();
        public int SetValue(string keyValueName, RegistryValueKind keyValueDataType, IntPtr keyValueData, int keyValueDataSize) => throw new NotSupportedException();
        public int SetSecurityInfo(SE_OBJECT_TYPE objectType, SecurityInfo securityInformation, byte[] owner, byte[] group, IntPtr dacl, IntPtr sacl) => throw new NotSupportedException();
        public int EnumSubkey(int subkeyIndex, StringBuilder subkeyName, out int subkeyNameSize) => throw new NotSupportedException();
        public int EnumValue(int keyValueIndex, StringBuilder keyValueName, out int keyValueNameSize) => throw new NotSupportedException();
        public int GetSecurity(SecurityInfos securityInfo, byte[] securityDescriptor, out int securityDescriptorSize) => throw new NotSupportedException();
        public int CreateSubkey(string subkeyName, string subkeyClass, CreateKeyOptions options, REGSAM desiredAccess, SecurityAttributes subkeySecurityDescriptor, out RegResult subkeyDisposition, out IRegistryKey newKey) => throw new NotSupportedException();
        public int QueryInfoKey(StringBuilder keyClass, out int keyClassSize, out int subkeysCount, out int subkeyNameMaxSize, out int subkeyClassNameMaxSize, out int keyValuesCount, out int keyValueNameMaxSize, out int keyValueMaxSize, out int keySecurityDescriptorSize, out Win32Unicode.FILETIME lastWriteTime) => throw new NotSupportedException();
    }
}

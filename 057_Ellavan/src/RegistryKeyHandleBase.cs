using System;
using System.Security.AccessControl;
using System.Text;
using Microsoft.Win32;
using Ellavan.Registry;
using Ellavan.RegistryKey;
using Ellavan.Win32Api;
using static Ellavan.Win32Api.Security;

/// <summary>
/// A registry key held by its native handle; the derived class says how the handle is released.
/// </summary>
internal abstract class RegistryKeyHandleBase : IRegistryKey
{
    protected IntPtr handle;

    protected RegistryKeyHandleBase()
    {
    }

    protected RegistryKeyHandleBase(IntPtr handle)
    {
        this.handle = handle;
    }

    protected abstract int ReleaseHandle(nint handle);

    public bool IsInvalid
    {
        get { return handle == IntPtr.Zero; }
    }

    public int Close()
    {
        if (IsInvalid)
        {
            return Win32Consts.ERROR_SUCCESS;
        }
        int result = ReleaseHandle(handle);
        handle = IntPtr.Zero;
        return result;
    }

    public void Dispose()
    {
        Close();
    }

    public int Flush()
    {
        return RegistryNative.FlushKey(handle);
    }

    public int Save(string filePath)
    {
        return RegistryNative.SaveKey(handle, filePath, IntPtr.Zero);
    }

    public int DeleteValue(string keyValueName)
    {
        return RegistryNative.DeleteValue(handle, keyValueName);
    }

    public int DeleteSubkey(string subkeyName, REGSAM desiredAccess)
    {
        return RegistryNative.DeleteKeyEx(handle, subkeyName, desiredAccess, 0);
    }

    public int SetSecurity(SecurityInfo securityInfo, byte[] securityDescriptor)
    {
        return RegistryNative.SetKeySecurity(handle, securityInfo, securityDescriptor);
    }

    public int SetValue(string keyValueName, RegistryValueKind keyValueDataType, IntPtr keyValueData, int keyValueDataSize)
    {
        return RegistryNative.SetValueEx(handle, keyValueName, 0, keyValueDataType, keyValueData, keyValueDataSize);
    }

    public int SetSecurityInfo(SE_OBJECT_TYPE objectType, SecurityInfo securityInformation, byte[] owner,
                               byte[] group, IntPtr dacl, IntPtr sacl)
    {
        return Security.SetSecurityInfo(handle, objectType, securityInformation, owner, group, dacl, sacl);
    }

    public virtual int OpenSubkey(string name, REGSAM access, out IRegistryKey key)
    {
        SecondaryHandleCounter subkey = new SecondaryHandleCounter();
        int result = RegistryNative.OpenKeyEx(handle, name, 0, access, out subkey.handle);
        key = result == Win32Consts.ERROR_SUCCESS ? subkey : null;
        return result;
    }

    public int EnumSubkey(int subkeyIndex, StringBuilder subkeyName, out int subkeyNameSize)
    {
        subkeyNameSize = subkeyName.Capacity;
        return RegistryNative.EnumKeyEx(handle, subkeyIndex, subkeyName, ref subkeyNameSize, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
    }

    public int EnumValue(int keyValueIndex, StringBuilder keyValueName, out int keyValueNameSize)
    {
        keyValueNameSize = keyValueName.Capacity;
        return RegistryNative.EnumValue(handle, keyValueIndex, keyValueName, ref keyValueNameSize, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
    }

    public int GetSecurity(SecurityInfos securityInfo, byte[] securityDescriptor, out int securityDescriptorSize)
    {
        securityDescriptorSize = securityDescriptor == null ? 0 : securityDescriptor.Length;
        return RegistryNative.GetKeySecurity(handle, securityInfo, securityDescriptor, ref securityDescriptorSize);
    }

    public int GetValue(string keyValueName, out RegistryValueKind keyValueDataType, byte[] keyValueData, out int keyValueDataSize)
    {
        keyValueDataSize = keyValueData == null ? 0 : keyValueData.Length;
        return RegistryNative.QueryValueEx(handle, keyValueName, IntPtr.Zero, out keyValueDataType, keyValueData, ref keyValueDataSize);
    }

    public int CreateSubkey(string subkeyName, string subkeyClass, CreateKeyOptions options,
                            REGSAM desiredAccess, SecurityAttributes subkeySecurityDescriptor,
                            out RegResult subkeyDisposition, out IRegistryKey newKey)
    {
        SecondaryHandleCounter subkey = new SecondaryHandleCounter();
        int result = RegistryNative.CreateKeyEx(handle, subkeyName, 0, subkeyClass, options, desiredAccess,
                                                subkeySecurityDescriptor, out subkey.handle, out subkeyDisposition);
        newKey = result == Win32Consts.ERROR_SUCCESS ? subkey : null;
        return result;
    }

    public int QueryInfoKey(StringBuilder keyClass, out int keyClassSize, out int subkeysCount,
                            out int subkeyNameMaxSize, out int subkeyClassNameMaxSize, out int keyValuesCount,
                            out int keyValueNameMaxSize, out int keyValueMaxSize, out int keySecurityDescriptorSize,
                            out Win32Unicode.FILETIME lastWriteTime)
    {
        keyClassSize = keyClass == null ? 0 : keyClass.Capacity;
        return RegistryNative.QueryInfoKey(handle, keyClass, ref keyClassSize, IntPtr.Zero, out subkeysCount,
                                           out subkeyNameMaxSize, out subkeyClassNameMaxSize, out keyValuesCount,
                                           out keyValueNameMaxSize, out keyValueMaxSize, out keySecurityDescriptorSize,
                                           out lastWriteTime);
    }
}

/// <summary>
/// The key of a loaded hive: closing it also unloads the hive.
/// </summary>
internal sealed class LoaderKeyHandle : RegistryKeyHandleBase
{
    private readonly RegistryLoader loader;

    public LoaderKeyHandle(IntPtr parent, string name, REGSAM access, RegistryLoader loader, out int result)
    {
        this.loader = loader;
        result = RegistryNative.OpenKeyEx(parent, name, 0, access, out handle);
    }

    protected override int ReleaseHandle(nint handle)
    {
        int result = RegistryNative.CloseKey(handle);
        loader.Dispose();
        return result;
    }
}

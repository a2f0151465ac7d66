/*
 * Wraps an open Microsoft.Win32 registry key together with the hive it belongs to, and exposes its
 * path, name, values and last-modified time. Values are written as strings and converted back to
 * the requested type on read. The modified date comes from native registry calls that reopen the
 * key by hive and path, so Path must be relative to the hive. Disposing the wrapper disposes the
 * wrapped key.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Text;

using Microsoft.Win32;

using Ellavan.ALE.Infrastructure.API.Helpers;
using Ellavan.ALE.Infrastructure.API.Registry;

internal sealed class RegistryKeyWrapper : IRegistryKey, IDisposable
{
    private readonly Microsoft.Win32.RegistryKey key;
    private readonly string path;
    private readonly RegistryHive hive;

    public RegistryKeyWrapper(RegistryHive hive, Microsoft.Win32.RegistryKey key)
    {
        this.hive = hive;
        this.key = key;
        // Drops the hive prefix from the key's full name, e.g. "HKEY_CURRENT_USER\Software\App"
        // becomes "Software\App".
        this.path = key.Name.Substring(key.Name.IndexOf(System.IO.Path.DirectorySeparatorChar) + 1);
    }

    public string Name
    {
        get
        {
            return System.IO.Path.GetFileName(this.Path);
        }
    }

    public string Path
    {
        get
        {
            return this.path;
        }
    }

    public RegistryHive Hive
    {
        get
        {
            return this.hive;
        }
    }

    /// <summary>
    /// FILETIME is two 32-bit halves; marshalling it into unmanaged memory and reading it back as
    /// one long rebuilds the 64-bit count. DateTime.FromFileTime then returns it as local time. The
    /// buffer is freed even when a call fails.
    /// </summary>
    private static DateTime ConvertToDateTime(System.Runtime.InteropServices.ComTypes.FILETIME filetime)
    {
        IntPtr buffer = IntPtr.Zero;

        try
        {
            var blob = new long[1];
            buffer = Marshal.AllocHGlobal(Marshal.SizeOf(filetime));

            Marshal.StructureToPtr(filetime, buffer, false);
            Marshal.Copy(buffer, blob, 0, 1);
            return DateTime.FromFileTime(blob[0]);
        }
        finally
        {
            if (buffer != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(buffer);
            }
        }
    }

    public void Dispose()
    {
        this.key.Dispose();
    }

    public DateTime GetModifiedDate()
    {
        UIntPtr phkResult = UIntPtr.Zero;
        var toReturn = new System.Runtime.InteropServices.ComTypes.FILETIME();

        try
        {
            // The RegistryHive enum value is passed as the predefined root handle. The opened
            // handle is closed in finally, separately from the managed key.
            var iHandle = NativeRegistryMethods.RegOpenKeyEx(new UIntPtr((uint)this.Hive), this.Path, 0, 0x00020019, out phkResult);
            const string Service = "RegQueryInfoKey";

            Utils.ThrowForWin32Error(iHandle, Service);

            var key = new StringBuilder();

            uint keyLength = 0;
            IntPtr nativeResult = IntPtr.Zero;

            uint lpcSubKeys, lpcbMaxSubKeyLen, lpcbMaxClassLen, lpcValues, lpcbMaxValueNameLen, lpcbMaxValueLen, lpcbSecurityDescriptor;

            // Only the last-write FILETIME is kept. The class name and the count outputs are
            // discarded, and a non-zero status throws through Utils.ThrowForWin32Error.
            Utils.ThrowForWin32Error(NativeRegistryMethods.RegQueryInfoKey(phkResult, out key, ref keyLength, nativeResult, out lpcSubKeys, out lpcbMaxSubKeyLen, out lpcbMaxClassLen, out lpcValues, out lpcbMaxValueNameLen, out lpcbMaxValueLen, out lpcbSecurityDescriptor, ref toReturn), Service);

            return ConvertToDateTime(toReturn);
        }
        finally
        {
            if (phkResult != UIntPtr.Zero)
            {
                NativeRegistryMethods.RegCloseKey(phkResult);
            }
        }
    }

    public void SetValue<T>(string key, T data)
    {
        try
        {
            // Every value is stored as the string from ToString, whatever T is, so GetValue must
            // convert it back.
            this.key.SetValue(key, data.ToString());
        }
        catch (SystemException ex)
        {
            throw Utils.GetExcpetionWithCorrectMessage<SystemException>("Failed to set the registry value.", ex);
        }
    }

    public T GetValue<T>(string key)
    {
        try
        {
            // Convert.ChangeType parses the stored value into T, e.g. the string "42" into an int.
            // A failed conversion is wrapped as a SystemException with the message below.
            return (T)Convert.ChangeType(this.key.GetValue(key), typeof(T));
        }
        catch (SystemException ex)
        {
            throw Utils.GetExcpetionWithCorrectMessage<SystemException>("Failed to get the registry value.", ex);
        }
    }
}

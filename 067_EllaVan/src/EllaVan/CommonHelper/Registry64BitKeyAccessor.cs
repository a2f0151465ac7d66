/*
 * Reads the value names of a key under HKEY_LOCAL_MACHINE in the 64-bit registry view through
 * native advapi32 calls. OpenKey stores the key handle, GetValueNames counts the key's values and
 * then fetches each name by index, and Dispose closes the handle. Any nonzero native status
 * becomes a Win32Exception.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace EllaVan.CommonHelper
{
    public class Registry64BitKeyAccessor: System.IDisposable
    {
        private System.UIntPtr _handle;

        private System.UIntPtr Handle => _handle;
        private void SetHandle(System.UIntPtr value) => _handle = value;

        public void OpenKey(string subKey)
        {
            SetHandle( OpenKeyInternal(subKey) );
        }

        public IEnumerable<string> GetValueNames()
        {
            return QueryValueNames(Handle);
        }

        private static void CloseKeyInternal(System.UIntPtr handle)
        {
            var res = RegistryNativeAPI.RegCloseKey(handle);
        }

        private static System.UIntPtr OpenKeyInternal(string subKey)
        {
            System.UIntPtr result;
            // The 64-bit view flag makes a 32-bit process see the native key instead of its
            // redirected copy; query-value access is enough for enumeration.
            CheckStatus(RegistryNativeAPI.RegOpenKeyEx(RegistryNativeAPI.HkeyLocalMachine, subKey, 0, (int)RegistryNativeAPI.RegSam.QueryValue |(int)RegistryNativeAPI.RegSam.Wow6464Key, out result));
            return result;
        }

        private static IEnumerable<string> QueryValueNames(System.UIntPtr subKeyHandle)
        {
            var count = GetValuesCount(subKeyHandle);

            var result = new List<string>((int)count);

            for (uint i = 0; i < count; ++i)
            {
                // 16384 characters holds the longest allowed value name plus its terminator; the
                // length is reset each pass because RegEnumValue overwrites it with the name's
                // actual length.
                var valueNameBuffer = new System.Text.StringBuilder(16384);
                var valueNameLength = 16384u;

                // Type and data pointers are zero so only the name is fetched. If values are
                // removed after counting, the enumeration status turns nonzero and this throws.
                CheckStatus(RegistryNativeAPI.RegEnumValue(subKeyHandle, i, valueNameBuffer, ref valueNameLength,
                    System.IntPtr.Zero, System.IntPtr.Zero, System.IntPtr.Zero, System.IntPtr.Zero));

                result.Add(valueNameBuffer.ToString());
            }

            return result.ToArray();
        }

        private static int GetValuesCount(System.UIntPtr subKeyHandle)
        {
            uint count;

            uint unused;
            CheckStatus(RegistryNativeAPI.RegQueryInfoKey(
                subKeyHandle,
                null,
                out unused,
                System.IntPtr.Zero,
                out unused,
                out unused,
                out unused,
                out count,
                out unused,
                out unused,
                System.IntPtr.Zero,
                System.IntPtr.Zero));

            return (int)count;
        }

        private static void CheckStatus(int result)
        {
            if (result != 0)
            {
                throw new Win32Exception();
            }
        }

        #region IDisposable Members

        public void Dispose()
        {

            if (Handle != System.UIntPtr.Zero)
            {
                CloseKeyInternal(Handle);
            }
        }

        #endregion
    }
}

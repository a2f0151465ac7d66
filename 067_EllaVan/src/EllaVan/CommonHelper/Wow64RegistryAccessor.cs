using Microsoft.Win32;

namespace EllaVan.CommonHelper
{
    /// <summary>
    /// Reads the product's values below HKEY_LOCAL_MACHINE\SOFTWARE\Ellavan in the 64-bit registry
    /// view, even from a 32-bit process, as Registry64BitKeyAccessor opens its keys.
    /// </summary>
    public static class Wow64RegistryAccessor
    {
        public const string ProductRegKey = @"SOFTWARE\Ellavan";

        /// <summary>
        /// False, with the default value, when the key or value is missing or of another type.
        /// </summary>
        public static bool TryGetValue<T>(string subKey, string name, out T value)
        {
            value = default(T);
            using (var baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
            using (var key = baseKey.OpenSubKey(string.IsNullOrEmpty(subKey) ? ProductRegKey : ProductRegKey + @"\" + subKey))
            {
                if (key?.GetValue(name) is T result)
                {
                    value = result;
                    return true;
                }
            }
            return false;
        }
    }
}

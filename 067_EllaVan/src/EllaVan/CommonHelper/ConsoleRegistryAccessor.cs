using System;
using System.Globalization;
using Microsoft.Win32;

namespace EllaVan.CommonHelper
{
    /// <summary>
    /// Reads, writes and deletes the values of the console's registry key,
    /// HKEY_LOCAL_MACHINE\SOFTWARE\Ellavan Auditor\Console.
    /// </summary>
    public static class ConsoleRegistryAccessor
    {
        public const string ConsoleKeyPath = @"SOFTWARE\Ellavan Auditor\Console";

        /// <summary>
        /// False when the key or the value is missing; a value is converted to T.
        /// </summary>
        public static bool TryGetValue<T>(string name, out T value)
        {
            value = default(T);
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(ConsoleKeyPath))
            {
                object data = key == null ? null : key.GetValue(name);
                if (data == null)
                    return false;

                value = (T)Convert.ChangeType(data, typeof(T), CultureInfo.InvariantCulture);
                return true;
            }
        }

        public static void SetValue<T>(string name, T value)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(ConsoleKeyPath))
            {
                key.SetValue(name, value);
            }
        }

        public static void DeleteValue(string name)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(ConsoleKeyPath, true))
            {
                if (key != null)
                    key.DeleteValue(name, false);
            }
        }
    }
}

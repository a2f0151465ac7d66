/*
 * Reads and writes typed values under the product's registry key in HKLM, which
 * Funcs.GetProductRegistryKey resolves from the product code. It also defines the value names and
 * defaults for the trace level and the access error limit. When the key can't be reached, reads
 * fall back to the caller's default instead of failing.
 */
using System;
using Microsoft.Win32;

#region

using Resources = FSCRLib.Properties.TechnicalResources;

#endregion

namespace FSCRLib
{
    /// <summary> Trace settings stored in the product registry key. </summary>
    public static class TraceSettings
    {
        /// <summary>
        /// Any exception while resolving or opening the key is traced and swallowed, so the default
        /// is returned. An open key that lacks the value also yields the default, through
        /// GetValue's fallback argument.
        /// </summary>
        private static T ReadValue<T>(string name, T defaultValue)
        {
            T value = defaultValue;
            string keyPath = null;
            RegistryKey key = null;
            try
            {
                keyPath = Funcs.GetProductRegistryKey(Resources.PRODUCT_CODE);
                key = Registry.LocalMachine.OpenSubKey(keyPath, true);
            }
            catch (Exception ex)
            {
                Tracer.TraceFormatInfo("Can't access HKLM{0}", ex);
            }
            if (key != null) value = (T)key.GetValue(name, defaultValue);
            return value;
        }

        /// <summary>
        /// Unlike ReadValue, this tries to create the subkey when opening it fails. It throws
        /// ArgumentException only when no key can be obtained at all.
        /// </summary>
        private static void WriteValue<T>(string name, T value)
        {
            string keyPath = null;
            RegistryKey key = null;
            try
            {
                string productKey = Funcs.GetProductRegistryKey(Resources.PRODUCT_CODE);
                keyPath = productKey;
                key = Registry.LocalMachine.OpenSubKey(keyPath, true);
            }
            catch (Exception ex)
            {
                Tracer.TraceFormatInfo("Can't access HKLM{0}", ex);
            }
            if (key == null) key = Registry.LocalMachine.CreateSubKey(keyPath);
            if (key != null)
            {
                key.SetValue(name, value);
                return;
            }
            throw new ArgumentException("Can't read registry", name);
        }

        public const string TraceKey = "TraceLevel";
        public const string AccessErrorLimitKey = "AccessErrorLimit";
        /// <summary>
        /// These defaults seed Tracer's static fields before any Init call.
        /// </summary>
        public const uint DefaultAccessErrorLimit = 10u;
        public const uint DefaultTraceLevel = 25u;
    }
}

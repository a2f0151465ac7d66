/*
 * Reads and writes values under the provider registry key, which is chosen by process bitness, and
 * a read returns the supplied default when the key is absent. GetTraceLevel reads TraceLevel with
 * a default of 0.
 */
using System;
using Microsoft.Win32;
using ELMLib.Helpers;

namespace ELMLib
{
    public class TraceSettings
    {
        public const string TraceKey = "TraceLevel";
        public const uint DefaultTraceLevel = 0x0000;

        public static uint GetTraceLevel()
        {
            return (uint)ReadValue<int>("TraceLevel", 0x0000);
        }
        
        public static T ReadValue<T>(string valueName, T defaultValue)
        {
            T result = defaultValue;
            using (RegistryKey key = RegistryHelper.GetProviderRegistryKey(IntPtr.Size == 8))
            {
                if (key != null)
                {
                    // The cast needs the stored type to match T; a DWORD value comes back as int,
                    // so TraceLevel must be stored as a DWORD.
                    result = (T)key.GetValue(valueName, defaultValue);
                }
            }
            return result;
        }

        /// <summary>
        /// A missing key throws instead of dropping the value silently.
        /// </summary>
        void SetValue<T>(string name, T value)
        {
            using (RegistryKey key = RegistryHelper.GetProviderRegistryKey(IntPtr.Size == 8))
            {
                if (key != null)
                    key.SetValue(name, value);
                else
                    throw new Exception(String.Format("Unable to store value {0} at {1}.", name, value));
            }
        }
    }
}

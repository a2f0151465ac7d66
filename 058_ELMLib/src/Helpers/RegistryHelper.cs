/*
 * Builds and reads the product's settings locations under HKEY_LOCAL_MACHINE, and creates a named
 * global mutex. The provider, managed-object, Importer and Database keys nest inside each other.
 * Each getter calls the one above it and creates any missing key along the way, so even a read can
 * leave empty keys behind. When is64BitProcess is true, the tree sits under Wow6432Node. Readers
 * fall back to defaults when a value is missing, and the two path readers log exceptions and
 * return their default instead of throwing.
 */
using System;
using System.Reflection;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using Microsoft.Win32;

namespace ELMLib.Helpers
{
    public class RegistryHelper
    {
        /// <summary>
        /// The Global prefix lets the mutex be shared across sessions. Its access list then gets a
        /// rule granting the World SID full control, so processes under any account can open it.
        /// flag asks for initial ownership, and createdNew reports whether this call created the
        /// mutex.
        /// </summary>
        public static Mutex CreateMutex(bool flag, string name, out bool createdNew)
        {
            MutexSecurity mutexSecurity = null;
            MutexAccessRule mutexAccessRule = null;

            var securedMutex = new Mutex(flag, "Global\\" + name, out createdNew);
            var mutexSec = new MutexSecurity();
            mutexSecurity = mutexSec;
            var rule = new MutexAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null), MutexRights.FullControl, AccessControlType.Allow);
            mutexAccessRule = rule;

            mutexSecurity.AddAccessRule(mutexAccessRule);
            securedMutex.SetAccessControl(mutexSecurity);

            return securedMutex;
        }

        public static RegistryKey GetProviderRegistryKey(bool is64BitProcess)
        {
            if (is64BitProcess)
                return Registry.LocalMachine.CreateSubKey(string.Format("SOFTWARE\\Wow6432Node\\{0}\\{1}", ProductInfo.GetProductInfo().RegistryRootName, ProductInfo.GetProductInfo().ProductCode));
            else
                return Registry.LocalMachine.CreateSubKey(string.Format("SOFTWARE\\{0}\\{1}", ProductInfo.GetProductInfo().RegistryRootName, ProductInfo.GetProductInfo().ProductCode), RegistryKeyPermissionCheck.ReadWriteSubTree);
        }

        /// <summary>
        /// managedObject becomes one subkey name under the provider key. The caller owns the
        /// returned key and should dispose it.
        /// </summary>
        public static RegistryKey GetManagedObjectRegistryKey(bool is64BitProcess, string managedObject)
        {
            return GetProviderRegistryKey(is64BitProcess).CreateSubKey(managedObject, RegistryKeyPermissionCheck.ReadWriteSubTree);
        }

        public static RegistryKey GetOrCreateImporterSettingsRegistryKey(bool is64BitProcess, string managedObject)
        {
            return GetManagedObjectRegistryKey(is64BitProcess, managedObject).CreateSubKey("Importer", RegistryKeyPermissionCheck.ReadWriteSubTree);
        }

        public static RegistryKey GetDatabaseSettingsRegistryKey(bool is64BitProcess, string managedObject)
        {
            return GetManagedObjectRegistryKey(is64BitProcess, managedObject).CreateSubKey("Database", RegistryKeyPermissionCheck.ReadWriteSubTree);
        }

        /// <summary>
        /// Reads WriteDescriptions as text and parses it as an integer, so only exactly 1 gives
        /// true. A missing value defaults to 0, and text that won't parse, such as "yes", leaves
        /// writeDescr at 0; both give false.
        /// </summary>
        public static bool GetWriteDescriptionsState(bool is64BitProcess, string managedObject)
        {
            bool res;
            using (RegistryKey key = GetDatabaseSettingsRegistryKey(is64BitProcess, managedObject))
            {
                int writeDescr;
                int.TryParse(key.GetValue("WriteDescriptions", 0).ToString(), out writeDescr);
                bool flag = writeDescr == 1;
                res = flag;
            }

            return res;
        }

        public static bool DatabaseImportingEnabled(bool is64BitProcess, string managedObject)
        {
            var dbSettingsKey = GetDatabaseSettingsRegistryKey(is64BitProcess, managedObject);

            // Convert.ToBoolean gives true for any nonzero number, so the default 0 gives false. A
            // string value must read True or False.
            return dbSettingsKey == null ? false : Convert.ToBoolean(dbSettingsKey.GetValue("ImportToDB", 0));
        }

        /// <summary>
        /// Uses ELM_WORKINGDIR from a fixed key under HKLM\SOFTWARE when it is set. Otherwise it
        /// uses the folder of the entry assembly, or of the calling assembly when there is none.
        /// Either way a trailing backslash is added, e.g. "C:\Work" becomes "C:\Work\".
        /// </summary>
        public static string GetELMWorkingDir()
        {
            RegistryKey adminKey = Registry.LocalMachine.CreateSubKey("SOFTWARE\\Ellavan\\");
            string path1 = string.Empty;
            if (adminKey != null)
                path1 = adminKey.GetValue("ELM_WORKINGDIR", string.Empty).ToString();
            if (string.IsNullOrEmpty(path1))
                path1 = System.IO.Path.GetDirectoryName((Assembly.GetEntryAssembly() ?? Assembly.GetCallingAssembly()).Location);
            if (!string.IsNullOrEmpty(path1) && (path1.Length > 0 && path1[path1.Length - 1] != '\\'))
                path1 += '\\';

            return path1;
        }

        /// <summary>
        /// Defaults to LocalStorage\Import. If TransactionReadyFiles is missing, that default is
        /// written back so later calls read the same path; otherwise the stored value wins. A
        /// non-string stored value makes the cast throw, which is logged, and the default is kept.
        /// </summary>
        public static string GetImportToDbPath(bool is64BitProcess)
        {
            var result = System.IO.Path.Combine(ProductInfo.GetProductInfo().LocalStorage, "Import");

            try
            {
                using (RegistryKey providerRegistryKey = GetProviderRegistryKey(is64BitProcess))
                {
                    if (providerRegistryKey != null)
                    {
                        using (RegistryKey key = providerRegistryKey.CreateSubKey("Database", RegistryKeyPermissionCheck.ReadWriteSubTree))
                        {
                            object obj = key.GetValue("TransactionReadyFiles");
                            if (obj == null)
                                key.SetValue("TransactionReadyFiles", result);
                            else
                                result = (string)obj;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.TraceError("Exception occured when trying to get DatabaseImport path from registry. " + ex.ToString());
            }
            return result;
        }

        /// <summary>
        /// Parent of the key from GetProviderRegistryKey, one level above the product code.
        /// </summary>
        public static RegistryKey GetRootProductRegistryKey(bool is64BitProcess)
        {
            if (is64BitProcess)
                return Registry.LocalMachine.CreateSubKey(string.Format("SOFTWARE\\Wow6432Node\\{0}", ProductInfo.GetProductInfo().RegistryRootName));
            else
                return Registry.LocalMachine.CreateSubKey(string.Format("SOFTWARE\\{0}", ProductInfo.GetProductInfo().RegistryRootName));
        }

        /// <summary>
        /// The root key may be created, but Collector is only opened read-only. A missing key, a
        /// missing value or a non-string value all give an empty string, as does any exception once
        /// it is logged.
        /// </summary>
        public static string GetWatchDogOutOfSpaceTimestamp(bool is64BitProcess)
        {
            try
            {
                using (RegistryKey productRegistryKey = GetRootProductRegistryKey(is64BitProcess))
                {
                    using (RegistryKey subKey = productRegistryKey?.OpenSubKey("Collector"))
                    {
                        object obj = subKey?.GetValue("LastOutOfSpaceTimestamp");
                        if (obj is string)
                            return (string)obj;
                    }
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.TraceError("Exception occured when trying to get DatabaseImport path from registry. " + ex.ToString());
            }
            return string.Empty;
        }
    }
}

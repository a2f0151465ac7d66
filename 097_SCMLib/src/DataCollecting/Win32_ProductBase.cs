/*
 * Turns the registry's Uninstall entries on a machine into product records. EnumProductKeys opens
 * the Uninstall key, and also its WoW6432Node copy when that exists. It walks their subkeys, drops
 * those that IsProductComponent flags and yields the rest still open. The protected constructor
 * reads each key's name, DisplayName and optional DisplayVersion into the shared values store. A
 * product's identity is its ToString line, so equality and hashing compare server, key name, name,
 * version and class name. Key-opening errors go to the supplied handler and are skipped, not
 * thrown.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using PrivaLio;
using Ellavan.Registry;
using Microsoft.Win32;
using SCMLib.Properties;

namespace SCMLib.DataCollecting
{
    internal abstract class Win32_ProductBase : Win32_Class
    {
        /// <summary>
        /// Written as the first field of ToString, so the same product read from two servers never
        /// compares equal.
        /// </summary>
        private string sourceServer;

        public abstract string ClassName { get; }
        public const string uninstallKeyPath = @"Microsoft\Windows\CurrentVersion\Uninstall";
        public const string uninstallWow6432nodeKeyPath = @"WoW6432Node\Microsoft\Windows\CurrentVersion\Uninstall";

        /// <summary>
        /// Starts empty; it is not part of the ToString line, so its contents never affect equality
        /// or hashing.
        /// </summary>
        private System.Collections.Generic.HashSet<string> installedFor;

        protected Win32_ProductBase(WinAPIRegistryKeyBase key, string sourceCollectServer)
        {
            SetIdentifyingNumber(key.Name);
            // DisplayName is read without an existence check; keys yielded by EnumProductKeys
            // always have it, because IsProductComponent rejects keys without it.
            SetName(key.GetValue("DisplayName").ToString());
            // A missing DisplayVersion is stored as an empty string, so the Version getter still
            // finds an entry.
            SetVersion(key.ValueExists("DisplayVersion") ? key.GetValue("DisplayVersion").ToString() : string.Empty);
            sourceServer = sourceCollectServer;
            SetInstalledFor(new System.Collections.Generic.HashSet<string>());
        }

        public bool Equals(Win32_ProductBase other)
        {
            // Compares the full ToString lines, which also refreshes InstalledFor in values on
            // both objects.
            return ToString().Equals(other.ToString());
        }

        public override bool Equals(object obj)
        {
            if (!(obj is Win32_ProductBase)) 
                return false;
            return Equals(obj as Win32_ProductBase);
        }

        public override int GetHashCode()
        {
            return ToString().GetHashCode();
        }

        public override string ToString()
        {
            // This side effect means every Equals or GetHashCode call also copies the current
            // InstalledFor set into values.
            StoreInstalledFor();
            // Example: server "srv1", key "{A1}", name "Tool", empty version and class "X" give
            // "srv1";"{A1}";"Tool";"";"X";"0". Only the three key-derived fields go through
            // EscapeString.
            return string.Format(
                @"""{0}"";""{1}"";""{2}"";""{3}"";""{4}"";""{5}""",
                sourceServer, // 0
                AD_Utils.EscapeString(IdentifyingNumber, "\""), // 1
                AD_Utils.EscapeString(Name, "\""), // 2
                AD_Utils.EscapeString(Version, "\""), // 3
                ClassName, // 4
                "0" // 5
                );
        }

        void StoreInstalledFor()
        {
            values["InstalledFor"] = new List<string>(InstalledFor).ToArray();
        }

        private static IEnumerable<WinAPIRegistryKeyBase> GetUninstallKeys(WinAPIRegistryKeyBase key, ErrorHandlerWithPredefinedProvider ehp, string sourceCollectServer)
        {
            try
            {
                // WoW6432Node holds the 32-bit application entries on 64-bit Windows, so both
                // views are opened to list both kinds.
                if (key.SubKeyExist(uninstallWow6432nodeKeyPath))
                {
                    return new WinAPIRegistryKeyBase[]
                         {
                             key.OpenSubKeyBase(uninstallKeyPath, key.LiteSam),
                             key.OpenSubKeyBase(uninstallWow6432nodeKeyPath, key.LiteSam)
                         };
                }
                // With neither key present the result is empty, so the caller's loop simply yields
                // nothing.
                if (!key.SubKeyExist(uninstallKeyPath))
                {
                    return new WinAPIRegistryKeyBase[0];
                }
                return new WinAPIRegistryKeyBase[]
                         {
                             key.OpenSubKeyBase(uninstallKeyPath, key.LiteSam)
                         };
            }
            catch (Exception ex)
            {
                string msg = string.Format(Resources.SoftwareInstallationRemovalProviderError, ex.Message, key);
                // The trace is written only when the handler returns true; the empty result is
                // returned either way.
                if (ehp(msg, ServerInfoProvider.GetVaildErrorCodeFromException(ex)))
                {
                    Tracer.TraceFormatInfo("{0}Unknown Error while installed software enumirating: {1}, Path: [{2}] Server: {3}", Environment.NewLine, ex.ToString(), key, sourceCollectServer);
                }
                return new WinAPIRegistryKeyBase[0];
            }

        }

        protected static Boolean isMSIProduct(WinAPIRegistryKeyBase key)
        {
            // Any nonzero WindowsInstaller value counts as an MSI product; the cast expects an
            // integer value.
            if (key.ValueExists("WindowsInstaller"))
                return (int)key.GetValue("WindowsInstaller") == 0 ? false : true;
            return false;
        }

        protected static IEnumerable<WinAPIRegistryKeyBase> EnumProductKeys(WinAPIRegistryKeyBase key, ErrorHandlerWithPredefinedProvider ehp, string sourceCollectServer)
        {
            // Declared outside the try so the finally block can dispose whatever was opened.
            IEnumerable<WinAPIRegistryKeyBase> uninstallKeys = null;
            try
            {
                uninstallKeys = GetUninstallKeys(key, ehp, sourceCollectServer);
                foreach (WinAPIRegistryKeyBase uninstallKey in uninstallKeys)
                {
                    // The method is an iterator, so the Uninstall keys stay open until enumeration
                    // ends or the enumerator is disposed. Each yielded key belongs to the caller
                    // to dispose.
                    foreach (string rootKeyName in uninstallKey.GetSubKeyNames())
                    {
                        WinAPIRegistryKeyBase productRegKey;
                        try
                        {
                            productRegKey = uninstallKey.OpenSubKeyBase(rootKeyName, key.LiteSam);
                            if (IsProductComponent(productRegKey))
                            {
                                // Rejected keys are never yielded, so they are disposed here.
                                productRegKey.Dispose();
                                continue;
                            }
                        }
                        catch (Exception ex)
                        {
                            string msg = string.Format(Resources.SoftwareInstallationRemovalProviderError, ex.Message, rootKeyName);
                            if (ehp(msg, ServerInfoProvider.GetVaildErrorCodeFromException(ex)))
                            {
                                Tracer.TraceFormatInfo("{0}Unknown Error while installed software enumirating: {1}, Path: [{2}] Server: {3} , Key: {4}", Environment.NewLine, ex.ToString(), rootKeyName, sourceCollectServer, uninstallKey);
                            }
                            // A failing subkey is reported and skipped; the rest still enumerate.
                            // C# forbids yield inside a try that has a catch, hence the yield
                            // after it.
                            continue;
                        }
                        yield return productRegKey;
                    }
                }
            }
            finally
            {
                if (uninstallKeys != null)
                {
                    foreach (WinAPIRegistryKeyBase uninstallKey in uninstallKeys)
                    {
                        uninstallKey.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Returns true (exclude) for keys without DisplayName, a ParentKeyName of
        /// "OperatingSystem", or that exact, case-sensitive ParentDisplayName. It does the same
        /// when any SystemComponent value exists, whatever its value. Otherwise the regex is tried
        /// against the key's name, not its DisplayName.
        /// </summary>
        public static bool IsProductComponent(WinAPIRegistryKeyBase key)
        {
            if (key.ValueExists("DisplayName"))
            {
                if (key.ValueExists("ParentKeyName"))
                {
                    if (key.GetValue("ParentKeyName").ToString() == "OperatingSystem")
                        return true;
                }
                if (key.ValueExists("ParentDisplayName") &&
                    String.Compare(key.GetValue("ParentDisplayName").ToString(), "Microsoft Windows Security Update", false) == 0)
                    return true;
                if (key.ValueExists("SystemComponent"))
                    return true;
                // Unanchored, so a key named "Microsoft Visual C++ 2015 Redistributable (x64)"
                // matches.
                return Regex.IsMatch(key.Name, @"Microsoft Visual C\+\+ 2\d\d\d Redistributable", RegexOptions.IgnoreCase);
                
            }
            return true;
        }

        #region Properties

        /// <summary>
        /// These getters index values directly and depend on the constructor's setters having run
        /// first.
        /// </summary>
        public string IdentifyingNumber { get { return values["IdentifyingNumber"].ToString(); } }

        void SetIdentifyingNumber(string value)
        {
            values["IdentifyingNumber"] = value;
        }

        public string Version
        {
            get { return values["Version"].ToString(); }
        }

        void SetVersion(string value)
        {
            values["Version"] = value;
        }

        /// <summary>
        /// Returns the live set; changes reach values only at the next ToString.
        /// </summary>
        public System.Collections.Generic.HashSet<string> InstalledFor
        {
            get
            {
                return installedFor;
            }
        }

        void SetInstalledFor(System.Collections.Generic.HashSet<string> value)
        {
            installedFor = value;
        }

        public string Name
        {
            get { return values["Name"].ToString(); }
        }

        void SetName(string value)
        {
            values["Name"] = value;
        }

        #endregion
    }
}

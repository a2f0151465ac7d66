/*
 * Collects OS and .NET Framework descriptions for diagnostic traces by trying several sources in
 * turn. GetOsVersion first builds a string from OSInfo plus the processor platform that
 * GetPlatform gets through OSBits. A WMI query of Win32_OperatingSystem then overwrites that
 * string whenever the query yields a caption, and Environment.OSVersion is used when both leave it
 * blank. GetDotNetVersion reads the Version value of every subkey under the NDP setup key in the
 * local machine registry and joins them. Each method catches its own exceptions and returns an
 * empty or fallback string instead of throwing.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Management;
using Microsoft.Win32;

namespace EllaVan.CommonHelper.Tracing
{
    /// <summary>
    /// Provides information about OS version and .NET Framework version
    /// </summary>
    public class EnvironmentHelper
    {
        /// <summary>
        /// Returns OS version from WMI, if not succeded - based on <see cref="S:System.Environment.OSVersion"/>
        /// </summary>
        /// <returns>OS version</returns>
        public static string GetOsVersion()
        {
            string result = string.Empty;
            // The OSInfo text is only a default, because the WMI call below replaces it with its
            // own non-empty result.
            GetOsVersionFromOsInfo(ref result);
            // Leaves the OSInfo text untouched if WMI produces no caption, and substitutes
            // Environment.OSVersion only if the text is still blank.
            GetOSVersionFromWMI(ref result);
            return result;
        }

        /// <summary>
        /// Returns .Net Version based on installed .Net Versions (from registry)
        /// </summary>
        /// <returns>.Net Version</returns>
        public static string GetDotNetVersion()
        {
            RegistryKey registryKey;
            string registryKeyNetFramewroksPath;
            string str = string.Empty;
            try
            {
                // Registry.GetValue needs a full key name that starts with the hive name, so the
                // hive's string form plus a backslash is put before each subkey path.
                string registryKeyLocalMachine = Registry.LocalMachine.ToString() + @"\";
                registryKeyNetFramewroksPath = registryKeyLocalMachine;
                // If the key is absent, OpenSubKey returns null, GetSubKeyNames then throws, and
                // the catch below leaves the result empty.
                registryKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP");
                using (registryKey)
                {
                    string[] subKeyNames = registryKey.GetSubKeyNames();
                    foreach (string str1 in subKeyNames)
                    {
                        // The third argument is returned when a subkey has no Version value, so a
                        // subkey named v4 without one contributes "v4 SubKey" to the list.
                        string str2 = (string)Registry.GetValue(registryKeyNetFramewroksPath + @"SOFTWARE\Microsoft\NET Framework Setup\NDP" + @"\" + str1, "Version", str1 + " SubKey");
                        // Entries are joined with "; ", so two subkeys give "first; second" with
                        // no trailing separator.
                        if (string.IsNullOrEmpty(str))
                            str = str2;
                        else
                            str = str + "; " + str2;
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError(".NetVersion eror: " + ex.ToString());
            }

            return str;
        }

        /// <summary>
        /// Returns OS Version by the following construction: Caption + Version + CSDVersion + OSArchitecture
        /// </summary>
        /// <param name="OSVersion">Out OS version</param>
        public static void GetOSVersionFromWMI(ref string OSVersion)
        {
            try
            {
                string caption = string.Empty, cSDVersion = string.Empty, oSArchitecture = string.Empty, version = string.Empty;
                string resultVersionString = null;

                try
                {
                    using (ManagementObjectSearcher osInfoSearcher = new ManagementObjectSearcher(@"SELECT * FROM Win32_OperatingSystem"))
                        foreach (ManagementObject osInfoProp in osInfoSearcher.Get())
                        {
                            foreach (PropertyData pData in osInfoProp.Properties)
                            {
                                // Property names are matched case-insensitively, and properties
                                // other than these four are ignored.
                                if (string.Compare(pData.Name, "Caption", true) == 0)
                                    caption = pData.Value as string;
                                else if (string.Compare(pData.Name, "CSDVersion", true) == 0)
                                    cSDVersion = pData.Value as string;
                                else if (string.Compare(pData.Name, "OSArchitecture", true) == 0)
                                    oSArchitecture = pData.Value as string;
                                else if (string.Compare(pData.Name, "Version", true) == 0)
                                    version = pData.Value as string;
                            }
                            // Stops at the first operating-system instance that reports a caption.
                            if (!string.IsNullOrEmpty(caption))
                                break;
                        }

                    // Without a caption the other properties are discarded, and the empty result
                    // leaves the caller's value in place.
                    if (!string.IsNullOrEmpty(caption))
                    {
                        resultVersionString = caption;
                        if (!string.IsNullOrEmpty(version))
                            resultVersionString += " " + version;
                        if (!string.IsNullOrEmpty(cSDVersion))
                            resultVersionString += " " + cSDVersion;
                        if (!string.IsNullOrEmpty(oSArchitecture))
                            resultVersionString += " [" + oSArchitecture;
                    }
                    else
                    {
                        resultVersionString = string.Empty;
                    }
                }
                catch (Exception)
                {
                    // A failing WMI query is treated like an empty result, so the fallback checks
                    // below still run.
                    resultVersionString = string.Empty;
                }

                if (!string.IsNullOrEmpty(resultVersionString))
                    OSVersion = resultVersionString;
                // Text made only of whitespace counts as blank here and is replaced by the
                // runtime's own OS description.
                if (String.IsNullOrEmpty(OSVersion) || String.IsNullOrEmpty(OSVersion.Trim()))
                    OSVersion = Environment.OSVersion.VersionString;
            }
            catch (Exception)
            {
                OSVersion = Environment.OSVersion.VersionString;
            }
        }

        /// <summary>
        /// Returns OS Version from OSInfo
        /// </summary>
        /// <param name="osVersion">Out OS version</param>
        public static void GetOsVersionFromOsInfo(ref string osVersion)
        {
            try
            {
                // The platform is either "x64" or "x86", or empty when unknown, and it is placed
                // after the edition.
                var platform = GetPlatform();
                var info = OSInfo.Name;
                var edition = OSInfo.Edition;

                var sp = OSInfo.ServicePack;
                // Parts are joined with single spaces and empty ones are skipped, so a name with
                // only a service pack gives "name sp". Without a name, the referenced value is
                // left unchanged.
                if (!string.IsNullOrEmpty(info))
                {
                    osVersion = info + (string.IsNullOrEmpty(edition) ? string.Empty: " " + edition) + (string.IsNullOrEmpty(platform) ? string.Empty : " " + platform) + (string.IsNullOrEmpty(sp) ? string.Empty : " " + sp);
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError("OsInfo error: " + ex.ToString());
            }
        }

        /// <summary>
        /// Returns Platform (architecture type) - x64 or x86
        /// </summary>
        /// <returns></returns>
        public static string GetPlatform()
        {
            // Any platform other than X64 or X86, or an exception from OSBits, leaves the empty
            // string as the result.
            OSBits.Platform platform = OSBits.Platform.Unknown;
            string platformString = string.Empty;
            try
            {
                OSBits osBits = new OSBits();
                platform = osBits.GetPlatform();
                if (platform != OSBits.Platform.Unknown)
                {
                    if (platform == OSBits.Platform.X64)
                        platformString = "x64";
                    if (platform == OSBits.Platform.X86)
                        platformString = "x86";
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError("OSBits error: " + ex.ToString());
            }

            return platformString;
        }
    }
}

/*
 * Decides whether a machine's registry lists a .NET Framework install that meets a minimum
 * version. GetNetVersionsFromRegistry opens HKLM on the named machine, walks the v-prefixed
 * subkeys under the NDP setup key and collects their Version strings. Each public Detect method
 * rereads that list and returns true on the first entry that IsVersionDetected accepts. The
 * one-argument check applies per-line thresholds from the static Version fields, while the
 * two-argument overload compares against a single required version. Unreadable keys and unparsable
 * strings are traced and skipped rather than thrown.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace PrivaLio.DotNetChecker {
    public class DotNetChecker {

        /// <summary>
        /// Minimum builds per framework line; version30 and version20 only matter for 3.0.x and 2.x
        /// strings, since anything at or above version35 passes outright.
        /// </summary>
        static Version version20 = new Version(2, 0, 50727, 3053);
        static Version version30 = new Version(3, 0, 4506, 2123);
        static Version version35 = new Version(3, 5, 30729, 1);
        static Version version45 = new Version(4, 5, 50709);

        /// <summary>
        /// Returns an empty list when the NDP key is absent, which makes every Detect method return
        /// false.
        /// </summary>
        static IEnumerable<string> GetNetVersionsFromRegistry(string serverName) {
            List<string> resultList = new List<string>();

            RegistryKey baseKey = RegistryKey.OpenRemoteBaseKey(RegistryHive.LocalMachine, serverName);
            using(RegistryKey ndpKey = baseKey.OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP")) {
                if(ndpKey != null) {
                    foreach(var versionKeyName in ndpKey.GetSubKeyNames()) {
                        // Only subkeys whose names start with "v" are treated as version entries;
                        // other children are ignored.
                        if(versionKeyName.StartsWith("v")) {
                            // A failure on one key, including a non-string Version value failing
                            // the cast, is traced and the loop moves on to the next key.
                            try {
                                using(RegistryKey versionKey = ndpKey.OpenSubKey(versionKeyName)) {
                                    string version = (string)versionKey.GetValue("Version", string.Empty);
                                    if(!string.IsNullOrEmpty(version)) {

                                        resultList.Add(version);

                                    } else {
                                        // When the key has no Version value of its own, the number
                                        // is read from its "Full" child instead; if that child is
                                        // missing, nothing is added for this key.
                                        using(RegistryKey subKey = versionKey.OpenSubKey("Full")) {
                                            if(subKey != null) {

                                                version = (string)subKey.GetValue("Version", string.Empty);
                                                if(!string.IsNullOrEmpty(version)) {

                                                    resultList.Add(version);

                                                }
                                            }
                                        }
                                    }
                                }
                            } catch(Exception exceptionReadKey) {
                                Trace.TraceError("Can't read Registry key " + versionKeyName + ": " + exceptionReadKey.ToString());
                            }
                        }
                    }
                }
            }

            return resultList;
        }

        /// <summary>
        /// True if any listed version passes the per-line thresholds; the loop stops at the first
        /// match.
        /// </summary>
        public static bool DetectDotNetViaRegistry(string serverName) {
            bool isDotNetDetected = false;

            var versionsList = GetNetVersionsFromRegistry(serverName);
            foreach(var version in versionsList) {
                if(IsVersionDetected(version)) {
                    isDotNetDetected = true;
                    break;
                }
            }

            return isDotNetDetected;
        }

        /// <summary>
        /// Same scan with the single threshold version35, so any 4.x entry also passes.
        /// </summary>
        public static bool DetectDotNet35ViaRegistry(string serverName) {
            bool isDotNetDetected = false;

            var versionsList = GetNetVersionsFromRegistry(serverName);
            foreach(var version in versionsList) {
                if(IsVersionDetected(version, version35)) {
                    isDotNetDetected = true;
                    break;
                }
            }

            return isDotNetDetected;
        }

        /// <summary>
        /// Example: "4.5.51209" passes against 4.5.50709, while "4.0.30319" does not.
        /// </summary>
        public static bool DetectDotNet45ViaRegistry(string serverName) {
            bool isDotNetDetected = false;

            var versionsList = GetNetVersionsFromRegistry(serverName);
            foreach(var version in versionsList) {
                if(IsVersionDetected(version, version45)) {
                    isDotNetDetected = true;
                    break;
                }
            }

            return isDotNetDetected;
        }


        /// <summary>
        /// Example: "3.0.4506.2152" fails the first test but passes the 3.0 branch; "2.0.50727.42"
        /// fails every branch because its revision is below version20's 3053. Empty or null strings
        /// return false without parsing.
        /// </summary>
        static bool IsVersionDetected(string versionString) {
            Version version = null;
            bool isDetected = false;

            if(!string.IsNullOrEmpty(versionString)) {
                try {
                    version = new Version(versionString);
                    if(version >= version35) {

                        isDetected = true;

                    } else if(version.Major == 3 && version.Minor == 0 && version >= version30) {

                        isDetected = true;

                    } else if(version.Major == 2 && version >= version20) {

                        isDetected = true;

                    }

                } catch(Exception exceptionConvertVersion) {
                    // new Version throws on malformed text such as a lone major number; the string
                    // is logged and counts as not detected.
                    Trace.TraceError("Can't convert string " + versionString + " to version: " + exceptionConvertVersion.ToString());
                }

            }

            return isDetected;
        }

        /// <summary>
        /// A string with fewer parts compares lower than one with the same leading numbers and more
        /// parts, so "4.5" fails against version45 (4.5.50709).
        /// </summary>
        static bool IsVersionDetected(string versionString, Version requiredVersion) {
            bool isDetected = false;

            if(!string.IsNullOrEmpty(versionString)) {
                try {
                    if(new Version(versionString) >= requiredVersion) {

                        isDetected = true;

                    }
                } catch(Exception exceptionConvertVersion) {
                    Trace.TraceError("Can't convert string " + versionString + " to version: " + exceptionConvertVersion.ToString());
                }

            }

            return isDetected;
        }
    }
}

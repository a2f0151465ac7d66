using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Permissions;

using Ellavan.Registry;
using PrivaLio;

namespace SCMLib
{
    /// <summary>
    /// Shared helpers of the library: paths, string escaping and formatting, copies, versions.
    /// </summary>
    public static class Funcs
    {
        public static string Combine(string s1, params string[] ss)
        {
            return Funcs.Combine(Path.DirectorySeparatorChar, s1, ss);
        }

        public static string Combine(char separator, string s1, string s2)
        {
            if (String.IsNullOrEmpty(s1))
                return s2;
            if (String.IsNullOrEmpty(s2))
                return s1;
            return s1.TrimEnd(separator) + separator + s2.TrimStart(separator);
        }

        public static string Combine(char separator, string s1, params string[] ss)
        {
            if (ss == null)
                throw new ArgumentNullException("ss");

            string result = s1;
            foreach (string s2 in ss)
                result = Funcs.Combine(separator, result, s2);
            return result;
        }

        public static string RemoveTrailingSlash(string s)
        {
            return RemoveTrailingSlash(s, '\\');
        }

        public static string RemoveTrailingSlash(string s, char separator)
        {
            return s != null ? s.TrimEnd(separator) : null;
        }

        /// <summary>
        /// The text without the NUL characters and white space around it; null stays null.
        /// </summary>
        public static string TrimEmptyChars(string s)
        {
            return s == null ? null : s.Trim('\0', ' ', '\t', '\r', '\n');
        }

        public static T DeepCopy<T>(T obj)
        {
            if ((object)obj == null)
                return default(T);

            using (MemoryStream memoryStream = new MemoryStream())
            {
                BinaryFormatter binaryFormatter = new BinaryFormatter
                {
                    AssemblyFormat = System.Runtime.Serialization.Formatters.FormatterAssemblyStyle.Simple,
                    TypeFormat = System.Runtime.Serialization.Formatters.FormatterTypeStyle.XsdString
                };
                binaryFormatter.Serialize(memoryStream, obj);
                memoryStream.Position = 0;
                return (T)binaryFormatter.Deserialize(memoryStream);
            }
        }

        public static FileVersionInfo FileVersion
        {
            [SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.UnmanagedCode)]
            get { return FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location); }
        }

        public static Version GetVersion()
        {
            return Assembly.GetExecutingAssembly().GetName().Version;
        }

        /// <summary>
        /// The folder this library was loaded from.
        /// </summary>
        public static string GetSCMLibDirectory()
        {
            return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        }

        /// <summary>
        /// The folder of the running program.
        /// </summary>
        public static string GetProcessDirectory()
        {
            using (Process currentProcess = Process.GetCurrentProcess())
                return Path.GetDirectoryName(currentProcess.MainModule.FileName);
        }

        public static void CreateDirectory(string path)
        {
            if (Directory.Exists(path))
                return;

            string parent = Directory.GetParent(path).FullName;
            if (!Directory.Exists(parent))
                Funcs.CreateDirectory(parent);
            Directory.CreateDirectory(path);
        }

        public static void CopyDirectory(string source, string destination)
        {
            string sd = Funcs.Combine(destination, new DirectoryInfo(source).Name);
            if (!Directory.Exists(sd))
                Directory.CreateDirectory(sd);

            foreach (string file in Directory.GetFiles(source))
                File.Copy(file, Funcs.Combine(sd, Path.GetFileName(file)), true);

            foreach (string subDirectory in Directory.GetDirectories(source))
                Funcs.CopyDirectory(subDirectory, sd);
        }

        public static void CopyDirectoryContent(string source, string destination)
        {
            foreach (string file in Directory.GetFiles(source))
                File.Copy(file, Funcs.Combine(destination, Path.GetFileName(file)), true);

            foreach (string subDirectory in Directory.GetDirectories(source))
                Funcs.CopyDirectory(subDirectory, destination);
        }

        /// <summary>
        /// The platform (version as major and minor digits, address width) of a server; the local
        /// machine's when isLocal is set.
        /// </summary>
        public static PlatformInfo GetPlatformInfo(string serverName, bool isLocal)
        {
            return PlatformInfo.GetComputerPlatforom(isLocal ? null : serverName);
        }

        /// <summary>
        /// The operating system version of a server (the local machine's for a null name), from its
        /// platform info: 61 gives 6.1.
        /// </summary>
        public static Version GetOsVersion(string serverName)
        {
            if (string.IsNullOrEmpty(serverName))
                return Environment.OSVersion.Version;

            int version = GetPlatformInfo(serverName, false).Version;
            return new Version(version / 10, version % 10);
        }

        public static string UnescapeString(string str)
        {
            return string.IsNullOrEmpty(str) ? str : AD_Utils.UnescapeString(str);
        }

        public static string EscapeString(string str)
        {
            return Funcs.EscapeString(str, true);
        }

        public static string EscapeString(string str, bool escapeSlash)
        {
            return string.IsNullOrEmpty(str) ? str : AD_Utils.EscapeString(str, escapeSlash);
        }

        /// <summary>
        /// True when value has any of the given flag bits.
        /// </summary>
        public static bool HasAnyOfFlags<T>(T value, params T[] flags)
        {
            if (flags == null)
                throw new ArgumentNullException("flags");

            ulong bitsToCheck = 0;
            foreach (T flag in flags)
                bitsToCheck |= Convert.ToUInt64(flag, CultureInfo.InvariantCulture);

            return (Convert.ToUInt64(value, CultureInfo.InvariantCulture) & bitsToCheck) != 0;
        }

        public static string Formatter(this string format, params object[] arg)
        {
            return CultureFormatter(CultureInfo.InvariantCulture, format, arg);
        }

        public static string CultureFormatter(IFormatProvider formatProvider, string format, params object[] arg)
        {
            return string.Format(formatProvider, format, arg);
        }

        public static string CurrentCultureFormatter(string format, params object[] arg)
        {
            return CultureFormatter(CultureInfo.CurrentCulture, format, arg);
        }
    }
}

using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.DirectoryServices.ActiveDirectory;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Win32;

namespace PrivaLio
{
    /// <summary>
    /// Helpers shared by the products: escaping and encoding of stored values, wildcard matching,
    /// domain and account lookups, change-file names.
    /// </summary>
    public static class AD_Utils
    {
        private const string ProductKeyBase = @"SOFTWARE\Ellavan\";
        private const string FullVersionValue = "IsFullVersion";
        private const string FileNameFormat = "yyyy_MM_dd_HH_mm_ss";
        private const string PasswordChars = "ABCDEFGHJKLMNPQRSTUVWXYZabcdefghijkmnopqrstuvwxyz23456789!#$%&*+-=?@";

        #region Stored values

        /// <summary>
        /// Escapes the characters that would break a line or a field of the product's dump files:
        /// '%', CR, LF and TAB always, and with escapeDelimiters also ';', '=', '(' and ')'. Each
        /// becomes '%' and its two hex digits.
        /// </summary>
        public static string EscapeString(string value, bool escapeDelimiters)
        {
            if (string.IsNullOrEmpty(value))
                return value;
            StringBuilder sb = new StringBuilder(value.Length);
            foreach (char c in value)
            {
                bool escape = c == '%' || c == '\r' || c == '\n' || c == '\t'
                    || (escapeDelimiters && (c == ';' || c == '=' || c == '(' || c == ')'));
                if (escape)
                    sb.Append('%').Append(((int)c).ToString("X2", CultureInfo.InvariantCulture));
                else
                    sb.Append(c);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Puts a backslash before each character of value that is one of charsToEscape (as in a
        /// WMI object path: EscapeString(name, "\\\"")).
        /// </summary>
        public static string EscapeString(string value, string charsToEscape)
        {
            if (string.IsNullOrEmpty(value) || string.IsNullOrEmpty(charsToEscape))
                return value;
            StringBuilder sb = new StringBuilder(value.Length);
            foreach (char c in value)
            {
                if (charsToEscape.IndexOf(c) >= 0)
                    sb.Append('\\');
                sb.Append(c);
            }
            return sb.ToString();
        }

        public static string EscapeString(string value)
        {
            return EscapeString(value, true);
        }

        /// <summary>
        /// Turns every '%' followed by two hex digits back into its character; anything else stays.
        /// </summary>
        public static string UnescapeString(string value)
        {
            if (string.IsNullOrEmpty(value) || value.IndexOf('%') < 0)
                return value;
            StringBuilder sb = new StringBuilder(value.Length);
            for (int i = 0; i < value.Length; i++)
            {
                int code;
                if (value[i] == '%' && i + 2 < value.Length
                    && int.TryParse(value.Substring(i + 1, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out code))
                {
                    sb.Append((char)code);
                    i += 2;
                }
                else
                {
                    sb.Append(value[i]);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Encodes a value kept in the registry (a password, a date) so that it is not stored as
        /// plain text: the UTF-8 bytes, each XORed with its position, in Base64.
        /// </summary>
        public static string EncodeString(string value)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(value ?? string.Empty);
            for (int i = 0; i < bytes.Length; i++)
                bytes[i] ^= (byte)(0x5A + i);
            return Convert.ToBase64String(bytes);
        }

        public static string DecodeString(string value)
        {
            byte[] bytes = Convert.FromBase64String(value ?? string.Empty);
            for (int i = 0; i < bytes.Length; i++)
                bytes[i] ^= (byte)(0x5A + i);
            return Encoding.UTF8.GetString(bytes);
        }

        public static string ByteToHec(byte[] bytes)
        {
            StringBuilder sb = new StringBuilder(bytes.Length * 2);
            foreach (byte b in bytes)
                sb.Append(b.ToString("x2", CultureInfo.InvariantCulture));
            return sb.ToString();
        }

        /// <summary>
        /// The bytes of the GUID written in text as an LDAP filter octet string ("\xx\xx...").
        /// </summary>
        public static string Guid2OctetString(string guid)
        {
            StringBuilder sb = new StringBuilder(48);
            foreach (byte b in new Guid(guid).ToByteArray())
                sb.Append('\\').Append(b.ToString("x2", CultureInfo.InvariantCulture));
            return sb.ToString();
        }

        #endregion

        #region Wildcards

        /// <summary>
        /// Whether the whole value matches the pattern, '*' standing for any run of characters and
        /// '?' for one, ignoring case.
        /// </summary>
        public static bool IsInWildcards(string value, string pattern)
        {
            return IsInWildcards2(value, pattern, null, true);
        }

        /// <summary>
        /// As IsInWildcards; the text each '*' stood for is added to matches, in order.
        /// </summary>
        public static bool IsInWildcards2(string value, string pattern, List<string> matches, bool ignoreCase)
        {
            if (value == null || pattern == null)
                return false;
            StringBuilder regex = new StringBuilder("^");
            foreach (char c in pattern)
            {
                if (c == '*')
                    regex.Append("(.*)");
                else if (c == '?')
                    regex.Append('.');
                else
                    regex.Append(Regex.Escape(c.ToString()));
            }
            regex.Append('$');
            Match match = Regex.Match(value, regex.ToString(), (ignoreCase ? RegexOptions.IgnoreCase : RegexOptions.None) | RegexOptions.Singleline);
            if (!match.Success)
                return false;
            if (matches != null)
            {
                for (int i = 1; i < match.Groups.Count; i++)
                    matches.Add(match.Groups[i].Value);
            }
            return true;
        }

        #endregion

        #region Domain and accounts

        /// <summary>
        /// A domain controller of the domain and the domain's distinguished name; throws when the
        /// domain cannot be reached.
        /// </summary>
        public static void GetDomainParameters(string domainName, ref string domainController, ref string distinguishedName)
        {
            using (Domain domain = Domain.GetDomain(new DirectoryContext(DirectoryContextType.Domain, domainName)))
            {
                using (DomainController dc = domain.FindDomainController())
                {
                    domainController = dc.Name;
                }
                using (DirectoryEntry root = domain.GetDirectoryEntry())
                {
                    distinguishedName = root.Properties["distinguishedName"][0].ToString();
                }
            }
        }

        /// <summary>
        /// Adds the DNS names of the domain's controllers, as the given controller lists them in the
        /// directory, to list.
        /// </summary>
        /// <summary>
        /// The same into an untyped list (as the audit wizard keeps the controllers).
        /// </summary>
        public static void GetDCList_Reliable(string domainController, string distinguishedName, System.Collections.ArrayList list)
        {
            List<string> names = new List<string>();
            GetDCList_Reliable(domainController, distinguishedName, names);
            list.AddRange(names);
        }

        public static void GetDCList_Reliable(string domainController, string distinguishedName, List<string> list)
        {
            using (DirectoryEntry root = new DirectoryEntry("LDAP://" + domainController + "/" + distinguishedName))
            using (DirectorySearcher searcher = new DirectorySearcher(root, "(&(objectCategory=computer)(userAccountControl:1.2.840.113556.1.4.803:=8192))", new string[] { "dNSHostName" }))
            {
                foreach (SearchResult result in searcher.FindAll())
                {
                    if (result.Properties["dNSHostName"].Count > 0)
                        list.Add(result.Properties["dNSHostName"][0].ToString());
                }
            }
        }

        /// <summary>
        /// The NetBIOS name of the domain, from its crossRef in the configuration partition; empty
        /// when it cannot be found.
        /// </summary>
        public static string GetDomainNetBiosName(string domainName)
        {
            try
            {
                using (DirectoryEntry rootDse = new DirectoryEntry("LDAP://" + domainName + "/RootDSE"))
                {
                    string configuration = rootDse.Properties["configurationNamingContext"][0].ToString();
                    using (DirectoryEntry partitions = new DirectoryEntry("LDAP://" + domainName + "/CN=Partitions," + configuration))
                    using (DirectorySearcher searcher = new DirectorySearcher(partitions, "(&(objectCategory=crossRef)(dnsRoot=" + domainName + ")(nETBIOSName=*))", new string[] { "nETBIOSName" }))
                    {
                        SearchResult result = searcher.FindOne();
                        return result == null ? string.Empty : result.Properties["nETBIOSName"][0].ToString();
                    }
                }
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// The name of this computer, where the products detect what they report.
        /// </summary>
        public static string GetServer()
        {
            return Environment.MachineName;
        }

        public static string GetSidString(byte[] sid)
        {
            return new SecurityIdentifier(sid, 0).Value;
        }

        /// <summary>
        /// The SID of the group in the domain; empty when it cannot be resolved.
        /// </summary>
        public static string GetGroupSID(string domainName, string groupName)
        {
            try
            {
                return new NTAccount(domainName, groupName).Translate(typeof(SecurityIdentifier)).Value;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// "DOMAIN\name" of the account; empty when the SID cannot be resolved.
        /// </summary>
        public static string GetLogonNameFromSID(string sid)
        {
            string name = ResolveSID.SIDToAccountName(null, sid, true);
            return name == sid ? string.Empty : name;
        }

        /// <summary>
        /// "DOMAIN\COMPUTER" of a computer account, without the account's trailing '$'; empty
        /// when the SID cannot be resolved.
        /// </summary>
        public static string GetComputerNameFromSID(string sid)
        {
            return GetLogonNameFromSID(sid).TrimEnd('$');
        }

        /// <summary>
        /// One spelling of "domain\user": the domain upper case, the user lower case.
        /// </summary>
        public static string GetEllaVanCapitalizedUserName(string userName)
        {
            if (string.IsNullOrEmpty(userName))
                return userName;
            int slash = userName.IndexOf('\\');
            if (slash < 0)
                return userName.ToLowerInvariant();
            return userName.Substring(0, slash).ToUpperInvariant() + userName.Substring(slash).ToLowerInvariant();
        }

        /// <summary>
        /// A random password of the given length from letters, digits and signs.
        /// </summary>
        public static string GeneratePassword(int length)
        {
            byte[] random = new byte[length];
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(random);
            }
            StringBuilder sb = new StringBuilder(length);
            foreach (byte b in random)
                sb.Append(PasswordChars[b % PasswordChars.Length]);
            return sb.ToString();
        }

        public static bool IsValidEmail(string address)
        {
            return !string.IsNullOrEmpty(address)
                && Regex.IsMatch(address.Trim(), @"^[^@\s;,]+@[^@\s;,]+\.[^@\s;,]+$");
        }

        #endregion

        #region Product

        /// <summary>
        /// Whether the product is marked as the full (commercial) version in HKLM\SOFTWARE\Ellavan\product.
        /// </summary>
        public static bool IsFullVersion(string productReg)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(ProductKeyBase + productReg))
            {
                object value = key == null ? null : key.GetValue(FullVersionValue);
                return value != null && Convert.ToInt32(value, CultureInfo.InvariantCulture) != 0;
            }
        }

        public static void SaveVersion(string productReg, bool isFullVersion)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(ProductKeyBase + productReg))
            {
                key.SetValue(FullVersionValue, isFullVersion ? 1 : 0, RegistryValueKind.DWord);
            }
        }

        #endregion

        #region Files and memory

        /// <summary>
        /// The file name stem of a change or session file made at the given time.
        /// </summary>
        public static string ConstructFileName(DateTime time)
        {
            return time.ToString(FileNameFormat, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The time a name made by ConstructFileName stands for, the extension cut off;
        /// DateTime.MinValue when the name is no such name.
        /// </summary>
        public static DateTime ParseDateTime(string fileName, string extension)
        {
            string stem = Path.GetFileName(fileName);
            if (!string.IsNullOrEmpty(extension) && stem.EndsWith(extension, StringComparison.OrdinalIgnoreCase))
                stem = stem.Substring(0, stem.Length - extension.Length);
            if (stem.Length > FileNameFormat.Length)
                stem = stem.Substring(0, FileNameFormat.Length);
            DateTime time;
            if (DateTime.TryParseExact(stem, FileNameFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out time))
                return time;
            return DateTime.MinValue;
        }

        /// <summary>
        /// The non-empty lines of a text file, trimmed.
        /// </summary>
        public static List<string> LoadTxtToList(string path)
        {
            List<string> list = new List<string>();
            foreach (string line in File.ReadAllLines(path))
            {
                if (line.Trim().Length > 0)
                    list.Add(line.Trim());
            }
            return list;
        }

        /// <summary>
        /// The encoding of a text file from its byte order mark; the system's default without one.
        /// </summary>
        public static Encoding DetectEncoding(string path)
        {
            if (!File.Exists(path))
                return Encoding.Default;
            using (StreamReader reader = new StreamReader(path, Encoding.Default, true))
            {
                reader.Peek();
                return reader.CurrentEncoding;
            }
        }

        /// <summary>
        /// Counts a step of a long save; every limit steps the garbage collector is run.
        /// </summary>
        public static void Perform_GC(ref long counter, int limit)
        {
            counter++;
            if (counter % limit == 0)
                Perform_GC();
        }

        public static void Perform_GC()
        {
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        #endregion
    }
}

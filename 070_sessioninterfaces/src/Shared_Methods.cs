using System;
using System.Globalization;
using System.IO;
using System.Text;
using Microsoft.Win32;

namespace sessioninterfaces
{
    /// <summary>
    /// Helpers the providers share: their product codes and registry settings, their data
    /// folders, and managed-object names made safe for file names.
    /// A product keeps its settings under HKLM\SOFTWARE\Ellavan\&lt;product code&gt; (the
    /// install folder in Path, tracing in TraceLevel), the 32-bit view under Wow6432Node.
    /// </summary>
    public static class Shared_Methods
    {
        private const string ProductKeyBase = @"SOFTWARE\Ellavan\";
        private const string ProductKeyBase32 = @"SOFTWARE\Wow6432Node\Ellavan\";
        /// <summary>
        /// '%' itself and the characters Windows file names cannot hold; control characters too.
        /// </summary>
        private const string EscapedChars = "%\\/:*?\"<>|";

        /// <summary>
        /// The product code of a provider: its name without the "esp" prefix (espADCR gives
        /// ADCR).
        /// </summary>
        public static string GetProviderProductCode(eSessionProvider provider)
        {
            string name = provider.ToString();
            return name.StartsWith("esp", StringComparison.Ordinal) ? name.Substring(3) : name;
        }

        /// <summary>
        /// A value of the product's key as text, or null when the key or the value is missing.
        /// </summary>
        public static string GetProviderRegistryValue(string productCode, string valueName)
        {
            object value = ReadProductValue(productCode, valueName);
            return value == null ? null : Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The product's install folder (its Path value), or an empty string.
        /// </summary>
        public static string GetProviderRegistryPath(string productCode)
        {
            return GetProviderRegistryValue(productCode, "Path") ?? string.Empty;
        }

        /// <summary>
        /// A suite-wide variable: the value of that name in HKLM\SOFTWARE\Ellavan, or an empty
        /// string.
        /// </summary>
        public static string GetProviderVariable(eSessionProvider variable)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(ProductKeyBase))
            {
                object value = key == null ? null : key.GetValue(variable.ToString());
                return value == null ? string.Empty : Convert.ToString(value, CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// True when the provider's TraceLevel value is set and not zero.
        /// </summary>
        public static bool GetTraceLevelFromReg(eSessionProvider provider)
        {
            object value = ReadProductValue(GetProviderProductCode(provider), "TraceLevel");
            int level;
            return value != null && int.TryParse(Convert.ToString(value, CultureInfo.InvariantCulture), out level) && level != 0;
        }

        /// <summary>
        /// The provider's data folder of that name under the common application data folder:
        /// ...\Ellavan\&lt;product code&gt;\&lt;folder name&gt;.
        /// </summary>
        public static string GetDefaultDataFolder(eSessionProvider provider, string folderName)
        {
            return Path.Combine(Path.Combine(Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Ellavan"),
                GetProviderProductCode(provider)), folderName);
        }

        /// <summary>
        /// The size in bytes of all files in a folder and its subfolders.
        /// </summary>
        public static long FolderSize(string path)
        {
            long size = 0;
            foreach (string file in Directory.GetFiles(path, "*", SearchOption.AllDirectories))
                size += new FileInfo(file).Length;
            return size;
        }

        /// <summary>
        /// The name made safe for a file name: '%' and every character a Windows file name cannot hold
        /// become '%' and two hex digits ("a:b" gives "a%3Ab").
        /// </summary>
        public static string ConvertNormalToEncodedManObjName(this string name)
        {
            StringBuilder result = new StringBuilder(name.Length);
            foreach (char c in name)
            {
                if (c < ' ' || EscapedChars.IndexOf(c) >= 0)
                    result.AppendFormat(CultureInfo.InvariantCulture, "%{0:X2}", (int)c);
                else
                    result.Append(c);
            }
            return result.ToString();
        }

        /// <summary>
        /// The name an encoded name stands for; text that is not an escape is kept as it is.
        /// </summary>
        public static string ConvertEncodedManObjNameToNormal(string encodedName)
        {
            StringBuilder result = new StringBuilder(encodedName.Length);
            for (int i = 0; i < encodedName.Length; i++)
            {
                int code;
                if (encodedName[i] == '%' && i + 2 < encodedName.Length
                    && int.TryParse(encodedName.Substring(i + 1, 2), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out code))
                {
                    result.Append((char)code);
                    i += 2;
                }
                else
                {
                    result.Append(encodedName[i]);
                }
            }
            return result.ToString();
        }

        private static object ReadProductValue(string productCode, string valueName)
        {
            foreach (string keyBase in new string[] { ProductKeyBase, ProductKeyBase32 })
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(keyBase + productCode))
                {
                    object value = key == null ? null : key.GetValue(valueName);
                    if (value != null)
                        return value;
                }
            }
            return null;
        }
    }
}

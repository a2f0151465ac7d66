/*
 * Reads a domain's DNS and NetBIOS names from its context and turns Active Directory path strings
 * into simpler forms. RemoveEscapedSymbols drops single backslashes but keeps a doubled backslash
 * as two. GetDnsDomainName joins the DC components of an LDAP path with dots.
 */
using System;
using System.Text;

namespace Ellavan.ALE.DomainModel.ActiveDirectory
{
    /// <summary>
    /// Расширения для работы с классами модели Active Directory.
    /// </summary>
    public static class ActiveDirectoryExtensions
    {
        /// <summary>
        /// Возвращает DNS имя домена.
        /// </summary>
        public static string GetDnsName(this IDomain domain)
        {
            return domain.Context.DomainName;
        }

        /// <summary>
        /// Возвращает NetBIOS имя домена.
        /// </summary>
        public static string GetNetbiosName(this IDomain domain)
        {
            return domain.Context.NetbiosDomainName;
        }

        /// <summary>
        /// Удаляет экранированные символы из заданного пути.
        /// </summary>
        public static string RemoveEscapedSymbols(this string path)
        {
            // A lone backslash is dropped. A pair is copied as both characters, and i++ skips the
            // second one so it is not read as a new escape. For example, "a\,b\\c" becomes
            // "a,b\\c", and a trailing single backslash disappears.
            const char separator = '\\';
            var builder = new StringBuilder();
            for (var i = 0; i < path.Length; i++)
            {
                var c = path[i];
                if (c == separator)
                {
                    if (i + 1 < path.Length && path[i + 1] == separator)
                    {
                        builder.Append(separator);
                        builder.Append(separator);
                        i++;
                    }
                }
                else
                {
                    builder.Append(c);
                }
            }

            return builder.ToString();
        }

        /// <summary>
        /// Получает DNS-имя домена из LDAP пути.
        /// </summary>
        public static string GetDnsDomainName(this string adPath)
        {
            // The search ignores case. With no DC= at all, the method throws ArgumentException
            // rather than return a partial name.
            var firstDcIndex = adPath.IndexOf("DC=", StringComparison.OrdinalIgnoreCase);
            if (firstDcIndex == -1)
            {
                throw new ArgumentException(
                    "Could not determine domain name from AD LDAP path because no DC specified");
            }

            var dcs = adPath.Substring(firstDcIndex).Split(new[] { "DC=", "\\,", "," }, StringSplitOptions.RemoveEmptyEntries);
            return string.Join(".", dcs);
        }
    }
}

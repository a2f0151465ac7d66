/*
 * Helpers used across the library: one finds an assembly attribute, one builds the machine's fully
 * qualified host name, one disposes a batch of objects while collecting failures, two convert
 * between string and SecureString, and one unescapes stored values.
 */
using System;
using System.Net.NetworkInformation;
using System.Net;
using System.Reflection;
using System.Security;
using System.Runtime.InteropServices;
using PrivaLio;
using System.Collections.Generic;

namespace Ellavan.Vma.Common
{
    /// <summary>
    /// Предоставляет вспомогательные функции, чтобы получить атрибуты сборки и т.п.
    /// </summary>
    public static class Utils
    {
        /// <summary>
        /// Возвращает значение выбранного типа атрибута сборки
        /// </summary>
        /// <typeparam name="T">Тип атрибута для получения сборки</typeparam>
        /// <param name="assembly">Сборка, из которой следует получить атрибут</param>
        /// <returns>Тип атрибута для получения сборки</returns>
        public static T GetAssemblyAttribute<T>(Assembly assembly) where T : Attribute
        {
            T ret = null;
            if (assembly != null)
            {
                // Returns the first matching attribute. It returns null when the assembly is null
                // or carries no attribute of that type.
                object[] attribArr = assembly.GetCustomAttributes(typeof(T), true);
                if (attribArr.Length > 0) ret = (T)attribArr[0];
            }
            return ret;
        }

        internal static string GetFqdn()
        {
            string domainName = IPGlobalProperties.GetIPGlobalProperties().DomainName;
            string hostName = Dns.GetHostName();

            // An empty domain name always matches EndsWith, so the host name is returned
            // unchanged. For example, "web1" with domain "corp.local" becomes "web1.corp.local".
            if (!hostName.EndsWith(domainName))
            {
                hostName = hostName + "." + domainName;
            }

            return hostName;
        }

        /// <summary>
        /// Disposes every item, skipping nulls, and throws one AggregateException with all failures
        /// at the end. An OperationCanceledException is rethrown at once, which stops the remaining
        /// disposals and discards the failures collected so far.
        /// </summary>
        internal static void DisposeAll(IEnumerable<IDisposable> disposables)
        {
            IList<Exception> exceptions = new List<Exception>();
            foreach (var disposable in disposables)
            {
                try
                {
                    disposable?.Dispose();
                }
                catch (OperationCanceledException)
                {
                    throw;
                }
                catch (Exception exception)
                {
                    exceptions.Add(exception);
                }
            }
            if (exceptions.Count > 0) throw new AggregateException(exceptions);
        }

        public static string Convert(SecureString secureString)
        {
            IntPtr valuePointer = IntPtr.Zero;
            try
            {
                // The unmanaged copy is zeroed and freed in finally even if reading it fails. The
                // returned managed string remains in memory as an ordinary string.
                valuePointer = Marshal.SecureStringToGlobalAllocUnicode(secureString);
                return Marshal.PtrToStringUni(valuePointer);
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode(valuePointer);
            }
        }

        public static SecureString Convert(string text)
        {
            SecureString secureString = new SecureString();
            // A null text throws here. The caller owns the returned SecureString and must dispose
            // it.
            foreach (char c in text) { secureString.AppendChar(c); }
            return secureString;
        }

        public static string UnescapeValue(string value)
        {
            // Null or empty values are returned as is. Otherwise AD_Utils.UnescapeString runs
            // first, and Uri.UnescapeDataString then decodes the %XX sequences left in its result.
            return (string.IsNullOrEmpty(value)) ? value : Uri.UnescapeDataString(AD_Utils.UnescapeString(value));
        }
    }
}

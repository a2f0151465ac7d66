using System.Collections.Generic;
using System.Management;
using System.Net;

namespace SCMLib.UsageStatistics
{
    internal static partial class WMIHelper
    {
        /// <summary>
        /// The property of the first instance of the class on the server; default when the
        /// namespace cannot be reached or the value is missing.
        /// </summary>
        public static T GetWMIProprty<T>(string serverName, NetworkCredential credential, string @namespace, string className, string propertyName, bool isLocalHost)
        {
            return GetWMIProprty<T>(CreateConnectedManagementScope(serverName, credential, @namespace, isLocalHost), className, propertyName);
        }

        public static T GetWMIProprty<T>(ManagementScope scope, string className, string propertyName)
        {
            return scope == null ? default(T) : GetWMIProprtyInternal<T>(scope, className, propertyName);
        }

        /// <summary>
        /// The property of every instance of the class on the server; empty when the namespace
        /// cannot be reached.
        /// </summary>
        public static ICollection<T> GetWMIProprties<T>(string serverName, NetworkCredential credential, string @namespace, string className, string propertyName, bool isLocalHost)
        {
            return GetWMIProprties<T>(CreateConnectedManagementScope(serverName, credential, @namespace, isLocalHost), className, propertyName);
        }

        public static ICollection<T> GetWMIProprties<T>(ManagementScope scope, string className, string propertyName)
        {
            return scope == null ? new T[0] : GetWMIProprtiesInternal<T>(scope, className, propertyName);
        }
    }
}

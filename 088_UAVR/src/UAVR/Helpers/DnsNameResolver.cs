using System;
using System.Net;

namespace UAVR.Helpers
{
    public static class DnsNameResolver
    {
        /// <summary>
        /// True for an empty name, ".", "localhost", and this computer's NetBIOS or DNS name, short
        /// or fully qualified.
        /// </summary>
        public static bool IsLocalComputer(string machineName)
        {
            if (string.IsNullOrEmpty(machineName) || machineName == "." ||
                string.Equals(machineName, "localhost", StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            string shortName = machineName.Split('.')[0];
            return string.Equals(shortName, Environment.MachineName, StringComparison.OrdinalIgnoreCase) ||
                   string.Equals(shortName, Dns.GetHostName().Split('.')[0], StringComparison.OrdinalIgnoreCase);
        }
    }
}

/*
 * Builds the fully qualified name of the local machine from the host name and the IP domain name.
 * It falls back to Environment.MachineName when either lookup throws a network or socket error.
 */
using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace Ellavan.Spa.Common.Helpers
{
    public static class NetworkHelper
    {
        public static string GetCurrentComputerName()
        {
            try
            {
                string domainName = IPGlobalProperties.GetIPGlobalProperties().DomainName;
                string hostName = Dns.GetHostName();

                // Appends the domain only if the host name does not already contain it, so host
                // srv1 and domain corp.local give srv1.corp.local.
                return hostName.Contains(domainName) ? hostName : hostName + "." + domainName;
            }
            catch (NetworkInformationException)
            {
                return Environment.MachineName;
            }
            catch (SocketException)
            {
                return Environment.MachineName;
            }
        }
    }
}

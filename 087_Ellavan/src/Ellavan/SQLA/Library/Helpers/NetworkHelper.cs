/*
 * Gets this machine's name, qualified with the domain when the host name lacks it. For host "srv1"
 * and domain "example.local" it gives "srv1.example.local".
 */
using System;
using System.Net;
using System.Net.NetworkInformation;

namespace Ellavan.SQLA.Library.Helpers
{
  public static class NetworkHelper
  {
    public static string GetCurrentComputerName()
    {
      string domainName = (string) null;
      try
      {
        domainName = IPGlobalProperties.GetIPGlobalProperties().DomainName;
        string hostName = Dns.GetHostName();
        // An empty domain name counts as contained, so the bare host name is returned.
        string computerName = !hostName.Contains(domainName) ? hostName + "." + domainName : hostName;
        return computerName;
      }
      catch (NetworkInformationException ex)
      {
        // Only these two exception types fall back to the plain machine name. Other exceptions
        // propagate.
        return Environment.MachineName;
      }
      catch (System.Net.Sockets.SocketException ex)
      {
        return Environment.MachineName;
      }
    }
  }
}

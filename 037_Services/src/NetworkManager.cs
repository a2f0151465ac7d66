/*
 * Checks network reachability and resolves host names. For the local computer, it reports a
 * connection when an interface that has DNS settings is up. For a remote computer, it tries the
 * overload that takes an address on each known address and stops at the first success. Host
 * lookups go straight to Dns.
 */
using Ellavan.ALE.DomainModel.Network;
using Ellavan.ALE.Infrastructure.API.Logging;
using Ellavan.ALE.Services.Network;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using IPHostEntry = System.Net.IPHostEntry;

sealed partial class NetworkManager : INetworkManager
{
    public bool CheckConnection(Computer computer)
    {
        bool result;

        if (computer.IsLocal())
        {
            result = CheckConnection();
        }
        else
        {
            Logger.Debug("Check connection with computer " + computer.GetLogName() + " by IP-address");
            bool flag = false;
            // Addresses are tried in order. An empty address list leaves the result false.
            foreach (IPAddress current in computer.Addresses)
            {
                flag = CheckConnection(current);
                if (flag)
                {
                    break;
                }
            }

            Logger.Debug(string.Format("Connection with computer {0} is {1}", computer.GetLogName(), flag));
            result = flag;
        }

        return result;
    }

    public bool CheckConnection()
    {
        Logger.Debug("Check local connection");
        bool result = false;
        try
        {
            NetworkInterface[] allNetworkInterfaces = NetworkInterface.GetAllNetworkInterfaces();
            NetworkInterface[] array = allNetworkInterfaces;
            int i = 0;
            while (i < array.Length)
            {
                NetworkInterface networkInterface = array[i];
                var IPProperties = networkInterface.GetIPProperties();
                // An interface counts only if it has a DNS suffix or DNS servers and is also up.
                // An interface with DNS settings that is down is skipped.
                if (!string.IsNullOrEmpty(IPProperties.DnsSuffix) ||
                    IPProperties.DnsAddresses.Any())
                {
                    if (networkInterface.OperationalStatus == OperationalStatus.Up)
                    {
                        result = true;
                        break;
                    }
                }
                checked { i++; }
            }
        }
        catch (NetworkInformationException ex)
        {
            Logger.Warning("Cannot check network connection Error: " + ex.Message);
            Logger.Debug(ex.Message.ToString());
        }

        Logger.Debug("Local connection  with computer is " + (result ? "up" : "down"));
        return result;
    }

    public IPHostEntry GetHostEntry(string hostName)
    {
        Logger.Debug("Resolve " + hostName + " to IP Address");
        // Dns.GetHostEntry throws for a name it cannot resolve, and that exception is not caught
        // here.
        return Dns.GetHostEntry(hostName);
    }

    public string GetHostName() => Dns.GetHostName();
}

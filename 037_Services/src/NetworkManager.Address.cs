using System.Net;
using System.Net.NetworkInformation;
using Ellavan.ALE.Infrastructure.API.Logging;

sealed partial class NetworkManager
{
    /// <summary>
    /// An address is reachable when it answers an echo request within a second.
    /// </summary>
    public bool CheckConnection(IPAddress ipAddress)
    {
        try
        {
            using (var ping = new Ping())
                return ping.Send(ipAddress, 1000).Status == IPStatus.Success;
        }
        catch (PingException ex)
        {
            Logger.Debug("Cannot ping " + ipAddress + ": " + ex.Message);
            return false;
        }
    }
}

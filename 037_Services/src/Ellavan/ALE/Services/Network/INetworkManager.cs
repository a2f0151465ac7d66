/*
 * Resolves host names and checks connectivity to an IP address, a Computer, or with no target
 * given.
 */
using System.Net;
using Ellavan.ALE.DomainModel.Network;

namespace Ellavan.ALE.Services.Network
{
    public interface INetworkManager
    {
        IPHostEntry GetHostEntry(string hostNameOrAddress);
        string GetHostName();
        bool CheckConnection(IPAddress ipAddress);
        bool CheckConnection(Computer computer);
        bool CheckConnection();
    }
}

/*
 * Service contract an agent calls to announce its ID and TCP port to the server; the one-way call
 * returns no reply.
 */
namespace Ellavan.UAVR.Server.Interfaces;

using System.ServiceModel;
using System.Net.Security;

[ServiceContract(
    Name = "UAVRServer",
    Namespace = "urn:Ellavan/UAVRServer/2022/01",
    ProtectionLevel = ProtectionLevel.None)]
public interface IUAVRServer
{
    [OperationContract(Name = "Connect", IsOneWay = true)]
    void Connect(string agentID, int agentTcpPort);
}

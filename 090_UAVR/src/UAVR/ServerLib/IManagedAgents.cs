/*
 * Service contract for managed agents. GetAgentCollection returns status records for a named
 * managed object, and UpdateConfiguration takes no arguments and returns nothing.
 */
namespace UAVR.ServerLib;

using System.Collections.Generic;
using System.Net.Security;
using System.ServiceModel;
using global::Ellavan.UAVR.Server.Interfaces.AgentStatuses;

[ServiceContract(
    Name = "ManagedAgents",
    Namespace = "urn:Ellavan/UAVRServer/2022/01",
    ProtectionLevel = ProtectionLevel.None)]
public interface IManagedAgents
{
    [OperationContract(Name = "GetAgentCollection")]
    IEnumerable<AgentStatusDto> GetAgentCollection(string managedObjectName);

    [OperationContract(Name = "UpdateConfiguration")]
    void UpdateConfiguration();
}

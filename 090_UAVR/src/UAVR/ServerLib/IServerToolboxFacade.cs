/*
 * One-way remoting calls that retry installation or force-remove an agent, identified by managed
 * object name and ID.
 */
namespace UAVR.ServerLib;

using System.Runtime.Remoting.Messaging;

public interface IServerToolboxFacade
{
    [OneWay]
    void RetryInstallation(string managedObjectName, string uniqID);

    [OneWay]
    void ForceRemoveAgent(string managedObjectName, string uniqID);
}

/*
 * Carries one agent's identifier, computer name and status as a serializable record; the
 * constructor fixes those three values, and only IsDuplicated can be set afterwards.
 */
namespace Ellavan.UAVR.Server.Interfaces.AgentStatuses;

using System;
using System.Xml.Serialization;
using global::UAVR.AgentStatuses;

[Serializable]
public class AgentStatusDto
{
    public readonly string ComputerName;

    [XmlElement(ElementName = "UniqID")]
    public readonly string UniqId;

    public readonly Status Status;
    public bool IsDuplicated;

    public AgentStatusDto(string uniqId, string computerName, Status status)
    {
        this.UniqId = uniqId;
        this.ComputerName = computerName;
        this.Status = status;
    }
}

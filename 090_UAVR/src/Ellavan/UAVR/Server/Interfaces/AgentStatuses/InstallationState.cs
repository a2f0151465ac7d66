/*
 * Holds serializable snapshots of an agent's install operation, its connection history and a
 * computer's identity, each with a multi-line ToString for readable output. AgentState embeds an
 * InstallationState and checks its operation type to tell whether the recorded operation is an
 * uninstall. ComputerState counts as identified once it has a non-empty UniqId.
 */
namespace Ellavan.UAVR.Server.Interfaces.AgentStatuses;

using System;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using global::UAVR.AgentStatuses;

[Serializable]
public class InstallationState
{
    /// <summary>
    /// A null time adds no line to ToString.
    /// </summary>
    public DateTime? CompleteTime { get; set; }

    public DateTime? StartTime { get; set; }

    public InstallationOperationType Type { get; set; }

    public InstallationStatus Status { get; set; }

    public string[] Messages { get; set; }

    public override string ToString()
    {
        var stringBuilder = new StringBuilder();

        stringBuilder.AppendLine($"Operation Type: '{Type}'");
        stringBuilder.AppendLine($"Operation Status: '{Status} '");

        if (this.StartTime != null)
        {
            stringBuilder.AppendLine($"Start tiem: '{this.StartTime}'");
        }

        if (this.CompleteTime != null)
        {
            stringBuilder.AppendLine($"Complete tiem: '{this.CompleteTime}'");
        }

        // A null or empty Messages array adds no header, so the output ends after the status or
        // time lines.
        if (this.Messages != null && this.Messages.Any())
        {
            stringBuilder.AppendLine("Installation messages:");
            foreach (var msg in this.Messages)
            {
                stringBuilder.AppendLine($"\t '{msg}'");
            }
        }

        return stringBuilder.ToString();
    }
}

[Serializable]
public class AgentState
{
    /// <summary>
    /// Serialized under the element name UniqID rather than the property name.
    /// </summary>
    [XmlElement(ElementName = "UniqID")]
    public string UniqId { get; set; }

    public string ComputerName { get; set; }

    public string CurrentOwner { get; set; }

    public DateTime? LastConnectionTime { get; set; }
    public DateTime? LastConfigurationUpdateTime { get; set; }
    public DateTime? LastSessionDownloadTime { get; set; }

    public InstallationState InstallationState { get; set; }

    public override string ToString()
    {
        var stringBuilder = new StringBuilder();

        // Each value falls back to the literal text Null when missing, so all four lines always
        // appear, unlike InstallationState, which drops absent lines. The embedded
        // InstallationState is not printed.
        stringBuilder.AppendLine($"CurrentOwner:'{(!string.IsNullOrEmpty(this.CurrentOwner) ? this.CurrentOwner : "Null")}'");
        stringBuilder.AppendLine($"LastConnectionTime:'{(this.LastConnectionTime.HasValue ? this.LastConnectionTime.Value.ToString() : "Null")}'");
        stringBuilder.AppendLine($"LastConfigurationUpdateTime:'{(this.LastConfigurationUpdateTime.HasValue ? this.LastConfigurationUpdateTime.Value.ToString() : "Null")}'");
        stringBuilder.AppendLine($"LastSessionDownloadTime:'{(this.LastSessionDownloadTime.HasValue ? this.LastSessionDownloadTime.Value.ToString() : "Null")}'");

        return stringBuilder.ToString();
    }

    /// <summary>
    /// True for any UnInstall operation whatever its Status, including Pending, Failed or
    /// Completed; false when no InstallationState is recorded.
    /// </summary>
    public bool IsAboutToUninstall()
    {
        return this.InstallationState != null &&
               this.InstallationState.Type == InstallationOperationType.UnInstall;
    }
}

[Serializable]
public class ComputerState
{
    [XmlElement(ElementName = "UniqID")]
    public string UniqId { get; set; }

    public string InitialName { get; set; }
    public string ComputerSourceDescription { get; set; }

    /// <summary>
    /// Computed rather than stored: a null or empty UniqId means the computer is not identified.
    /// </summary>
    public bool IsIdentified => !string.IsNullOrEmpty(this.UniqId);
    public DateTime LastRefreshTime { get; set; }

    /// <summary>
    /// UniqId is not included in this output.
    /// </summary>
    public override string ToString()
    {
        var stringBuilder = new StringBuilder();
        stringBuilder.AppendLine($"LastRefreshTime:'{this.LastRefreshTime}'");
        stringBuilder.AppendLine($"InitialName:'{this.InitialName}'");
        stringBuilder.AppendLine($"ComputerSourceDescription:'{this.ComputerSourceDescription}'");
        return stringBuilder.ToString();
    }
}

using System;
using System.Globalization;
using Ellavan.AuditCore;

/// <summary>
/// Builds the UsageStatistics request nodes: one record node with the organization id and the
/// values as attributes, and one child node per counted name, role or origin type.
/// </summary>
internal sealed class StatisticsNodeBuilder : IAuditNodeBuilder
{
    public const string RequestNodeName = "UsageStatistics";

    public IACNode BuildNodeFromQuery(StatisticsCounters counters, Guid id)
    {
        var request = ACNodeFactory.CreateNode(RequestNodeName);
        var record = request.AddChild("Computers");
        record.SetAttribute("OrganizationId", id);
        foreach (var count in counters.GetCountsByName())
            AddCount(record, "OSVersion", count.Key ?? string.Empty, count.Value);
        foreach (var count in counters.GetCountsByRole())
            AddCount(record, "Role", count.Key.ToString(), count.Value);
        return request;
    }

    public IACNode BuildNodeFromSummary(StatisticsSnapshot snapshot, Guid id)
    {
        var request = ACNodeFactory.CreateNode(RequestNodeName);
        var record = request.AddChild("Investigations");
        record.SetAttribute("OrganizationId", id);
        record.SetAttribute("OSVersion", snapshot.GetTitle() ?? string.Empty);
        record.SetAttribute("Investigations", snapshot.GetPageCount());
        record.SetAttribute("Users", snapshot.GetErrorCount());
        record.SetAttribute("AverageDuration", snapshot.GetAverageLatency().ToString(CultureInfo.InvariantCulture));
        record.SetAttribute("AverageDaysRange", snapshot.GetMaxLatency().ToString(CultureInfo.InvariantCulture));
        foreach (var origin in snapshot.GetSeverityCounts())
        {
            foreach (var severity in origin.Value)
            {
                var node = AddCount(record, "Origin", origin.Key.ToString(), severity.Value);
                node.SetAttribute("Severity", severity.Key.ToString());
            }
        }

        foreach (var count in snapshot.GetRoleCounts())
            AddCount(record, "Role", count.Key.ToString(), count.Value);
        return request;
    }

    private static IACNode AddCount(IACNode record, string kind, string name, int count)
    {
        var node = record.AddChild(kind);
        node.SetAttribute("Name", name);
        node.SetAttribute("Count", count);
        return node;
    }
}

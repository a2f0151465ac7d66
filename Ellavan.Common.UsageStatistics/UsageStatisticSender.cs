using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Ellavan.AuditCore;
using Ellavan.Common.UsageStatistics.Aggregators;

namespace Ellavan.Common.UsageStatistics
{
    /// <summary>
    /// Sends usage-statistics request frames to the product's statistics store.
    /// </summary>
    public interface IUsageStatisticSender
    {
        void Send(IEnumerable<IACNode> frames);
    }

    /// <summary>
    /// A named column of counters: each item a key and its value.
    /// </summary>
    public class CounterColumn
    {
        public string Name { get; set; }

        public IEnumerable<KeyValuePair<string, object>> Items { get; set; }
    }

    // Names of the statistics sessions, tables, values and parameters the collectors report. Their texts
    // were not shipped, so each holds its own name.

    public static class Constants
    {
        public const string DataCollectingSession = "DataCollectingSession";
        public const string DataCollectingFlagsPhases = "DataCollectingFlagsPhases";
        public const string UsersPrefix = "Users:";
    }

    public static class NodeValues
    {
        public const string StoreRequest = "StoreRequest";
        public const string DataCollectionTime = "DataCollectionTime";
        public const string DataCollectorCounters = "DataCollectorCounters";
        public const string UpdateOmitsFolderCounter = "UpdateOmitsFolderCounter";
        public const string OmitsFolderNameForImageFiles = "OmitsFolderNameForImageFiles";
        public const string OmitsFolderNameForKnownFolders = "OmitsFolderNameForKnownFolders";
        public const string OmitsFolderNameForProcesses = "OmitsFolderNameForProcesses";
        public const string OmitsFolderNameForContentFiles = "OmitsFolderNameForContentFiles";
        public const string OmitsFolderNameForAdditionalContentFiles = "OmitsFolderNameForAdditionalContentFiles";
        public const string OmitsFolderNameForFileServerSystemFiles = "OmitsFolderNameForFileServerSystemFiles";
        public const string OmitsFolderNameForAdditionalFileServerSystemFiles = "OmitsFolderNameForAdditionalFileServerSystemFiles";
        public const string OmitsFolderNameForExchangeSystemArea = "OmitsFolderNameForExchangeSystemArea";
    }

    public static class NodeParams
    {
        public const string Session = "Session";
        public const string MonitoringPlanId = "MonitoringPlanId";
        public const string Name = "Name";
        public const string Value = "Value";
        public const string Hash = "Hash";
        public const string Folder = "Folder";
    }

    public static class CounterExtensions
    {
        /// <summary>
        /// The counters with their values as objects, as a column holds them.
        /// </summary>
        public static IEnumerable<KeyValuePair<string, object>> RecastToCounters<T>(this IEnumerable<KeyValuePair<string, T>> counters)
        {
            return counters.Select(c => new KeyValuePair<string, object>(c.Key, c.Value));
        }
    }

    /// <summary>
    /// Builds the store-request frames of the statistics: a node named after the table, with the
    /// session, the plan and the values as attributes or child nodes.
    /// </summary>
    public static class UsageStatisticSender
    {
        public static IACNode FormatStoreRequestFrame(string table, string session, string monitoringPlanId, IEnumerable<KeyValuePair<string, string>> parameters)
        {
            IACNode frame = ACNodeFactory.CreateNode(table);
            frame.SetType(NodeValues.StoreRequest);
            frame.SetAttribute(NodeParams.Session, session);
            if (monitoringPlanId != null)
                frame.SetAttribute(NodeParams.MonitoringPlanId, monitoringPlanId);
            foreach (var parameter in parameters)
                frame.SetAttribute(parameter.Key, parameter.Value ?? string.Empty);
            return frame;
        }

        /// <summary>
        /// One frame per duration counter: its name, count and average duration.
        /// </summary>
        public static IEnumerable<IACNode> FormatDataCollectionTimeStoreRequestFrames(string session, string monitoringPlanId, IEnumerable<KeyValuePair<string, AverageDurationCounter>> counters)
        {
            foreach (var counter in counters)
            {
                yield return FormatStoreRequestFrame(NodeValues.DataCollectionTime, session, monitoringPlanId, new[]
                {
                    new KeyValuePair<string, string>(NodeParams.Name, counter.Key),
                    new KeyValuePair<string, string>("Count", counter.Value.Count.ToString(CultureInfo.InvariantCulture)),
                    new KeyValuePair<string, string>("AverageSeconds", counter.Value.Average.TotalSeconds.ToString(CultureInfo.InvariantCulture))
                });
            }
        }

        /// <summary>
        /// One frame holding each column as a child node, each counter of it as a child of that.
        /// </summary>
        public static IACNode FormatDataCollectorCountersStoreRequestFrame(string session, string monitoringPlanId, CounterColumn[] columns)
        {
            IACNode frame = FormatStoreRequestFrame(NodeValues.DataCollectorCounters, session, monitoringPlanId, new KeyValuePair<string, string>[0]);
            foreach (var column in columns)
            {
                IACNode columnNode = ACNodeFactory.CreateNode(column.Name);
                foreach (var item in column.Items)
                {
                    IACNode itemNode = ACNodeFactory.CreateNode(Guid.NewGuid().ToString());
                    itemNode.SetAttribute(NodeParams.Name, item.Key);
                    itemNode.SetAttribute(NodeParams.Value, Convert.ToString(item.Value, CultureInfo.InvariantCulture));
                    columnNode.AddChild(itemNode);
                    itemNode.Dispose();
                }
                frame.AddChild(columnNode);
                columnNode.Dispose();
            }
            return frame;
        }
    }
}

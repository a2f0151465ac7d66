using System;

namespace Ellavan.ADA.Common
{
    /// <summary>What a collection run covers.</summary>
    public enum DataCollectionType
    {
        All,
        Domain,
        Exchange,
        GroupPolicy
    }

    /// <summary>The arguments every analyzer run is started with.</summary>
    public class AnalyzerArguments
    {
        public Guid ContainerId { get; set; }

        public Guid AuditSystemId { get; set; }

        public Guid ScopeItemId { get; set; }

        public string ScopeItemName { get; set; }

        public DataCollectionType DataCollectionType { get; set; }

        public string ErrorFileName { get; set; }

        public bool IncrementalUpdateRequired { get; set; }
    }

    /// <summary>The agent's arguments: an analyzer run, or the audit wizard, or agent removal.</summary>
    public class AdArguments : AnalyzerArguments
    {
        public bool IsAuditMode { get; set; }

        public bool IsRemoveServiceMode { get; set; }
    }
}

namespace Ellavan.Vma.Common.UsageStatistics
{
    // Names of the usage-statistics records, columns, counters, item kinds and system values the
    // collector reports. Their texts were not shipped, so each holds its own name.

    public static class RecordString
    {
        public const string EventLogCollectionProcess = "EventLogCollectionProcess";
        public const string ItemsInfoRecord = "ItemsInfoRecord";
        public const string ItemsInfoRecordKind = "ItemsInfoRecordKind";
        public const string OperationDetailsRecordKind = "OperationDetailsRecordKind";
        public const string SnapshotsCollectionProcess = "SnapshotsCollectionProcess";
        public const string SoftwareEnvironment = "SoftwareEnvironment";
    }

    public static class AdditionalColumnString
    {
        public const string ComponentManagedObjectId = "ComponentManagedObjectId";
        public const string ComponentType = "ComponentType";
        public const string ItemId = "ItemId";
        public const string KindOfGettingData = "KindOfGettingData";
        public const string ManagedObjectId = "ManagedObjectId";
    }

    public static class ItemTypes
    {
        public const string EsxProcessorCores = "EsxProcessorCores";
        public const string EsxServer = "EsxServer";
        public const string InfrastructureAgent = "InfrastructureAgent";
        public const string SnapshotAgent = "SnapshotAgent";
        public const string StorageAgent = "StorageAgent";
        public const string TargetServer = "TargetServer";
        public const string VMAgent = "VMAgent";
    }

    public static class CounterNames
    {
        public const string EsxProcessorsCores = "EsxProcessorsCores";
        public const string InItemKindSuffix = "InItemKindSuffix";
        public const string NumberOfChanges = "NumberOfChanges";
        public const string NumberOfReportedChanges = "NumberOfReportedChanges";
        public const string NumberOfReportedEvents = "NumberOfReportedEvents";
        public const string NumberOfStoredEvents = "NumberOfStoredEvents";
        public const string NumerOfItems = "NumerOfItems";
    }

    public static class ColumnValueString
    {
        public const string EventLog = "EventLog";
        public const string SitDisabled = "SitDisabled";
        public const string SitEnabled = "SitEnabled";
        public const string Snapshot = "Snapshot";
        public const string SnapshotComparison = "SnapshotComparison";
        public const string VIManagedObjectId = "VIManagedObjectId";
    }

    public static class SystemInfoNames
    {
        public const string TargetAvailabilityReason = "TargetAvailabilityReason";
        public const string TargetServerName = "TargetServerName";
        public const string TargetVCenterName = "TargetVCenterName";
        public const string TargetVcenterVersions = "TargetVcenterVersions";
    }
}

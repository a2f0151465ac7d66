namespace SCMLib
{
    /// <summary>
    /// Names of the nodes and attributes of a plan's collector settings in the configuration server. Their texts were not shipped, so each holds its own name.
    /// </summary>
    internal static class CollectorConfigDefinitions
    {
        public const string ADContainerItemNodeName = "ADContainerItemNodeName";
        public const string ActivityRecordCount = "ActivityRecordCount";
        public const string AgentSettings = "AgentSettings";
        public const string AlertList = "AlertList";
        public const string AttachmentSettings = "AttachmentSettings";
        public const string AuditOnServers = "AuditOnServers";
        public const string CollectorSettings = "CollectorSettings";
        public const string Configuration = "Configuration";
        public const string Database = "Database";
        public const string DiscoveryTuning = "DiscoveryTuning";
        public const string Enabled = "Enabled";
        public const string EndAttr = "EndAttr";
        public const string FreeSpaceCheck = "FreeSpaceCheck";
        public const string InitialSuspendMs = "InitialSuspendMs";
        public const string IsAttached = "IsAttached";
        public const string IsCompressed = "IsCompressed";
        public const string LsaRetryCount = "LsaRetryCount";
        public const string LtsCreationPeriod = "LtsCreationPeriod";
        public const string MOAccountName = "MOAccountName";
        public const string MOAccountPassword = "MOAccountPassword";
        public const string MOAccountSettings = "MOAccountSettings";
        public const string MONameAttribute = "MONameAttribute";
        public const string MaxThreadsVal = "MaxThreadsVal";
        public const string MembershipSettings = "MembershipSettings";
        public const string OmitRecords = "OmitRecords";
        public const string ReportingSettings = "ReportingSettings";
        public const string ScopeItems = "ScopeItems";
        public const string ScopeOmitRanges = "ScopeOmitRanges";
        public const string SendTo = "SendTo";
        public const string SitSettings = "SitSettings";
        public const string SpaceValue = "SpaceValue";
        public const string SqlServerInstance = "SqlServerInstance";
        public const string StartAttr = "StartAttr";
        public const string SuspendMultiplier = "SuspendMultiplier";
        public const string SwpGetUserRegistryKeyRetrySettings = "SwpGetUserRegistryKeyRetrySettings";
        public const string SwpInitialTimeout = "SwpInitialTimeout";
        public const string SwpTimeoutMultiplier = "SwpTimeoutMultiplier";
        public const string SwpTotalTimeout = "SwpTotalTimeout";
        public const string ThreadTuning = "ThreadTuning";
        public const string TimeTuning = "TimeTuning";
        public const string UseDefault = "UseDefault";
        public const string UseDefaultCredentials = "UseDefaultCredentials";
        public const string WhatAttr = "WhatAttr";
        public const string WindowsAuthentication = "WindowsAuthentication";
        public const string ZeroSessionServerLifetime = "ZeroSessionServerLifetime";
        public const string ZeroSessionUploadDurationQuorum = "ZeroSessionUploadDurationQuorum";
        public const string ZeroSessionUploadLimit = "ZeroSessionUploadLimit";
        public const string ZeroSessionUploadQuorum = "ZeroSessionUploadQuorum";
    }
}

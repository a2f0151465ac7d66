namespace SCMLib
{
    /// <summary>
    /// Names of the state-in-time database settings in the configuration. Their texts were not shipped, so each holds its own name.
    /// </summary>
    internal static class ConfigurationConstants
    {
        public const string CommandTimeoutSeconds = "CommandTimeoutSeconds";
        public const string ConfObjectsBulkCount = "ConfObjectsBulkCount";
        public const string ConfObjectsMaxBulkSize = "ConfObjectsMaxBulkSize";
        public const string ConfSecurityAclBulkCount = "ConfSecurityAclBulkCount";
        public const string ConfSecurityAclMaxBulkSize = "ConfSecurityAclMaxBulkSize";
        public const string ConfSecurityBulkCount = "ConfSecurityBulkCount";
        public const string CreationPeriod = "CreationPeriod";
        public const string DatabaseLimitsSettingsAttribute = "DatabaseLimitsSettingsAttribute";
        public const string InitialUploadDurationQuorum = "InitialUploadDurationQuorum";
        public const string LtsSessionSettingsAttribute = "LtsSessionSettingsAttribute";
        public const string MaxDatabaseId = "MaxDatabaseId";
        public const string OptimizationPeriodSeconds = "OptimizationPeriodSeconds";
        public const string ServerLifetime = "ServerLifetime";
        public const string UploadDurationQuorum = "UploadDurationQuorum";
        public const string UploadLimit = "UploadLimit";
        public const string UploadQuorum = "UploadQuorum";
        public const string ZeroSessionSettingsAttribute = "ZeroSessionSettingsAttribute";
    }
}

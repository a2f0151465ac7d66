namespace Ellavan.Common.AuditCore.ConfigurationServer
{
    /// <summary>
    /// Configuration server paths of the licence store: one child per audited system, its
    /// LicenseInfo node holding the licence; usage counters under LicenseUsage.
    /// </summary>
    public static class Constants
    {
        public const string LicensesNodePath = @"\LicenseCounters";
        public const string LicenseUsagePath = @"\LicenseUsage";

        // The nodes and attributes of the monitoring plans' settings (texts not shipped, each its own
        // name; a path is its name below the root).
        public const string ActivityRecordsNodePath = @"\ActivityRecords";
        public const string AttributeNameActRecordCount = @"AttributeNameActRecordCount";
        public const string AttributeNameCompressAttachment = @"AttributeNameCompressAttachment";
        public const string AttributeNameConfigureAuditOnServers = @"AttributeNameConfigureAuditOnServers";
        public const string AttributeNameDisplayName = @"AttributeNameDisplayName";
        public const string AttributeNameEnabled = @"AttributeNameEnabled";
        public const string AttributeNameIsEmailAttachment = @"AttributeNameIsEmailAttachment";
        public const string AttributeNameLTSPath = @"\AttributeNameLTS";
        public const string AttributeNameLtsUseCustomAccount = @"AttributeNameLtsUseCustomAccount";
        public const string AttributeNameLtsUserName = @"AttributeNameLtsUserName";
        public const string AttributeNameProductVersion = @"AttributeNameProductVersion";
        public const string AttributeNameReportingDatabaseName = @"AttributeNameReportingDatabaseName";
        public const string AttributeNameReportingDatabasePassword = @"AttributeNameReportingDatabasePassword";
        public const string AttributeNameReportingDatabaseUser = @"AttributeNameReportingDatabaseUser";
        public const string AttributeNameReportingDatabaseserver = @"AttributeNameReportingDatabaseserver";
        public const string AttributeNameReportingWindowsAuthentication = @"AttributeNameReportingWindowsAuthentication";
        public const string AttributeNameRetentionPeriodForAuditData = @"AttributeNameRetentionPeriodForAuditData";
        public const string AttributeNameRetentionPeriodForSessions = @"AttributeNameRetentionPeriodForSessions";
        public const string CommonReportingSettingsNodePath = @"\CommonReportingSettings";
        public const string DatabaseSettingsNodePath = @"\DatabaseSettings";
        public const string LtsArchiveSettingsNodePath = @"\LtsArchiveSettings";
        public const string LtsCredentialsNodePath = @"\LtsCredentials";
        public const string MetaInfoNodePath = @"\MetaInfo";
        public const string NodeNameAgentStatus = @"NodeNameAgentStatus";
        public const string NodeNameAuditArchive = @"NodeNameAuditArchive";
        public const string NodeNameAuditFlags = @"NodeNameAuditFlags";
        public const string NodeNameAuditPlan = @"NodeNameAuditPlan";
        public const string NodeNameCollector = @"NodeNameCollector";
        public const string NodeNameEmailAddress = @"NodeNameEmailAddress";
        public const string NodeNameEnableAudit = @"NodeNameEnableAudit";
        public const string NodeNameNotifications = @"NodeNameNotifications";
        public const string NodeNameOmits = @"NodeNameOmits";
        public const string NodeNameReporting = @"NodeNameReporting";
        public const string NodeNameScopeItems = @"NodeNameScopeItems";
        public const string NodeNameSessionInterceptor = @"NodeNameSessionInterceptor";
        public const string NodeTypeEnableAudit = @"NodeTypeEnableAudit";
        public const string NodeTypeMp = @"NodeTypeMp";
        public const string NodeTypeReporting = @"NodeTypeReporting";
        public const string NodeTypeServiceAccountConfiguration = @"NodeTypeServiceAccountConfiguration";
        public const string OldMonitoringPlansNodePath = @"\OldMonitoringPlans";
        public const string ProductLicenseState = @"ProductLicenseState";
        public const string ProductLicenseStatePath = @"\ProductLicenseState";
    }
}

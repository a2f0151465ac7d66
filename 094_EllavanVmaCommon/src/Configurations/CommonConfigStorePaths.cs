/*
 * Names of nodes and attributes used to locate values in the IACNode configuration tree, such as
 * the lookups in CollectorConfigurationBuilder.Build. The $@ prefix has no interpolation holes, so
 * every value is the literal text as written. Several constants share the same text, for example
 * Enabled, Username, Password and RequestorSettings. Choosing one over another only records which
 * node the caller means; the lookup itself is identical.
 */
using Ellavan.Vma.Common.Configurations;

namespace Ellavan.Vma.Common.Configurations
{
    public static class CommonConfigStorePaths
    {
        /// <summary>
        /// These two start with a slash, marking them as paths from the tree root. The names below
        /// have no slash and are looked up under a parent node.
        /// </summary>
        public static readonly string ConfigurationRootName = $@"/_CONFIGURATION";
        public static readonly string ManagedObjectsRootName = $@"/ManagedObjects";


        public static readonly string CommonSettingsRootName = $@"Common";
        public static readonly string SmtpSettingsRootName = $@"SmtpSettings";
        public static readonly string AuditArchiveSettingsRootName = $@"AuditArchiveSettings";
        public static readonly string ShortTermArchiveNodeName = $@"ShortTermArchiveSettings";

        public static readonly string UsageStatistics = $@"UsageStatistics";


        /// <summary>
        /// The text Enabled is shared by this constant, ManagedObjectEnableAttribute,
        /// AuditedSystemEnabledAttribute, AuditedSystemStateInTimeEnabledAttribute and
        /// SQLReportingSettingsEnabled; each reads the same-named attribute on a different node.
        /// </summary>
        public static readonly string UsageStatisticsEnabledAttribute = $@"Enabled";

        public static readonly string ManagedObjectNameAttribute = $@"Name";
        public static readonly string ManagedObjectTypeGuidAttribute = $@"TypeGuid";
        /// <summary>
        /// This has the same text as AccountInfoSettingsRootName, which Build uses to open
        /// RequestorSettings on both the managed object and the scope item.
        /// </summary>
        public static readonly string ManagedObjectAccountInfoName = $@"RequestorSettings";
        /// <summary>
        /// These three share their text with UseDefaultAccountAttrb, UserNameAttrb and
        /// PasswordAttrb, the constants Build reads credentials with.
        /// </summary>
        public static readonly string ManagedObjectUseDefaultAccountAttribute = $@"UseDefaultAccount";
        public static readonly string ManagedObjectUserNameAttribute = $@"Username";
        public static readonly string ManagedObjectPasswordAttribute = $@"Password";

        public static readonly string ManagedObjectEmailsName = $@"Emails";

        public static readonly string ManagedObjectEnableAttribute = $@"Enabled";

        public static readonly string AuditedSystemsRootName = $@"AuditedSystems";
        /// <summary>
        /// This one lacks the $ prefix, which changes nothing since no value here interpolates; its
        /// text starts with a lowercase letter.
        /// </summary>
        public static readonly string AuditedSystemsAutoAuditAttribute = @"autoAudit";
        public static readonly string AuditedSystemRawConfigurationAttribute = $@"RawConfiguration";
        /// <summary>
        /// Build reads this from the collector's child under AuditedSystems, while Update writes it
        /// directly on the collector node.
        /// </summary>
        public static readonly string AuditedSystemEnabledAttribute = $@"Enabled";
        public static readonly string AuditedSystemAttribute = $@"CollectorGuid";

        public static readonly string AuditedSystemStateInTimeNodeName = $@"StateInTime";
        public static readonly string AuditedSystemStateInTimeEnabledAttribute = $@"Enabled";

        public static readonly string SharedSettingsRootName = $@"SharedSettings";
        public static readonly string SharedSettingsUseAgentsAttribute = $@"UseAgents";

        public static readonly string SharedSettingsMembershipAttribute = $@"SharedSettingsMembershipAttribute";
        public static readonly string SharedSettingsLogonAttribute = $@"SharedSettingsLogonAttribute";

        public static readonly string SmtpServerAttribute = $@"SmtpServer";
        public static readonly string SmtpPortAttribute = $@"SmtpPort";
        public static readonly string SmtpFromAddressAttribute = $@"SmtpFromAddress";

        public static readonly string SmtpUseAuthenticationAttribute = $@"SmtpUseAuthentication";
        public static readonly string SmtpUserNameAttribute = $@"Username";
        public static readonly string SmtpPasswordAttribute = $@"Password";
        public static readonly string SmtpUseSslAttribute = $@"SmtpUseSsl";
        public static readonly string SmtpUseImplicitSslAttribute = $@"SmtpUseImplicitSsl";

        public static readonly string AuditArchivePathAttribute = $@"AuditArchivesPath";
        public static readonly string AuditArchiveRetentionAttribute = $@"AuditArchiveRetention";
        public static readonly string AuditArchiveSessionRetentionAttribute = $@"AuditArchiveSessionRetention";
        public static readonly string AuditArchiveCustomAccountAttribute = $@"AuditArchiveCustomAccount";

        public static readonly string ScheduleSettingsRootName = $@"ScheduleSettings";
        public static readonly string ScheduleSettingsUsernameAttribute = $@"ScheduleSettingsUsername";
        public static readonly string ScheduleSettingsPasswordAttribute = $@"Password";

        public static readonly string SQLReportingSettingsRootName = $@"SQLReportingSettings";
        public static readonly string SQLReportingSettingsEnabled = $@"Enabled";
        public static readonly string SQLReportingSettingsDatabase = $@"SQLReportingSettingsDatabase";
        public static readonly string SQLReportingSettingsSqlServerInstance = $@"SQLReportingSettingsSqlServerInstance";
        public static readonly string SQLReportingSettingsWindowsAuthentication = $@"SQLReportingSettingsWindowsAuthentication";
        public static readonly string SQLReportingSettingsUsername = $@"Username";
        public static readonly string SQLReportingSettingsPassword = $@"Password";
        public static readonly string SQLReportingSettingsReportServerUrl = $@"SQLReportingSettingsReportServerUrl";
        public static readonly string SQLReportingSettingsReportManagerUrl = $@"SQLReportingSettingsReportManagerUrl";
        public static readonly string SQLReportingSettingsUseDefault = $@"UseDefault";

        /// <summary>
        /// This has the same text as AuditArchivePathAttribute, so both archive settings nodes name
        /// their path attribute identically.
        /// </summary>
        public static readonly string ShortTermArchivePathAttribute = $@"AuditArchivesPath";

        public static readonly string UseDefaultAccountAttrb = $@"UseDefaultAccount";
        public static readonly string PasswordAttrb = $@"Password";
        public static readonly string UserNameAttrb = $@"Username";

        public static readonly string AccountInfoSettingsRootName = $@"RequestorSettings";

        /// <summary>
        /// A relative path that steps up one level with ../ before descending to
        /// OrganizationSettings/RequestorSettings, so its target depends on the node it is resolved
        /// from.
        /// </summary>
        public static readonly string DefaultAccountSettingsNodePath = $@"../OrganizationSettings/RequestorSettings";

        public static readonly string SummaryNotificationRootName = $@"SummaryNotification";
        public static readonly string SummaryNotificationUseAttachmentsAttribute = $@"UseAttachments";
        public static readonly string SummaryNotificationCompressAttachmentsAttribute = $@"CompressAttachments";

        public static readonly string ScopeItemsRootName = $@"ScopeItems";
        public static readonly string ScopeItemNodeType = $@"ScopeItem";
        /// <summary>
        /// Build reads this Name attribute into both ItemValue and ServerName.
        /// </summary>
        public static readonly string ScopeItemAuditItemAttribute = $@"Name";

        public static readonly string AcNodeActionAttributeName = $@"AcNodeAction";


        /// <summary>
        /// Unlike every other member, these two are not readonly, so they can be reassigned at run
        /// time and all readers then see the new value.
        /// </summary>
        public static string ADACollectorGuid = @"E119A123-01E2-4DA0-A382-AFE8B4F8BB5E";
        public static string ADADomainAuditItemType = @"ad_domain";

        /// <summary>
        /// The nested classes group names for the MetaInformation branch. Each level has its own
        /// Name constant, and Collectors adds names for an activity record count and archive-copy
        /// retry settings.
        /// </summary>
        public static class MetaInformation
        {
            public static readonly string Name = $@"MetaInformation";

            public static class Collectors
            {
                public static readonly string Name = $@"Collectors";
                public static readonly string ActivityRecordCount = $@"ActivityRecordCount";
                public static readonly string AuditArchiveCopyRetryCount = $@"AuditArchiveCopyRetryCount";
                public static readonly string AuditArchiveCopyRetryDelayMilliseconds = $@"AuditArchiveCopyRetryDelayMilliseconds";
                public static readonly string AuditArchiveCopyRetryDelayMultiplier = $@"AuditArchiveCopyRetryDelayMultiplier";
            }
        }
    }
}

namespace Ellavan.UAVR.ConfigurationModel
{
    /// <summary>
    /// Where the UAVR server's settings stand in the configuration server. The managed objects,
    /// accounts, computer sources and audit archive nodes are the ones the configurator (066) and
    /// the SQL auditing helper (086) read and write.
    /// </summary>
    public static class ConfigSettingsConstants
    {
        /// <summary>
        /// The audited system of UAVR: its node under a managed object's AuditedSystems and its
        /// licence under the licences node. The product's own id (091's UAVR_DB_PRODUCT_ID).
        /// </summary>
        public const string CollectorGuid = "60f94322-b674-450b-b8c8-ac1630ebc893";

        public const string ManagedObjectsPath = "Configuration/ManagedObjects";
        public const string ManagedObjectNameAttribute = "Name";
        public const string AuditedSystemsNode = "AuditedSystems";
        public const string EnabledAttribute = "Enabled";
        /// <summary>
        /// The managed object's ServerConfiguration as XML, on its UAVR audited system node.
        /// </summary>
        public const string RawConfigurationAttribute = "RawConfiguration";

        public const string AccountInfoNode = "AccountInfo";
        public const string UseDefaultAccountAttribute = "UseDefaultAccount";
        public const string UserNameAttribute = "UserName";
        public const string PasswordAttribute = "Password";
        /// <summary>
        /// The default account of all managed objects (UserName, Password).
        /// </summary>
        public const string DefaultAccountPath = "Configuration/CommonSettings/AccountInfo";

        public const string ComputerCollectionItemsNode = "ComputerCollectionItems";
        public const string PlatformIdAttribute = "PlatformId";
        public const string ComputerNameSourceNode = "ComputerNameSource";
        public const string ComputerNameSourceNameAttribute = "Name";
        public const string IPRangeSourceNode = "IPRangeSource";
        public const string IPRangeSourceExcludeRangesNode = "ExcludeRanges";
        public const string IPRangeSourceStartIPAttribute = "StartIP";
        public const string IPRangeSourceEndIPAttribute = "EndIP";

        public const string AuditArchiveSettingsPath = "Configuration/CommonSettings/AuditArchiveSettings";
        public const string AuditArchivePathAttribute = "AuditArchivePath";
        public const string UseCustomAccountAttribute = "UseCustomAccount";
        public const string AuditArchiveAccountPath = "AuditArchive";
        public const string AccountNameAttribute = "AccountName";
        public const string AccountPasswordAttribute = "AccountPassword";
        /// <summary>
        /// The audit inserter's archive storage; IsUsed tells whether long-term archiving is on.
        /// </summary>
        public const string AuditArchiveStoragePath = "Configuration/AuditInserter/Storages/AuditArchive";
        public const string IsUsedAttribute = "IsUsed";

        /// <summary>
        /// UAVR's own common settings: where the session videos are kept.
        /// </summary>
        public const string UavrSettingsPath = "Configuration/CommonSettings/UavrSettings";
        public const string UseCustomShareAttribute = "UseCustomShare";
        public const string VideoShareUncPathAttribute = "VideoShareUncPath";
        public const string VideoShareUserNameAttribute = "VideoShareUserName";
        public const string VideoSharePasswordAttribute = "VideoSharePassword";
        public const string SessionStorageSubfolderAttribute = "SessionStorageSubfolder";
        public const string DefaultSessionStorageSubfolder = @"Data\UAVR.UserActivity";
    }
}

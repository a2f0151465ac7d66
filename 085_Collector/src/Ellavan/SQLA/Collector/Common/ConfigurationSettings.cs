namespace Ellavan.SQLA.Collector.Common
{
    /// <summary>
    /// Names of the collector's settings in the configuration server (the stored item accounts) and
    /// of its omit files.
    /// </summary>
    internal static class ConfigurationSettings
    {
        public const string ADAccountsStoreRootTag = "SQLAnalyzer";
        public const string CollectorSettingNodeName = "CollectorSettings";
        public const string CollectorSettingAttributeValue = "CollectorSettings";
        public const string ManagedObjectsNodeName = "ManagedObjects";
        public const string CollectorSettingMoAttributeValue = "ManagedObject";
        public const string ADAccountsParentNodeName = "Accounts";
        public const string ADAccountIdAttribyte = "AccountId";
        public const string Name = "Account";
        public const string WildCard = "*";
        public const string MonUatSetupFileName = "monuatsetup.xml";
    }

    internal static class CollectorSettings
    {
        public const string CollectorSettingsFileName = "collectorsettings.xml";
    }
}

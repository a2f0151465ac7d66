namespace Ellavan.SQLA.Library
{
    /// <summary>
    /// Node and attribute names of the reads (SELECT) auditing settings.
    /// </summary>
    public static class SqlQuestStrings
    {
        public const string IsEnabled = "Enabled";
        public const string CommandExecuteTimeoutInSeconds = "CommandExecuteTimeoutInSeconds";
        public const string RuleList = "Rules";
        public const string UseExcludeRules = "UseExclude";
        public const string ExcludeList = "ExcludeList";
        public const string IncludeList = "IncludeList";
        public const string Server = "Server";
        public const string DbName = "Database";
        public const string TableSchema = "Schema";
        public const string Table = "Table";
    }
}

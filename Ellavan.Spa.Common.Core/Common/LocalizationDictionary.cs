namespace Ellavan.Spa.Core.Common
{
    /// <summary>
    /// Trace texts of the snapshot builder.
    /// </summary>
    public static class LocalizationDictionary
    {
        public const string ARGUMENT_NULL = "Argument cannot be null.";
        public const string SNAPSHOT_BUILDER_START = "Snapshot building started.";
        public const string SNAPSHOT_BUILDER_FARM_DATA_START = "Collecting farm data.";
        public const string SNAPSHOT_BUILDER_SERVERS_DATA_START = "Collecting servers data.";
        public const string SNAPSHOT_BUILDER_WEBAPPS_DATA_START = "Collecting web applications data.";
        public const string SNAPSHOT_BUILDER_SITES_DATA_START = "Collecting site collections data.";
        public const string SNAPSHOT_BUILDER_SITES_DATA_COMPLETE = "Site collections data collected.";
        public const string SNAPSHOT_WRITE_FARM_START = "Writing data of farm {0}.";
        public const string SNAPSHOT_WRITE_SITES_START = "Writing site collections data.";
        public const string SNAPSHOT_WRITE_SITES_TO_TABLE_START = "Writing {0} site collection(s).";
        public const string SNAPSHOT_WRITE_SITES_EXTENDED = "Getting data of {0} site collection(s) of web application {1}.";
        public const string SNAPSHOT_WRITE_WEB_APPS_START = "Writing web applications data of farm {0}.";
        public const string SNAPSHOT_WRITE_SERVERS_START = "Writing servers data of farm {0}.";
    }
}

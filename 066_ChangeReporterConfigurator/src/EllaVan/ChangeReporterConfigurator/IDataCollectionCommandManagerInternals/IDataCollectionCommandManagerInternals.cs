/*
 * Attribute names, container path and node name that the command manager uses to find command
 * nodes and read or write their command, identifier and UTC timestamp.
 */
namespace EllaVan.ChangeReporterConfigurator.IDataCollectionCommandManagerInternals
{
    internal static class IDataCollectionCommandNodeAttributeInternals
    {
        public const string CommandAttribute = "n_VD";

        public const string IdentifierAttribute = "n_ID";

        public const string DateTimeUtcAttribute = "n_DT";
    }

    internal static class IDataCollectionCommandNodePathInternals
    {
        public const string IDataCollectionCommandNodePathInternal = @"/AuditDB/DataCollectionCommandNode";
    }

    internal static class IDataCollectionCommandNodeNameInternals
    {
        public const string IDataCollectionCommandNodeNameInternal = "DataCollectionCommand";
    }
}

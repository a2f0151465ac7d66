/*
 * String constants for the store nodes, node types, attributes and values that describe data
 * collection commands and their status for managed objects.
 */
namespace EllaVan.ChangeReporterConfigurator
{
    public static class DataCollectionConfigStorePaths
    {
	    /// <summary>
	    /// These two node names begin with a backslash, so they read as path segments. The node
	    /// type names below have no backslash.
	    /// </summary>
	    public const string ManagedObjectsDataCollectionCommandNodeName = @"\ManagedObjectsDataCollectionCommand";
	    public const string ManagedObjectsDataCollectionStatusNodeName = @"\ManagedObjectsDataCollectionStatus";

        public const string ManagedObjectsDataCollectionCommandNodeType = "DataCollectionCommand";
        public const string ManagedObjectsDataCollectionStatusNodeType = "DataCollectionStatus";

        public const string IdentifierAttribute = "Identifier";
        public const string CommandAttribute = "Command";
        public const string CommandDateTimeAttribute = "CommandDateTime";
        public const string DescriptionAttribute = "Description";
        public const string StateAttribute = "State";
        public const string StatusDateTimeAttribute = "StatusDateTime";
        public const string LastDataCollectionTimeAttribute = "LastDataCollectionTime";

        /// <summary>
        /// From here down the constants are values rather than attribute names. Changing their
        /// spelling changes the text they stand for.
        /// </summary>
        public const string StateRunInProgressValue = "RunInProgress";
		public const string StateStopInProgressValue = "StopInProgress";
		public const string StateCompletedValue = "Completed";
		public const string StateFailedValue = "Failed";
        public const string StateCompletedPartiallyValue = "CompletedPartially";

        public const string StartCommandValue = "Start";
		public const string StopCommandValue = "Stop";
    }
}

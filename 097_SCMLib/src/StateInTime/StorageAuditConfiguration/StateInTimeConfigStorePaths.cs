/*
 * Constant node names, attribute names and stored value strings that StateInTimeConfigurator uses
 * to write and read a repository's State-in-Time state node and its update command node on the
 * configuration server.
 */
namespace SCMLib.StateInTime.StorageAuditConfiguration
{
    /// <summary>
    /// Сontains nodes and attributes names used in State-in-Time state and update command stored in Configuration Server
    /// </summary>
    public static class StateInTimeConfigStorePaths
    {
        /// <summary>
        /// Each holds one child node per container, named by the container's Guid, under both the
        /// state node and the command node.
        /// </summary>
        public const string LongTermStorageNodeName = @"LongTermStorage";
        public const string DatabaseNodeName = @"Database";

        public const string StateAttribute = @"State";
        public const string StatusDateTimeAttribute = @"StatusDateTime";
        public const string CommandGUIDAttribute = @"CommandGUID";
        public const string CommandNameAttribute = @"CommandName";
        public const string UpdateCommandGUIDAttribute = @"UpdateCommandGUID";
        public const string SessionTimeDateTimeAttribute = @"SessionTime";
        public const string ZeroSessionIdentificatorAttribute = @"ZeroSession";
        public const string DescriptionAttribute = @"Description";

        /// <summary>
        /// Text written to the State attribute; the configurator maps each to a StateInTimeState
        /// both ways, so changed text no longer matches states already stored.
        /// </summary>
        public const string StateRunInProgressValue = @"RunInProgress";
        public const string StateStopInProgressValue = @"StopInProgress";
        public const string StateCompletedValue = @"Completed";
        public const string StateFailedValue = @"Failed";
        public const string StateCompletedPartiallyValue = @"CompletedPartially";
        public const string StateStoppedValue = @"Stopped";

        public const string RunCommandName = @"Run";
        public const string StopCommandName = @"Stop";

        /// <summary>
        /// Top-level node under which each audited system's state node is found or added by name.
        /// </summary>
        public static readonly string SitStateNodeName = "State";
        public static readonly string SitStateAuditedSystemNodeName = "AuditedSystem";

        public static readonly string UpdateSITCommandNodeName = "Command";
    }
}

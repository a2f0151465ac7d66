namespace Ellavan.DatabaseInterop
{
    /// <summary>
    /// Message formats of the exceptions DatabaseService throws.
    /// </summary>
    internal static class ErrorMessageFormats
    {
        /// <summary>
        /// {0} is the SQL Server, {1} the SQL Server's own message.
        /// </summary>
        public const string DatabaseConnectionErrorMessage = "Cannot connect to SQL Server \"{0}\": {1}";

        /// <summary>
        /// {0} is the database, {1} the SQL Server, {2} the SQL Server's own message.
        /// </summary>
        public const string DatabaseConnectionErrorMessageWithDB = "Cannot create or update database \"{0}\" on SQL Server \"{1}\": {2}";

        public const string DatabaseDeletionErrorMessage = "Cannot delete database \"{0}\" on SQL Server \"{1}\": {2}";

        /// <summary>
        /// {0} is the database.
        /// </summary>
        public const string DatabaseInformationSchema403 = "Database \"{0}\" exists but was not created for State-in-Time data. Specify another database name.";

        /// <summary>
        /// {0} is the database, {1} the collector that owns it.
        /// </summary>
        public const string DatabaseInformationSchema409 = "Database \"{0}\" is already used by {1}. Specify another database name.";
    }
}

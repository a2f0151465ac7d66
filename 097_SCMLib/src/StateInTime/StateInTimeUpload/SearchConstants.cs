namespace SCMLib.StateInTime.StateInTimeUpload
{
    /// <summary>
    /// Table names of the configuration database the upload reads.
    /// </summary>
    internal static class SearchConstants
    {
        /// <summary>The table of database versions (DBVersion, DTChanged).</summary>
        public const string CONF_DB_VERSION_TABLE_NAME = "DBVersion";
    }
}

namespace EventManager
{
    /// <summary>
    /// What a server's machine file says about mailing its alerts: none, plain or secure.
    /// </summary>
    public enum EmailServer
    {
        None,
        Normal,
        Secure
    }

    /// <summary>
    /// The collection of the collect engine's filters a rule's filter goes into.
    /// </summary>
    public enum FilterCollectionType
    {
        IncludingFilter,
        ExcludingFilter,
        AlertedFilter,
        DuplicateFilter
    }

    /// <summary>Trace categories of the collection (Tracer levels).</summary>
    public enum OurTraces : uint
    {
        TraceMain = 0,
        TraceConfig = 10,
        TraceThreads = 20
    }

    /// <summary>Trace categories of the repository upkeep (Tracer levels).</summary>
    public enum SysTracerCategory : uint
    {
        Optimization = 30
    }

    /// <summary>The e-mail modes a server's line in the machine file names.</summary>
    public static class App
    {
        public const string NONE = "NONE";
        public const string NORMAL = "NORMAL";
        public const string SECURE = "SECURE";
    }

    /// <summary>Log names of the collection's own reports and filters.</summary>
    public static class Tags
    {
        /// <summary>The event log name a filter gives to mean every log.</summary>
        public const string TagAllLogCaption = "*";

        /// <summary>The log name of a report on the collection itself.</summary>
        public const string Service = "(Service)";
    }

    /// <summary>Values of the database import's registry key.</summary>
    public static class RegistryValues
    {
        public const string BATCH_SIZE = "BatchSize";
        public const string BULK_COPY_TIMEOUT = "BulkCopyTimeout";
        public const string DEADLOCK_ERR_COUNT = "DeadlockErrorCount";
        public const string DELETE_OLD_RECS = "DeleteOldRecords";
        public const string KEEP_EVENT_RECORDS_DAYS = "KeepEventRecordsDays";
        public const string REG_KEY_STORE_REC_BLOCK_SIZE = "StoreRecordsBlockSize";
    }

    /// <summary>The stored procedures of the event database.</summary>
    public static class Sql
    {
        public const string DBCC_SHRINK_DATABASE = "usp_ShrinkDatabase";
        public const string USP_DELETE_EVENTRECORDS = "usp_DeleteEventRecords";
    }

    /// <summary>Parameters of the stored procedures.</summary>
    public static class ConstantStrings
    {
        public const string BeginDatePrm = "@BeginDate";
        public const string NumberRowsPrm = "@NumberRows";
    }

    /// <summary>Trace texts of the database upkeep.</summary>
    public static class Strings
    {
        public const string ShrinkDbCompleted = "Database shrink completed.";
        public const string RowsDeleted = "Old event records deleted: {0}.";
    }
}

namespace Ellavan.Utilities
{
    /// <summary>Names and texts of the database import.</summary>
    public static class ImportExportStrings
    {
        public const string strReplaceArchiveFrom = "%";
        public const string strReplaceArchiveTo = "\\";
        public const string strExtControlFile = ".ctl";
        public const string strImportTable = "Importing {0} of {1}";
        public const string strFormatParam = "%1";
        public const string strValueNotSpecified = "N/A";
        public const string strValueSpecial = "-";
        public const string strMessageDatabaseClean = "{0} records of {1} deleted from the database.";
        public const string strUserCanceled = "Import canceled by the user.";
    }
}

/// <summary>
/// The collector's names and trace texts.
/// </summary>
internal static class Constants
{
    public const string SqlaCollectorLogId = "SqlaCollector";
    public const string OnDemandAuditingTaskType = "OnDemandAuditing";
    public const string SessionSaveProcessorId = "SessionSave";
    public const string MasterDatabase = "master";
    public const string PatchLabel = "Patch";
    public const string PatchScheduleLabel = "Schedule";

    public const string GlobalMutexName = "Global\\SqlaCollectorLock";
    public const string NameMutexPrefix = "Global\\SqlaCollectorName_";
    public const string AliasMutexPrefix = "Global\\SqlaCollectorAlias_";

    public const string LICENSE_EXPIRED = "The license has expired or is unavailable.";
    public const string LICENSE_EXPIRATION_NOTIFICATION_SENT = "The license expiration notification was sent.";
    public const string NO_DATA_FOR_COLLECTING = "There is no data to collect.";
    public const string ERROR_CLEANUP_FAILED = "Cleanup failed: ";
    public const string ERROR_OCCURRED_WHILE_COLLECTING_FOR_SERVER = "An error occurred while collecting for server {0}: {1}";
    public const string LoadChangesFailed = "Loading changes failed: {0} {1}";

    public const string ShutdownWatcherThreadName = "Shutdown watcher";
    public const string ShutdownWatcherStarted = "Shutdown watcher started";
    public const string ShutdownWatcherStopped = "Shutdown watcher stopped";
    public const string ShutdownSignalReceived = "Shutdown signal received";
    public const string ShutdownWatcherFailed = "Shutdown watcher failed: {0}";
}

internal static class EventMessages
{
    public const string CollectorError = "The collector failed.";
    public const string ReadingProdConfigError = "Reading the product configuration failed.";
    public const string WarningReadingProcessing = "Reading the stored data failed.";
}

internal static class UiTraceMessages
{
    public const string AD_Account_Saved = "Account of {0} saved: {1}";
    public const string AD_Account_Deleted = "Account of {0} deleted";
    public const string AD_Account_Scheme_Loaded = "Account of {0} loaded: {1}";
    public const string CollectorSettings_Repository_Delete_Failed = "Deleting the settings of {0} failed: {1}";
    public const string Monat_Setup_Sheme_Save_Config_Failed = "Saving the account of {0} failed: {1}";
    public const string Monat_Setup_Sheme_Load_Config_Failed = "Loading the account of {0} failed: {1}";
}

internal static class Log
{
    public const string DataCollectingProcessing = "[DataCollecting]";
}

internal static class LogContext
{
    /// <summary>
    /// The trace prefix of the running task: the process and thread.
    /// </summary>
    public static string GetPrefix()
    {
        return "[" + System.Diagnostics.Process.GetCurrentProcess().Id + ":" + System.Threading.Thread.CurrentThread.ManagedThreadId + "] ";
    }
}

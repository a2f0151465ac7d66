namespace Ellavan.Vma.Host.Properties
{
    /// <summary>
    /// The program's texts, read by name from Resources.resx (written again: the designer class and
    /// its .resx were not shipped).
    /// </summary>
    internal static class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                return resourceMan ?? (resourceMan = new global::System.Resources.ResourceManager(
                    "Ellavan.Vma.Host.Properties.Resources", typeof(Resources).Assembly));
            }
        }

        internal static string ApplicationGroupName => ResourceManager.GetString("ApplicationGroupName");
        internal static string ApplicationGroupSummaryName => ResourceManager.GetString("ApplicationGroupSummaryName");
        internal static string SingleInstanceCheckerName => ResourceManager.GetString("SingleInstanceCheckerName");
        internal static string ExitKilled => ResourceManager.GetString("ExitKilled");
        internal static string FailSendUsageStatisticsMessage => ResourceManager.GetString("FailSendUsageStatisticsMessage");
        internal static string CreateDataCollectingActivitiesFormat => ResourceManager.GetString("CreateDataCollectingActivitiesFormat");
        internal static string SummaryLockStatusFormat => ResourceManager.GetString("SummaryLockStatusFormat");
        internal static string DiagramDataLockStatusFormat => ResourceManager.GetString("DiagramDataLockStatusFormat");
        internal static string SITHaveStarted => ResourceManager.GetString("SITHaveStarted");
        internal static string SITHaveBeenLocked => ResourceManager.GetString("SITHaveBeenLocked");
        internal static string ExitGotSIT => ResourceManager.GetString("ExitGotSIT");
        internal static string ExitSITDisabled => ResourceManager.GetString("ExitSITDisabled");
        internal static string ExitPreviousIncomplete => ResourceManager.GetString("ExitPreviousIncomplete");
        internal static string ExitStartMeAnywayKeyIsSet => ResourceManager.GetString("ExitStartMeAnywayKeyIsSet");
        internal static string ExitGatheringAlreadyInProcess => ResourceManager.GetString("ExitGatheringAlreadyInProcess");
        internal static string ExitGatheringAlreadyRunning => ResourceManager.GetString("ExitGatheringAlreadyRunning");
        internal static string ExitGatheringAlreadyRunningSummary => ResourceManager.GetString("ExitGatheringAlreadyRunningSummary");
        internal static string CriticalUnhandlexException => ResourceManager.GetString("CriticalUnhandlexException");
        internal static string StartCollect => ResourceManager.GetString("StartCollect");
        internal static string FinishCollect => ResourceManager.GetString("FinishCollect");
        internal static string ProtocolVersionDecreaseTrace => ResourceManager.GetString("ProtocolVersionDecreaseTrace");
        internal static string CollectionRestartedTrace => ResourceManager.GetString("CollectionRestartedTrace");
        internal static string ScopeCollectCriticalError => ResourceManager.GetString("ScopeCollectCriticalError");
        internal static string TaskCanceled => ResourceManager.GetString("TaskCanceled");
        internal static string TaskFailedWithError => ResourceManager.GetString("TaskFailedWithError");
        internal static string CommonNotificationCollectionFailed => ResourceManager.GetString("CommonNotificationCollectionFailed");
        internal static string FailedToSendUsageStatistics => ResourceManager.GetString("FailedToSendUsageStatistics");
        internal static string LegacySUCheckSitPassedObsoleteFormat => ResourceManager.GetString("LegacySUCheckSitPassedObsoleteFormat");
        internal static string LegacySUCheckSitPassedObsoletePathFormat => ResourceManager.GetString("LegacySUCheckSitPassedObsoletePathFormat");
        internal static string FailedGetFromLegacyStorageFileInfoFormat => ResourceManager.GetString("FailedGetFromLegacyStorageFileInfoFormat");
        internal static string RemovedDirectoryForLegacySUCheckFormat => ResourceManager.GetString("RemovedDirectoryForLegacySUCheckFormat");
        internal static string VmaMajorMinorMask => ResourceManager.GetString("VmaMajorMinorMask");
    }
}

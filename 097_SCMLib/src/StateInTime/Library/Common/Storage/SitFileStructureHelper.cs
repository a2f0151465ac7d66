namespace SCMLib.StateInTime.Library.Common.Storage
{
    /// <summary>
    /// Names of the state-in-time folders in the audit archive and of the event log file kept
    /// beside the sessions. Their texts were not shipped, so each holds its own name.
    /// </summary>
    public static class SitFileStructureHelper
    {
        public const string StateInTimeFolderName = "StateInTime";
        public const string StateInTimeRemoteFolderName = "StateInTimeRemote";
        public const string SsEventLogFileName = "SsEventLog";
    }
}

namespace SCMLib.Agent.Impl
{
    /// <summary>
    /// Texts of the agent's plan storages (each the text its name states, with its callers' format items).
    /// </summary>
    internal static class AgentResource
    {
        /// <summary>{0} plan id, {1} exception.</summary>
        public const string AgentPlanStorageInfoKeeperError = "Plan storage of plan {0} could not be processed: {1}";

        /// <summary>{0} plan id, {1} folder, {2} exception.</summary>
        public const string AgentPlanStorageInfoCleanError = "Plan storage of plan {0} could not be cleaned in {1}: {2}";
    }

    /// <summary>
    /// Texts and names of the agent's SIT upload.
    /// </summary>
    internal static class ServerAgentResource
    {
        public const string UploadInfoNotFoundKey = "UploadInfoNotFound";

        public const string TaskNotFoundKey = "TaskNotFound";

        /// <summary>{0} plan id, {1} server.</summary>
        public const string TaskNotFound = "No task of plan {0} collects server {1}";

        /// <summary>{0} exception.</summary>
        public const string UploadSitThreadExceptionKey = "SIT upload thread error: {0}";

        /// <summary>The serialized session's file in the upload's temp folder.</summary>
        public const string TempSitCopyFile = "SitData.zip";
    }
}

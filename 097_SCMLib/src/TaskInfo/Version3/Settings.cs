using System;
using SCMLib.StateInTime.Library.Common.Retry;

namespace SCMLib.TaskInfo.Version3
{
    /// <summary>
    /// What a plan collects: the areas of its activity audit and of its state-in-time snapshots.
    /// </summary>
    [Serializable]
    public class Configuration
    {
        private AuditType audit = new AuditType();
        private AuditType sitAudit = new AuditType();

        public AuditType Audit
        {
            get { return audit; }
            set { audit = value; }
        }

        public AuditType SitAudit
        {
            get { return sitAudit; }
            set { sitAudit = value; }
        }

        /// <summary>
        /// The registry areas of the audit (general keys, their default values, inherited
        /// permissions of subkeys).
        /// </summary>
        public static AuditType RegistryAudit
        {
            get
            {
                return new AuditType
                {
                    Flags = { ReportFlags.RegistryGeneral, ReportFlags.RegistryDefaultValues, ReportFlags.SubinheritRegistryPermissions }
                };
            }
        }
    }

    /// <summary>
    /// The sizes of the blocks a plan's two-file queue writes and reads.
    /// </summary>
    [Serializable]
    public class TwinStorageSettings
    {
        public int WriterStorageBlockAr { get; set; }
        public int ReaderStorageBlockAr { get; set; }
    }

    /// <summary>
    /// The SQL Server database the plan's reports are kept in, and the account to reach it.
    /// </summary>
    [Serializable]
    public class ReportingSettings
    {
        public bool Enabled { get; set; }
        public bool UseDefault { get; set; }
        public string SqlServerInstance { get; set; }
        public string Database { get; set; }
        public bool WindowsAuthentication { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
    }

    /// <summary>
    /// The long-term archive: its folder, how long audit data and sessions are kept (days), and the
    /// account to write it with.
    /// </summary>
    [Serializable]
    public class LtsArchiveSettings
    {
        public string Path { get; set; }
        public int RetentionPeriodForAuditedData { get; set; }
        public int RetentionPeriodForSessions { get; set; }
        public bool UseCustomAccount { get; set; }
        public string Account { get; set; }
        public string Password { get; set; }
    }

    /// <summary>
    /// How the installed-software collection retries reading a user's registry hive.
    /// </summary>
    [Serializable]
    public class SoftwareProviderSettings
    {
        private MultiplyingRetrySettings getUserRegistryKeyRetrySettings = DefaultGetUserRegistryKeyRetrySettings;

        /// <summary>
        /// Retries for a minute, first after a second, each wait twice the one before.
        /// </summary>
        public static MultiplyingRetrySettings DefaultGetUserRegistryKeyRetrySettings
        {
            get { return new MultiplyingRetrySettings { TotalTimeout = 60000, InitialTimeout = 1000, TimeoutMultiplier = 2 }; }
        }

        public MultiplyingRetrySettings GetUserRegistryKeyRetrySettings
        {
            get { return getUserRegistryKeyRetrySettings; }
            set { getUserRegistryKeyRetrySettings = value; }
        }
    }

    /// <summary>
    /// The state-in-time settings of a plan: whether it collects, how often the long-term sessions
    /// are made and how zero sessions are uploaded.
    /// </summary>
    [Serializable]
    public class SitSettings
    {
        public bool Enabled { get; set; }
        public int LtsSessionCreationPeriod { get; set; }
        public int ZeroSessionUploadLimit { get; set; }
        public int ZeroSessionUploadQuorum { get; set; }
        public int ZeroSessionUploadDurationQuorum { get; set; }
        public int ZeroSessionServerLifetime { get; set; }
    }

    /// <summary>
    /// Handles a plan setting kept under its own node of the configuration server.
    /// </summary>
    public interface ICustomSettingHandler
    {
        string Path { get; }
        void OnNodeChange(Ellavan.AuditCore.IACNode node, CTaskInfo taskInfo);
    }
}

/*
 * Read-only audit archive settings: required database version, retention periods for sessions and
 * audited data, archive paths, and optional custom-account credentials.
 */
namespace SCMLib.StateInTime.Library.Common.Configuration
{
    public interface IAuditArchiveSettings
    {
        int RequiredDatabaseVersion { get; }
        int RetentionPeriodForSessions { get; }
        int RetentionPeriodForAuditedData { get; }
        bool UseCustomAccount { get; }

        string Path { get; }
        string Account { get; }
        string ShortTermArchivePath { get; }
        string Password { get; }
    }
}

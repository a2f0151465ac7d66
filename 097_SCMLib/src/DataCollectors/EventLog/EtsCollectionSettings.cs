/*
 * Holds the log rotation byte limit, retention minutes and data collector set name.
 */
namespace SCMLib.DataCollectors.EventLog
{
    internal class EtsCollectionSettings
    {
        internal long LogRotationMaxBytes;
        internal int LogRemoveRetentionMinutes;
        internal string DataCollectorSetname;
    }
}

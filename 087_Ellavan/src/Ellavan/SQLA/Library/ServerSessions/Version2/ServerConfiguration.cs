namespace Ellavan.SQLA.Library.ServerSessions.Version2
{
    /// <summary>
    /// Extensions of a server session's files.
    /// </summary>
    public static class ServerConfiguration
    {
        public const string SnapshotFileExtension = ".ses";
        public const string HistoryFileType = ".adt";
        public const string TriggerFileExtension = ".dat";
    }
}

namespace SCMLib.StateInTime.Library.Conveyor
{
    /// <summary>
    /// Texts of the state-in-time upload.
    /// </summary>
    internal static class Strings
    {
        /// <summary>The name of the lock on one audited system's upload: scheme, server, database, system id.</summary>
        public const string sitSyncHandle = "SitSync_{0}{1}_{2}_{3}";
    }
}

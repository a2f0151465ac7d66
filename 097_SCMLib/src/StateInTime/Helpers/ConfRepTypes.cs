namespace SCMLib.StateInTime.Helpers
{
    /// <summary>
    /// Item types of the configuration database whose display names get a suffix. Their texts were
    /// not shipped, so each holds its own name.
    /// </summary>
    internal static class ConfRepTypes
    {
        public const string AccessRights = "AccessRights";
        public const string Server = "Server";
        public const string Share = "Share";
    }
}

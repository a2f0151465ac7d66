namespace SCMLib
{
    /// <summary>
    /// Default values the server processing passes when a setting gives none.
    /// </summary>
    public static class SCDefaults
    {
        /// <summary>
        /// Names the security-log collection run that logs the events of disabled settings.
        /// </summary>
        public const string LogDisabledEvents = "LogDisabledEvents";
    }
}

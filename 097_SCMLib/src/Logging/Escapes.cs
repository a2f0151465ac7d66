namespace SCMLib.Logging
{
    /// <summary>
    /// Fixed parts of the object paths written to the snapshot.
    /// </summary>
    internal static class Escapes
    {
        /// <summary>
        /// What follows the server in a directory group's path ("\\srv\root\directory\LDAP:CN=...").
        /// </summary>
        public const string Group = @"\root\directory\LDAP:";
    }
}

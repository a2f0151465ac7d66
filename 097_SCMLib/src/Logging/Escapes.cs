namespace SCMLib.Logging
{
    /// <summary>
    /// Fixed parts of the object paths written to the snapshot.
    /// </summary>
    internal static class Escapes
    {
        /// <summary>
        /// What follows the server in a snapshot record's path ("\\srv\root\cimv2:Win32_Service.Name=..."),
        /// so that the record's key is the class and its key values, as the audit set and the rules
        /// name them.
        /// </summary>
        public const string Group = @"\root\cimv2:";
    }
}

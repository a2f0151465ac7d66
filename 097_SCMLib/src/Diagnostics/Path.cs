namespace SCMLib.Diagnostics
{
    /// <summary>
    /// How an account's domain and name are joined in a caption ("DOMAIN\name").
    /// </summary>
    internal static class Path
    {
        public const string Delimiter = @"\";
    }
}

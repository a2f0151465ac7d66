namespace Ellavan.ALE.Resources
{
    /// <summary>
    /// Names shared by the ALE parts.
    /// </summary>
    public static class CommonStrings
    {
        /// <summary>
        /// The folder under the IIS log directory that holds the logs of the site users sign in
        /// through (the default web site).
        /// </summary>
        public const string UserAccounts = "W3SVC1";
    }
}

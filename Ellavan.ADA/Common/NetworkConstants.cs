namespace Ellavan.ADA.Common
{
    /// <summary>Directory object classes the change views tell apart.</summary>
    public static class NetworkConstants
    {
        public const string TYPE_USER = "user";
        public const string TYPE_GROUP = "group";
        public const string TYPE_ORGANISATIONUNIT = "organizationalUnit";
    }

    public static class Constants
    {
        /// <summary>Separates the parts of a canonical name (corp.local/Users/John).</summary>
        public const string PATH_DIVIDER = "/";
    }
}

namespace Ellavan.SQLA.Library
{
    public static class Constants
    {
        public const string MasterDbName = "master";

        /// <summary>
        /// The application name the engine's connections give SQL Server.
        /// </summary>
        public const string SqlaNameForSql = "Ellavan SQL Auditor";

        // Attribute names of the REST API data classification receiver's node.
        public const string RestApiDcServerUrl = "ServerUrl";
        public const string RestApiDcAccount = "Account";
        public const string RestApiDcDomain = "Domain";
        public const string PasswordStringHandler = "Password";
    }
}

namespace Ellavan.PEA.Library
{
    /// <summary>
    /// Node and attribute names of the configuration store, as the inactive user tracker (065)
    /// names them in the same store.
    /// </summary>
    internal static class c
    {
        public const string ROOT_SYSTEM = "/Root/Audit";
        public const string ROOT_SYS_INFO = "AccountTarget";
        public const string ROOT_COLLECTOR_SETTINGS = "/Root/Audit/Data collection";
        public const string CommonSettingsStr = "Data collection";
        public const string ManagedObjects = "Managed Objects";
        public const string StorageAccountStr = "Account_Options";
        public const string DefaultLogon = "Use_Common_Account";
        public const string LOGIN_ATTR = "Account_Name";
        public const string PASSWORD_ATTR = "Account_Password";
        public const string NAME_ATTR = "Name";
        public const string MO_TYPE_ATTR = "ManagedObject_Type";
        public const string SigningAndSealingAttribute = "SigningAndSealing";
        public const string SmtpServer = "SMTP_Host";
        public const string SmtpPort = "SMTP_Port";
        public const string SmtpUserFrom = "SMTP_UserFrom";
        public const string SmtpAuth = "SMTP_Authentication";
        public const string SmtpUseSSL = "SMTP_SSLStatus";
    }

    internal static class Util
    {
        /// <summary>
        /// The form managed-object GUIDs take as node names: "{...}", as 065 writes them.
        /// </summary>
        public const string CurrentCulture = "B";
    }
}

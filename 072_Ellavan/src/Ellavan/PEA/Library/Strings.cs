namespace Ellavan.PEA.Library
{
    /// <summary>
    /// Report texts, HTML cell formats and the template property names CReport fills itself.
    /// </summary>
    internal static class Strings
    {
        public const string AuditorCoreMessagesInsteadPwc = "AuditorCoreMessagesInsteadPwc";
        public const string PwcEmailRequest = "mail";
        public const string PwcPasswordExp = "passwordExpiration";
        /// <summary>
        /// Seven characters: CReport drops that many to get the parent's property name.
        /// </summary>
        public const string PwcPrefPrefix = "parent_";
        public const string TableTDWithMailHyperlink = "{0}<a href=\"mailto:{1}\">{1}</a> ";
        public const string TableTDMouseOverTextMail = "{0}";
        public const string EmailAdressFromProperty = " ({0}): ";
        public const string MailNotSpecifiedTextTd = "not specified";
        public const string DAYS = " days";
        public const string PasswordNwrExpiresWarning = " (the password never expires)";
        public const string StrNDaysToExp_Const = "{0}{1}";
        public const string YOUR_ACCOUNT_WILL_EXPIRE = " days (the account expires)";
        public const string UILinefeed = "\r\n";
        public const string EmailLineFeed = "<br>";
        public const string Inf = "never";
    }

    /// <summary>
    /// Progress and error texts, and the texts of the OU picker.
    /// </summary>
    internal static class Resources
    {
        public const string Send_Admin_Mail_Failed = "Cannot send the report to {0}.";
        public const string Start_notification_with_expired_user_accounts = "Notifying the users whose accounts expire.";
        public const string Send_notification_with_expired_user_accounts_Proceeding_with = "Notifying the users whose accounts expire: {0} of {1}";

        internal static class UserInterface
        {
            public const string Label_OKbutton = "OK";
            public const string Label_Cancelbutton = "Cancel";
            public const string Only_OU_will_be_added = "Only organizational units will be added.";
            public const string Only_OU_can_be_added = "Only organizational units can be added.";
            public const string OU_Selection_Text = "Select an organizational unit.";
            public const string OU_Selection_Title = "Select Organizational Unit";
            public const string OU_Already_Added = "This organizational unit is already in the list.";
            public const string Opviont_types_are_not_supported = "Objects of this type are not supported.";
            public const string Service_Already_Added = "This service is already in the list.";
        }
    }

    /// <summary>
    /// Texts of the OU and object picker.
    /// </summary>
    internal static class OUSSaveLoad
    {
        public static string getProductName() { return Program.RootRegKeyName; }
        public static string getDuplicateItemMessage() { return "This item is already in the list."; }
        public static string getAccountNotFoundMessage() { return "Cannot find {1} in {0}."; }
        public static string getStaticOuLdapString() { return "Select an organizational unit or a container:"; }
        public static string getStaticContainerLdapString() { return "Select Organizational Unit or Container"; }
        public static string getComputerOuLdapString() { return "Select an organizational unit that holds computers:"; }
        public static string getComputerContainerLdapString() { return "Select Computer Container"; }
    }
}

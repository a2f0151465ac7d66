namespace Ellavan.IUT.Library
{
    /// <summary>
    /// This class contains managed object paths in the configuration server.
    /// </summary>
    public static class ConfigServerPaths
    {
        /// <summary>
        /// This is the configuration path in config server hierarcy.
        /// </summary>
        public const string ConfigurationRootName = @"\EllavanAuditor";

        /// <summary>
        /// This is the managed object path in config server hierarcy.
        /// </summary>
        public const string ManagedObjectsRootName = "ManagedObjects";

        /// <summary>
        /// This is the common settings path in config server hierarcy.
        /// </summary>
        public const string CommonSettingsRootName = "CommonSettings";

        /// <summary>
        /// This is the collectors settings path in config server hierarcy.
        /// </summary>
        public const string CollectorsSettingsRootName = "CollectorsSettings";

        /// <summary>
        /// This is the signing and sealing setting in the collectors settings.
        /// Here is the collector service signing and sealing wmi namespace.
        /// </summary>
        public const string CollectorsSettingsSigningAndSealing = "SigningAndSealing";

        /// <summary>
        /// This is the typeGUID attribute name in the managed objects settings.
        /// </summary>
        public const string ManagedObjectTypeGuidAttribute = "TypeGUID";

        /// <summary>
        /// This is the path for all audited objects in the configuration server.
        /// </summary>
        public const string AuditedSystemsRootName = "AuditedSystems";

        /// <summary>
        /// This is the Name attribute which identifies uinque object name
        /// </summary>
        public const string ManagedObjectNameAttribute = "Name";
        
        /// <summary>
        /// This is the name of the node with the product credentials information.
        /// </summary>
        public const string AccountInfoName = "AccountInfo";

        /// <summary>
        /// This is the user name attribute name.
        /// </summary>
        public const string AccountInfoUsernameAttribute = "UserName";

        /// <summary>
        /// This is the user password attribute name.
        /// </summary>
        public const string AccountInfoPasswordAttribute = "Password";

        /// <summary>
        /// This is the name of the node with the product credentials information.
        /// </summary>
        public const string ManagedObjectAccountInfoNode = "AccountInfo";

        /// <summary>
        /// This defines use default account or collector account (work as a service logon).
        /// </summary>
        public const string ManagedObjectUseDefaultAccountAttribute = "DefaultAccount";

        /// <summary>
        /// This is the user name attribute name.
        /// </summary>
        public const string ManagedObjectUserNameAttribute = "UserName";
        
        /// <summary>
        /// This is the user password attribute name.
        /// </summary>
        public const string ManagedObjectPasswordAttribute = "Password";

        /// <summary>
        /// This is the email notifications settings name.
        /// </summary>
        public const string CommonSettingsEmailNotificationsName = "EmailNotifications";

        /// <summary>
        /// ImplicitSsl attribute name.
        /// </summary>
        public const string CommonSettingsEmailNotificationsImplicitSslAttribute = "ImplicitSsl";

        /// <summary>
        /// Email notifications password attribute name.
        /// </summary>
        public const string CommonSettingsEmailNotificationsPasswordAttribute = "Password";

        /// <summary>
        /// Email notifications PortNumber attribute name.
        /// </summary>
        public const string CommonSettingsEmailNotificationsPortNumberAttribute = "PortNumber";

        /// <summary>
        /// Email notifications SenderAddress attribute name.
        /// </summary>
        public const string CommonSettingsEmailNotificationsSenderAddressAttribute = "SenderAddress";

        /// <summary>
        /// Email notifications smtp authentication attribute name.
        /// </summary>
        public const string CommonSettingsEmailNotificationsSmtpAuthenticationAttribute = "SmtpAuthentication";

        /// <summary>
        /// Email notifications smtp server attribute name.
        /// </summary>
        public const string CommonSettingsEmailNotificationsSmtpServerAttribute = "SmtpServer";

        /// <summary>
        /// Email notifications ssl attribute name.
        /// </summary>
        public const string CommonSettingsEmailNotificationsSslAttribute = "Ssl";

        /// <summary>
        /// Email notifications user name attribute name.
        /// </summary>
        public const string CommonSettingsEmailNotificationsUserNameAttribute = "UserName";

        /// <summary>
        /// Legacy AS root path, holding data and settings of version 7 items.
        /// </summary>
        public const string LegacyASRootName = @"\LegacyAuditSystems";

        /// <summary>
        /// This is the name of the node with the product upgrade information.
        /// </summary>
        public const string ManagedObjectUpgradeInfoNode = "UpgradeInfo";

        /// <summary>
        /// This is the path to Atlas agent node with the product upgrade information.
        /// </summary>
        public const string ManagedObjectUpgradeInfoAtlasNode = "Atlas";
    }
}

using Ellavan.AuditCore;
using EllaVan.ChangeReporterConfigurator.Utils;

namespace EllaVan.ChangeReporterConfigurator
{
    /// <summary>
    /// Reads the common settings (audit archive, SMTP, SQL reporting, retention) from their nodes
    /// under Configuration/CommonSettings. An attribute that is not stored keeps the settings
    /// class's default.
    /// </summary>
    internal sealed class ReadWriteConfigStoreMgr
    {
        private readonly IConfigStoreProvider storeProvider;

        private readonly IACNode metaInformationNode;

        private readonly FileRepository repository;

        public ReadWriteConfigStoreMgr(IConfigStoreProvider storeProvider, IACNode metaInformationNode, FileRepository repository)
        {
            this.storeProvider = storeProvider;
            this.metaInformationNode = metaInformationNode;
            this.repository = repository;
        }

        public RepositorySettings ReadAuditArchiveSettings(IACNode node)
        {
            var result = new RepositorySettings();
            result.StoreDataPath = node.GetAttributeString(ConfigStorePaths.AuditArchivePathAttribute, result.StoreDataPath);
            result.LongTermArchivingPeriod = node.GetAttributeInt32(ConfigStorePaths.AuditArchiveRetentionAttribute, result.LongTermArchivingPeriod);
            result.SessionRetension = node.GetAttributeInt32(ConfigStorePaths.AuditArchiveSessionRetentionAttribute, result.SessionRetension);
            return result;
        }

        public SMTPSettings ReadSmtpSettings(IACNode node)
        {
            var result = new SMTPSettings();
            result.ServerName = node.GetAttributeString(ConfigStorePaths.SmtpServerAttribute, result.ServerName);
            result.Port = node.GetAttributeInt32(ConfigStorePaths.SmtpPortAttribute, result.Port);
            result.FromAddress = node.GetAttributeString(ConfigStorePaths.SmtpFromAddressAttribute, result.FromAddress);
            result.UseSmtpAuthChecked = node.GetAttributeBool(ConfigStorePaths.SmtpUseAuthenticationAttribute, result.UseSmtpAuthChecked);
            result.UserName = node.GetAttributeString(ConfigStorePaths.SmtpUserNameAttribute, result.UserName);
            result.UnencryptedUserPassword = node.GetAttributeString(ConfigStorePaths.SmtpPasswordAttribute, result.UnencryptedUserPassword);
            result.UseSSL = node.GetAttributeBool(ConfigStorePaths.SmtpUseSslAttribute, result.UseSSL);
            result.UseSSLImpliced = node.GetAttributeBool(ConfigStorePaths.SmtpUseImplicitSslAttribute, result.UseSSLImpliced);
            return result;
        }

        /// <summary>
        /// The default database name comes from MetaInformation/DefaultSettings/ReportingSettings
        /// when the meta store holds it.
        /// </summary>
        public SQLReportingSettings ReadSQLReportingSettings(IACNode node)
        {
            var result = new SQLReportingSettings();
            result.SQLReportingEnabled = node.GetAttributeBool(ConfigStorePaths.SQLReportingSettingsEnabledAttribute, result.SQLReportingEnabled);
            result.SQLServer = node.GetAttributeString(ConfigStorePaths.SQLReportingSettingsSqlServerInstanceAttribute, result.SQLServer);
            result.DataBase = node.GetAttributeString(ConfigStorePaths.SQLReportingSettingsDatabaseAttribute, result.DataBase);
            result.IsIntegratedSecurityEnabled = node.GetAttributeBool(ConfigStorePaths.SQLReportingSettingsWindowsAuthenticationAttribute, result.IsIntegratedSecurityEnabled);
            result.User = node.GetAttributeString(ConfigStorePaths.SQLReportingSettingsUsernameAttribute, result.User);
            result.Password = node.GetAttributeString(ConfigStorePaths.SQLReportingSettingsPasswordAttribute, result.Password);
            result.SRSReportServer = node.GetAttributeString(ConfigStorePaths.SQLReportingSettingsReportServerUrlAttribute, result.SRSReportServer);
            result.SRSReportManager = node.GetAttributeString(ConfigStorePaths.SQLReportingSettingsReportManagerUrlAttribute, result.SRSReportManager);
            result.ReportServerUserName = node.GetAttributeString(ConfigStorePaths.SQLReportingSettingsReportServerUserNameAttribute, result.ReportServerUserName);
            result.ReportServerPassword = node.GetAttributeString(ConfigStorePaths.SQLReportingSettingsReportServerPasswordAttribute, result.ReportServerPassword);

            var reportingDefaults = this.metaInformationNode
                .CheckChildByName(ConfigStorePaths.MetaInformationDefaultSettingsName)?
                .CheckChildByName(ConfigStorePaths.MetaInformationDefaultSettingsReportingSettingsNode);
            if (reportingDefaults != null)
            {
                result.DefaultDatabaseName = reportingDefaults.GetAttributeString(ConfigStorePaths.MetaInformationDefaultSettingsDefaultDatabaseName, null);
            }

            return result;
        }

        public RetentionSettings ReadDatabaseRetentionSettings(IACNode node)
        {
            var result = new RetentionSettings();
            result.Enabled = node.GetAttributeBool(ConfigStorePaths.RetentionEnabledAttribute, result.Enabled);
            result.StoreDays = node.GetAttributeInt32(ConfigStorePaths.RetentionDaysAttribute, result.StoreDays);
            return result;
        }
    }
}

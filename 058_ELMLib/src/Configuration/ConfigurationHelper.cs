/*
 * Static entry points that read and write config-server settings through ConfigurationManager.
 * They cover managed-object credentials in the legacy tree, common SMTP settings, SQL reporting
 * settings and lookup of a GUID by name. Each method builds its own ConfigurationManager from the
 * ConfigServerFactory instance and disposes the nodes it retrieves. Several lookups go through
 * ConfigurationManager helpers that add any missing child nodes, so even a read can add nodes.
 * Only SaveCredentialsToLegacyRoot calls Store.
 */
using Ellavan.AuditCore;
using System;
using System.Xml.Serialization;

namespace ELMLib.Configuration
{
    public class ConfigurationHelper
    {
        #region External calls
        /// <summary>
        /// The account node is added with empty Username and Password if it is absent. The new
        /// values are then written back with Store in update mode.
        /// </summary>
        public static void SaveCredentialsToLegacyRoot(Guid moGuid, string userName, string password)
        {
            var cs = ConfigServerFactory.GetInstance();
            var ccm = new ConfigurationManager(cs);
            using (var accountNode = ccm.GetLegacyMOAccountNode(moGuid))
            {
                accountNode.SetAttribute("Username", userName);
                accountNode.SetAttribute("Password", password);
                cs.Store(accountNode, EnumStoreMode.esmUpdate);
            }
        }

        /// <summary>
        /// GetLegacyMONode looks up ManagedObjects/1/0/{guid} without adding nodes. If that lookup
        /// returns null, nothing is deleted.
        /// </summary>
        public static void RemoveLegacyMONode(Guid moGuid)
        {
            var cs = ConfigServerFactory.GetInstance();
            var ccm = new ConfigurationManager(cs);
            using (var moNode = ccm.GetLegacyMONode(moGuid))
            {
                if (null != moNode)
                    cs.DeleteByPath(moNode.Path);
            }
        }

        public static PrivaLio.ISMTPSettings GetCommonSMTPSettings()
        {
            string smtpServer;
            PrivaLio.ISMTPSettings smtpSettings;

            var ccm = new ConfigurationManager(ConfigServerFactory.GetInstance());
            using (var commonSettingsNode = ccm.GetSMTPSettingsNode())
            {
                // A missing SMTP node or an empty SMTPServer makes the method return null, so
                // callers must handle null. The other attributes are read only once a server name
                // exists.
                smtpServer = commonSettingsNode == null ? null : commonSettingsNode.GetAttributeString("SMTPServer", string.Empty);
                if (string.IsNullOrEmpty(smtpServer))
                    return null;

                // Username and Password default to empty. Port and the three flags are read
                // without defaults.
                smtpSettings = new PrivaLio.SMTPSettings
                {
                    SmtpServer = smtpServer,
                    SmtpPort = commonSettingsNode.GetAttributeInt32("SMTPPort"),
                    SmtpUserFrom = commonSettingsNode.GetAttributeString("SMTPFrom"),
                    SmtpAuth = commonSettingsNode.GetAttributeBool("SMTPAuthentication"),
                    SmtpUseSSL = commonSettingsNode.GetAttributeBool("SMTPUseSSL"),
                    UseSSLImplicit = commonSettingsNode.GetAttributeBool("UseSSLImplicit"),
                    SmtpUserName = commonSettingsNode.GetAttributeString("Username", string.Empty),
                    SmtpPass = commonSettingsNode.GetAttributeString("Password", string.Empty)
                };
            }
            return smtpSettings;
        }

        /// <summary>
        /// GetLegacyMOAccountNode adds an Account node with empty attributes when one is missing. A
        /// managed object with no stored account therefore yields empty values rather than a
        /// missing node.
        /// </summary>
        public static Credentials GetCredentialsFromLegacyRoot(Guid moGuid)
        {
            var creds = new Credentials();
            var ccm = new ConfigurationManager(ConfigServerFactory.GetInstance());
            using (var managedObjectNode = ccm.GetLegacyMOAccountNode(moGuid))
            {
                creds.Login = managedObjectNode.GetAttributeString("Username");
                creds.Password = managedObjectNode.GetAttributeString("Password");
            }
            return creds;
        }

        public static SQLReportingSettings GetSqlReportingSettings()
        {
            var settings = new SQLReportingSettings();
            var ccm = new ConfigurationManager(ConfigServerFactory.GetInstance());
            using (var reportingSettingsRootNode = ccm.GetLegacyReportingSettingsRootNode())
            using (var commonSettingsNode = ccm.GetSQLReportingSettingsNode())
            {
                // Enabled and DataBase always come from the legacy reporting node. The server and
                // login come from the common SQLReportingSettings node when
                // UseReportingSQLServerDefinedInCommonSettings is true or absent, because its
                // default is true. Otherwise they come from the legacy node itself.
                settings.Enabled = reportingSettingsRootNode.GetAttributeBool("EnableReporting", false);
                settings.DataBase = reportingSettingsRootNode.GetAttributeString("ReportingDatabase", string.Empty);
                if (reportingSettingsRootNode.GetAttributeBool("UseReportingSQLServerDefinedInCommonSettings", true))
                {
                    settings.SQLServer = commonSettingsNode.GetAttributeString("SQLServerName", string.Empty);
                    settings.IsIntegratedSecurityEnabled = commonSettingsNode.GetAttributeBool("IsIntegratedSecurityEnabled", false);
                    settings.User = commonSettingsNode.GetAttributeString("Username", string.Empty);
                    settings.Password = commonSettingsNode.GetAttributeString("Password", string.Empty);
                }
                else
                {
                    settings.SQLServer = reportingSettingsRootNode.GetAttributeString("SQLServerName", string.Empty);
                    settings.IsIntegratedSecurityEnabled = reportingSettingsRootNode.GetAttributeBool("IsIntegratedSecurityEnabled", false);
                    settings.User = reportingSettingsRootNode.GetAttributeString("Username", string.Empty);
                    settings.Password = reportingSettingsRootNode.GetAttributeString("Password", string.Empty);
                }
            }
            return settings;
        }
        #endregion

        /// <summary>
        /// Checks each legacy managed-object child by following its child "0" and then that node's
        /// child "1". It compares the Name attribute there with the argument, ignoring case. On the
        /// first match the child's key is parsed as a Guid, which throws FormatException if the key
        /// is not in GUID form.
        /// </summary>
        public static Guid GetMoGuidByNameFromLegacy(string name)
        {
            // When nothing matches, the result is a new random GUID, not Guid.Empty. A miss cannot
            // be detected by comparing with Guid.Empty, and it gives a different value on every
            // call.
            Guid result = Guid.NewGuid();
            var ccm = new ConfigurationManager(ConfigServerFactory.GetInstance());
            using (var managedObjectsNode = ccm.GetLegacyManagedObjectsNode())
                foreach (var moNode in managedObjectsNode.GetChildrenDict())
                {
                    // The continue statements leave the using blocks, so the child nodes are still
                    // disposed.
                    using (var managedObjectTypeNode = moNode.Value.CheckChildByName("0"))
                    {
                        if (managedObjectTypeNode == null)
                            continue;
                        using (var moAppetiteNode = managedObjectTypeNode.CheckChildByName("1"))
                        {
                            if (moAppetiteNode == null)
                                continue;
                            if (moAppetiteNode.GetAttributeString("Name", string.Empty)
                                .Equals(name, StringComparison.OrdinalIgnoreCase))
                            {
                                result = new Guid(moNode.Key);
                                break;
                            }
                        }
                    }
                }
            return result;
        }
    }
}

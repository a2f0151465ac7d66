using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using Configuration;
using Ellavan.AuditCore;
using Ellavan.UAVR.Common.EventLog;
using Ellavan.UAVR.ConfigurationModel;
using UAVR.Common;

namespace Ellavan.UAVR.ConfigServer
{
    /// <summary>
    /// Reads the UAVR server's settings from the configuration server (node layout in
    /// ConfigSettingsConstants). Each Get… retrieves its nodes anew.
    /// </summary>
    public class ConfigurationHelper
    {
        private readonly ILogger _logger;

        /// <summary>
        /// Failures are thrown to the caller, which logs them and writes its events.
        /// </summary>
        public ConfigurationHelper(ILogger logger, ILogWriter logWriter)
        {
            _logger = logger;
        }

        private static IConfigServer Server => ConfigServerFactory.GetInstance();

        public AuditArchiveSettings GetAuditArchiveSettings()
        {
            return new AuditArchiveSettings(
                Server.RetrieveByPathIfExists(ConfigSettingsConstants.AuditArchiveSettingsPath),
                Server.RetrieveByPathIfExists(ConfigSettingsConstants.AuditArchiveStoragePath));
        }

        public AuditArchiveCredentials GetAuditArchiveCredentials()
        {
            return new AuditArchiveCredentials(Server.RetrieveByPathIfExists(ConfigSettingsConstants.AuditArchiveAccountPath));
        }

        public UavrCommonConfigurationSettings GetUavrCommonConfigurationSettings()
        {
            return new UavrCommonConfigurationSettings(Server.RetrieveByPathIfExists(ConfigSettingsConstants.UavrSettingsPath));
        }

        /// <summary>
        /// The default account of the managed objects; null when none is stored.
        /// </summary>
        public SecuredAccount GetDefaultAccount()
        {
            using (IACNode node = Server.RetrieveByPathIfExists(ConfigSettingsConstants.DefaultAccountPath))
            {
                return node == null ? null : ReadAccount(node);
            }
        }

        /// <summary>
        /// The managed objects with an enabled UAVR audited system.
        /// </summary>
        public IEnumerable<IACNode> GetAllManagedObjectNodesWithUavr()
        {
            var result = new List<IACNode>();
            IACNode managedObjects = Server.RetrieveByPathIfExists(ConfigSettingsConstants.ManagedObjectsPath);
            for (uint i = 0; managedObjects != null && i < managedObjects.ChildCount; i++)
            {
                IACNode mo = managedObjects.GetChildByIndex(i);
                IACNode uavr = mo.CheckChildByName(ConfigSettingsConstants.AuditedSystemsNode)?.CheckChildByName(ConfigSettingsConstants.CollectorGuid);
                if (uavr != null && uavr.GetAttributeBool(ConfigSettingsConstants.EnabledAttribute, true))
                {
                    result.Add(mo);
                }
            }
            _logger.Debug("{0} managed object(s) with UAVR found.", result.Count);
            return result;
        }

        public UavrConfigurationNode GetConfigByManagedObjectGuid(string moGuid)
        {
            IACNode mo = Server.RetrieveByPath(ConfigSettingsConstants.ManagedObjectsPath + "/" + moGuid);
            IACNode uavr = mo.GetChildByName(ConfigSettingsConstants.AuditedSystemsNode).GetChildByName(ConfigSettingsConstants.CollectorGuid);
            return new UavrConfigurationNode(mo, uavr);
        }

        /// <summary>
        /// The managed object's stored ServerConfiguration; a disabled managed object gives a
        /// disabled configuration.
        /// </summary>
        public ServerConfiguration GetServerConfiguration(UavrConfigurationNode uavrConfigNode, IACNode moNode)
        {
            var serializer = new XmlSerializer(typeof(ServerConfiguration));
            ServerConfiguration configuration;
            using (var reader = new StringReader(uavrConfigNode.RawConfiguration))
            {
                configuration = (ServerConfiguration)serializer.Deserialize(reader);
            }
            if (!moNode.GetAttributeBool(ConfigSettingsConstants.EnabledAttribute, true))
            {
                configuration.configurationEnabled = false;
            }
            return configuration;
        }

        /// <summary>
        /// The managed object's computer sources, each with the managed object's account (the
        /// default account unless its AccountInfo says otherwise).
        /// </summary>
        public IEnumerable<IComputerSource2> GetComputers(IACNode moNode)
        {
            IACNode accountInfo = moNode.CheckChildByName(ConfigSettingsConstants.AccountInfoNode);
            SecuredAccount account = accountInfo == null || accountInfo.GetAttributeBool(ConfigSettingsConstants.UseDefaultAccountAttribute, true)
                ? GetDefaultAccount()
                : ReadAccount(accountInfo);

            var result = new List<IComputerSource2>();
            IACNode items = moNode.CheckChildByName(ConfigSettingsConstants.ComputerCollectionItemsNode);
            for (uint i = 0; items != null && i < items.ChildCount; i++)
            {
                result.Add(ComputerSources.Create(items.GetChildByIndex(i), account));
            }
            return result;
        }

        private static SecuredAccount ReadAccount(IACNode node)
        {
            return new SecuredAccount(
                node.GetAttributeString(ConfigSettingsConstants.UserNameAttribute, string.Empty),
                node.GetAttributeString(ConfigSettingsConstants.PasswordAttribute, string.Empty));
        }
    }
}

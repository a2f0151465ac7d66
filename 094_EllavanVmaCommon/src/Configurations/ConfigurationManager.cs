/*
 * Reads audit-collection settings for one managed object out of a hierarchical configuration store
 * reached through IConfigServer, and assembles them into task, host, repository, database,
 * archive, notification and usage settings. Every lookup walks down from the configuration root
 * node, and each intermediate node is fetched once and kept in a field, so later calls reuse that
 * node instead of asking the server again. The per-object caches are filled from the first
 * managed-object GUID that reaches them, so an instance works on a single managed object. Scope
 * items are found under that object's collector node, either by node name or by audit item
 * attribute. A missing object, collector or scope item raises a dedicated not-found exception.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security;
using Ellavan.AuditCore;

namespace Ellavan.Vma.Common.Configurations
{
    /// <summary>
    /// The configuration manager is responsible for retrieving the requested configuration.
    /// </summary>
    public sealed class ConfigurationManager : IConfigurationManager, IDisposable
    {
        /// <summary>
        /// Local data path passed in by the caller; it is copied as-is into every
        /// RepositoryConfiguration, unlike the other repository values, which come from the store.
        /// </summary>
        private readonly string _storeDataPath;

        /// <summary>
        /// Store used for the initial root retrieval, for updates in SetCollectorConfiguration and
        /// for deletions by path.
        /// </summary>
        private readonly IConfigServer _configServer;

        /// <summary>
        /// Root of the cache chain: every other cached node below is reached from this one, so it
        /// is fetched before any other node.
        /// </summary>
        private IACNode _configurationNode;

        private IACNode _managedObjectsNode;

        /// <summary>
        /// Filled on the first call to GetManagedObject and returned afterwards for any moGuid, so
        /// nodes derived from it (audited systems, emails, summary notification, collector, scope
        /// items) all belong to that first object.
        /// </summary>
        private IACNode _managedObjectNode;

        private IACNode _auditedSystemsNode;

        private IACNode _auditArchveSettingsNode;

        private IACNode _commonSettingsNode;

        private IACNode _metaInfoNode;

        private IACNode _collectorsNode;

        private IACNode _shortTermArchiveNode;

        private IACNode _sumNotNode;

        private IACNode _emailsNode;

        private IACNode _scopeItemsNode;

        /// <summary>
        /// Cached collector node of the first managed object; GetScopeItemsNode and
        /// GetStateInTimeConfiguration both start from it.
        /// </summary>
        private IACNode _collectorNode;

        public ConfigurationManager(IConfigServer configurationServer, string storeDataPath)
        {
            _storeDataPath = storeDataPath;
            _configServer = configurationServer;
        }

        /// <summary>
        /// The null checks skip nodes that were never fetched because no earlier call needed them;
        /// each cached field starts out null until its getter runs.
        /// </summary>
        public void Dispose()
        {
            if (_configurationNode != null)
                _configurationNode.Dispose();
            if (_managedObjectsNode != null)
                _managedObjectsNode.Dispose();
            if (_managedObjectNode != null)
                _managedObjectNode.Dispose();
            _auditedSystemsNode?.Dispose();
            _auditArchveSettingsNode?.Dispose();
            _commonSettingsNode?.Dispose();
            _shortTermArchiveNode?.Dispose();
            _emailsNode?.Dispose();
            _scopeItemsNode?.Dispose();
            _collectorNode?.Dispose();
        }

        /// <summary>
        /// Builds the per-scope-item task. GetScopeItemById runs first and walks object, audited
        /// systems, collector and scope items, so a missing object or item throws before any other
        /// settings are read. The task key is Path.Combine of the two ids, e.g. "mo1" and "item7"
        /// give "mo1\item7" on Windows.
        /// </summary>
        public TaskInfo GetConfiguration(string managedObjectGuid, string itemId, bool isSit)
        {
            var (name, itemPath) = GetScopeItemById(managedObjectGuid, itemId);
            var collectorConfiguration = GetCollectorConfiguration(managedObjectGuid, itemId);
            string managedObjectName = GetManagedObjectName(managedObjectGuid);
            var result = new TaskInfo(collectorConfiguration, managedObjectGuid,
                managedObjectName, Path.Combine(managedObjectGuid, itemId), name, itemPath, isSit)
            {
                RepositoryConfiguration = GetRepositoryConfiguration(),
                AuditArchiveConfiguration = GetAuditArchiveConfiguration()
            };
            return result;
        }

        /// <summary>
        /// Builds the whole-host view: every scope item, the shared repository settings, the object
        /// name, summary-notification settings and the state-in-time flag.
        /// </summary>
        public HostInfo GetConfiguration(string managedObjectGuid)
        {
            var scopeItems = GetScopeItems(managedObjectGuid);
            var repositoryConfiguration = GetRepositoryConfiguration();
            string moName = GetManagedObjectName(managedObjectGuid);
            var sumNotConfiguration = GetSummarySendConfig(managedObjectGuid);
            var stateInTimeConfiguration = GetStateInTimeConfiguration(managedObjectGuid);
            return new HostInfo(managedObjectGuid, moName, scopeItems, repositoryConfiguration,
                sumNotConfiguration, stateInTimeConfiguration);
        }

        /// <summary>
        /// Deletes by the node's Path through the server; the node objects cached in this instance
        /// are left as they are.
        /// </summary>
        public void DeleteConfiguration(IACNode moNode)
        {
            _configServer.DeleteByPath(moNode.Path);
        }

        public CollectorConfiguration GetCollectorConfiguration(string managedObjectGuid, string itemId)
        {
            // The scope item node is disposed when the builder returns, while the managed object
            // and collector nodes passed alongside it stay cached for reuse.
            using (IACNode scopeItemNode = GetScopeItemNodeById(managedObjectGuid, itemId))
            {
                return CollectorConfigurationBuilder.Build(GetManagedObject(managedObjectGuid),
                    GetCollectorNode(managedObjectGuid), scopeItemNode);
            }
        }

        public void SetCollectorConfiguration(IACNode collectorNode, CollectorConfiguration configuration)
        {
            // The values are written into the node first and then persisted with update mode;
            // storing before Update would persist the node's old values.
            CollectorConfigurationBuilder.Update(collectorNode, configuration);
            _configServer.Store(collectorNode, EnumStoreMode.esmUpdate);
        }

        public Dictionary<string, string> GetScopeItems(string moGuid)
        {
            // Keys are scope item node names and values their audit item attribute; ToDictionary
            // throws ArgumentException if two nodes share a name.
            return GetAllScopeItemNodes(moGuid).ToDictionary(i => i.Name, i => i.GetAttributeString(CommonConfigStorePaths.ScopeItemAuditItemAttribute));
        }

        /// <summary>
        /// Independent of any managed object: the long-term path, retention and session retention
        /// come from the audit archive settings node under common settings.
        /// </summary>
        public RepositoryConfiguration GetRepositoryConfiguration()
        {
            return new RepositoryConfiguration
            {
                StoreDataPath = _storeDataPath,
                LongTermStoreDataPath = GetAuditArchiveSettingsNode().GetAttributeString(CommonConfigStorePaths.AuditArchivePathAttribute),
                LongTermArchivingPeriod = GetAuditArchiveSettingsNode().GetAttributeInt32(CommonConfigStorePaths.AuditArchiveRetentionAttribute),
                SessionRetension = GetAuditArchiveSettingsNode().GetAttributeInt32(CommonConfigStorePaths.AuditArchiveSessionRetentionAttribute)
            };
        }

        public StateInTimeConfiguration GetStateInTimeConfiguration(string moId)
        {
            // CheckChildByName gives null when the state-in-time node is absent; the
            // null-conditional and the null test then make Enabled false, as does a missing
            // enabled attribute.
            using (IACNode stateInTimeNode = GetCollectorNode(moId).CheckChildByName(CommonConfigStorePaths.AuditedSystemStateInTimeNodeName))
            {
                IACNodeAttribute enabledAttr = stateInTimeNode?.CheckAttribute(CommonConfigStorePaths.AuditedSystemStateInTimeEnabledAttribute);
                return new StateInTimeConfiguration
                {
                    Enabled = enabledAttr != null && enabledAttr.GetBool()
                };
            }
        }
        
        /// <summary>
        /// Combines global and per-object SQL reporting settings, starting from Enabled = false so
        /// a missing global node keeps reporting off whatever the object node says.
        /// </summary>
        public DatabaseConfiguration GetDatabaseConfiguration(string moId)
        {
            var result = new DatabaseConfiguration
            {
                Enabled = false
            };
            using (IACNode globalNode = GetCommonSettings().CheckChildByName(CommonConfigStorePaths.SQLReportingSettingsRootName))
            {
                if (globalNode != null)
                {
                    result.Enabled = globalNode.GetAttributeBool(CommonConfigStorePaths.SQLReportingSettingsEnabled);
                    result.WindowsAuthentication = globalNode.GetAttributeBool(CommonConfigStorePaths.SQLReportingSettingsWindowsAuthentication);
                    result.Database = globalNode.GetAttributeString(CommonConfigStorePaths.SQLReportingSettingsDatabase);
                    result.SqlServerInstance = globalNode.GetAttributeString(CommonConfigStorePaths.SQLReportingSettingsSqlServerInstance);
                    result.UserName = globalNode.GetAttributeString(CommonConfigStorePaths.SQLReportingSettingsUsername);
                    result.Password = SecureStringServices.StringToSecureString(globalNode.GetAttributeString(CommonConfigStorePaths.SQLReportingSettingsPassword));
                }
            }
            // Object-level values override global ones. Enabled is ANDed, so global true with
            // object false gives false, and global false stays false. Database is always replaced,
            // while user name and password are replaced only when the object does not use the
            // defaults. WindowsAuthentication and SqlServerInstance come only from the global
            // node.
            using (IACNode moNode = GetManagedObject(moId).CheckChildByName(CommonConfigStorePaths.SQLReportingSettingsRootName))
            {
                if (moNode != null)
                {
                    result.Enabled &= moNode.GetAttributeBool(CommonConfigStorePaths.SQLReportingSettingsEnabled);
                    result.Database = moNode.GetAttributeString(CommonConfigStorePaths.SQLReportingSettingsDatabase);
                    if (!moNode.GetAttributeBool(CommonConfigStorePaths.SQLReportingSettingsUseDefault))
                    {
                        result.UserName = moNode.GetAttributeString(CommonConfigStorePaths.SQLReportingSettingsUsername);
                        result.Password = SecureStringServices.StringToSecureString(moNode.GetAttributeString(CommonConfigStorePaths.SQLReportingSettingsPassword));
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Both flags are read from the same cached summary notification node; the recipients come
        /// from the object's emails node.
        /// </summary>
        public SummaryNotificationConfiguration GetSummarySendConfig(string managedObjectGuid)
        {
            SummaryNotificationConfiguration result = new SummaryNotificationConfiguration
            {
                CompressAttachment = GetSummaryNotificationNode(managedObjectGuid)
                    .GetAttributeBool(CommonConfigStorePaths.SummaryNotificationCompressAttachmentsAttribute, false),
                SendChangesInAttachment = GetSummaryNotificationNode(managedObjectGuid)
                    .GetAttributeBool(CommonConfigStorePaths.SummaryNotificationUseAttachmentsAttribute, false),
                EmailRecipients = GetEmailRecipientsDictionary(managedObjectGuid)
            };

            return result;
        }

        public AuditArchiveConfiguration GetAuditArchiveConfiguration()
        {
            // Reads archive tuning values from the collectors node under meta information;
            // BulkNodeCount is taken from the activity record count attribute.
            var metaCollectorNode = GetMetaCollectorNode();
            var result = new AuditArchiveConfiguration()
            {
                BulkNodeCount = metaCollectorNode.GetAttributeInt32(CommonConfigStorePaths.MetaInformation.Collectors.ActivityRecordCount),
                CopyRetryCount = metaCollectorNode.GetAttributeInt32(CommonConfigStorePaths.MetaInformation.Collectors.AuditArchiveCopyRetryCount),
                CopyRetryDelayMilliseconds = metaCollectorNode.GetAttributeInt32(CommonConfigStorePaths.MetaInformation.Collectors.AuditArchiveCopyRetryDelayMilliseconds),
                CopyRetryDelayMultiplier = metaCollectorNode.GetAttributeInt32(CommonConfigStorePaths.MetaInformation.Collectors.AuditArchiveCopyRetryDelayMultiplier)
            };
            return result;
        }

        /// <summary>
        /// Maps each recipient address to its enabled flag; Add throws ArgumentException when two
        /// recipient nodes hold the same address.
        /// </summary>
        public Dictionary<string, bool> GetEmailRecipientsDictionary(string moGuid)
        {
            var dict = new Dictionary<string, bool>();
            foreach (var node in GetEmailRecipients(moGuid))
            {
                dict.Add(node.GetAttributeString(CollectorConfigStorePaths.EmailValueAttribute),
                    node.GetAttributeBool(CollectorConfigStorePaths.EmailEnabledAttribute));
            }

            return dict;
        }

        public bool IsUsageStatisticsEnabled()
        {
            // Gives false when the usage statistics node is missing; the trailing ?? turns the
            // null from the null-conditional call into false.
            using (IACNode usageStatisticsNode = GetConfigurationNode().CheckChildByName(CommonConfigStorePaths.UsageStatistics))
                return usageStatisticsNode?.GetAttributeBool(CommonConfigStorePaths.UsageStatisticsEnabledAttribute, false) ?? false;
        }

        /// <summary>
        /// Writes the object name followed by full text dumps of its collector and emails nodes to
        /// the trace listeners.
        /// </summary>
        public void TraceManagedObject(string moGuid)
        {
            Trace.TraceInformation("ManagedObject: " + GetManagedObjectName(moGuid));
            Trace.TraceInformation(GetCollectorNode(moGuid).ToStringPresentation(true));
            Trace.TraceInformation(GetEmailsNode(moGuid).ToStringPresentation(true));
        }

        public void TraceScopeItem(string moGuid, string itemId, string itemName)
        {
            Trace.TraceInformation("ManagedObject: " + GetManagedObjectName(moGuid));
            Trace.TraceInformation(GetCollectorNode(moGuid).ToStringPresentation(true));
            Trace.TraceInformation("ScopeItem: " + itemName);
            // Only this scope item node is disposed after tracing; the collector node stays
            // cached.
            using (IACNode node = GetScopeItemNodeById(moGuid, itemId))
                Trace.TraceInformation(node.ToStringPresentation(true));
        }

        public string GetManagedObjectName(string moGuid)
        {
            return GetManagedObject(moGuid).GetAttributeString(CommonConfigStorePaths.ManagedObjectNameAttribute);
        }

        /// <summary>
        /// Despite the parameter name, the match is made on the scope item's audit item attribute,
        /// case-insensitively, and the result pairs the node name with that attribute.
        /// </summary>
        public (string name, string path) GetScopeItemByName(string moGuid, string serverName)
        {
            using (IACNode node = GetScopeItemNodeByPath(moGuid, serverName))
                return (node.Name, node.GetAttributeString(CommonConfigStorePaths.ScopeItemAuditItemAttribute));
        }

        public (string name, string path) GetScopeItemById(string moGuid, string itemId)
        {
            using (IACNode node = GetScopeItemNodeById(moGuid, itemId))
                return (node.Name, node.GetAttributeString(CommonConfigStorePaths.ScopeItemAuditItemAttribute));
        }

        private IACNode GetConfigurationNode()
        {
            // The assignment inside the ?? expression stores the retrieved root so the server is
            // asked only once per instance.
            return (_configurationNode ?? 
                (_configurationNode = _configServer.RetrieveByPath(CommonConfigStorePaths.ConfigurationRootName)));
        }

        private IACNode GetManagedObjects()
        {
            return (_managedObjectsNode ?? 
                (_managedObjectsNode = GetConfigurationNode().GetChildByName(CommonConfigStorePaths.ManagedObjectsRootName)));
        }

        private IACNode GetManagedObject(string moGuid)
        {
            // CheckChildByName is used to test for the object first so that an absent GUID raises
            // ManagedObjectNotFoundException naming it.
            if (_managedObjectNode == null)
            {
                if (GetManagedObjects().CheckChildByName(moGuid) == null)
                    throw new ManagedObjectNotFoundException(moGuid);
                _managedObjectNode = GetManagedObjects().GetChildByName(moGuid);
            }

            return _managedObjectNode;
        }

        private IACNode GetAuditedSystems(string moGuid)
        {
            // Same lazy pattern as the other getters: the cached node is kept, else it is fetched
            // and stored in one expression.
            return (_auditedSystemsNode = 
                _auditedSystemsNode ?? GetManagedObject(moGuid).GetChildByName(CommonConfigStorePaths.AuditedSystemsRootName));
        }

        private IACNode GetAuditArchiveSettingsNode()
        {
            return (_auditArchveSettingsNode =
                _auditArchveSettingsNode ?? GetCommonSettings().GetChildByName(CommonConfigStorePaths.AuditArchiveSettingsRootName));
        }

        private IACNode GetCommonSettings()
        {
            return (_commonSettingsNode = 
                _commonSettingsNode ?? GetConfigurationNode().GetChildByName(CommonConfigStorePaths.CommonSettingsRootName));
        }

        /// <summary>
        /// Caches the meta information node, which is the parent of the collectors node read by
        /// GetAuditArchiveConfiguration.
        /// </summary>
        private IACNode GetDataNode()
        {
            return (_metaInfoNode = 
                _metaInfoNode ?? GetConfigurationNode().GetChildByName(CommonConfigStorePaths.MetaInformation.Name));
        }

        private IACNode GetMetaCollectorNode()
        {
            return (_collectorsNode = 
                _collectorsNode ?? GetDataNode().GetChildByName(CommonConfigStorePaths.MetaInformation.Collectors.Name));
        }

        private IACNode GetShortTermArchiveNode()
        {
            return (_shortTermArchiveNode = 
                _shortTermArchiveNode ?? GetCommonSettings().GetChildByName(CommonConfigStorePaths.ShortTermArchiveNodeName));
        }

        /// <summary>
        /// The node is cached after the first call, so GetSummarySendConfig reads both attributes
        /// from one node fetched once.
        /// </summary>
        private IACNode GetSummaryNotificationNode(string moGuid)
        {
            return (_sumNotNode =
                _sumNotNode ?? GetManagedObject(moGuid).GetChildByName(CommonConfigStorePaths.SummaryNotificationRootName));
        }

        private IACNode GetEmailsNode(string moGuid)
        {
            return (_emailsNode = 
                _emailsNode ?? GetManagedObject(moGuid).GetChildByName(CommonConfigStorePaths.ManagedObjectEmailsName));
        }

        private IACNode GetScopeItemsNode(string moGuid)
        {
            return (_scopeItemsNode =
                _scopeItemsNode ?? GetCollectorNode(moGuid).GetChildByName(CommonConfigStorePaths.ScopeItemsRootName));
        }

        private IACNode GetCollectorNode(string moGuid)
        {
            // The collector is looked up under the fixed CollectorGuid name, not under anything
            // derived from moGuid; moGuid only selects the parent object and is passed to the
            // exception.
            if (_collectorNode == null)
            {
                if (GetAuditedSystems(moGuid).CheckChildByName(CollectorConfigStorePaths.CollectorGuid) == null)
                    throw new AuditedSystemNotFoundException(moGuid, CollectorConfigStorePaths.CollectorGuid);
                _collectorNode = GetAuditedSystems(moGuid).GetChildByName(CollectorConfigStorePaths.CollectorGuid);
            }

            return _collectorNode;
        }

        private IEnumerable<IACNode> GetEmailRecipients(string moGuid)
        {
            // Each child of the emails node is treated as one recipient.
            return GetEmailsNode(moGuid).ChildrenDict.Values;
        }

        private IEnumerable<IACNode> GetAllScopeItemNodes(string moGuid)
        {
            return GetScopeItemsNode(moGuid).ChildrenDict.Values;
        }

        private IACNode GetScopeItemNodeByPath(string moGuid, string serverName)
        {
            // Linear scan over the scope items by index, comparing each child's audit item
            // attribute with serverName ignoring case.
            IACNode itemsNode = GetScopeItemsNode(moGuid);

            for (uint i = 0; i < itemsNode.ChildCount; i++)
            {
                try
                {
                    // A null serverName yields null from the null-conditional, so == true never
                    // holds and the scan ends in ScopeItemNotFoundException.
                    if (serverName?.Equals(itemsNode.CheckChildByIndex(i).GetAttributeString(CommonConfigStorePaths.ScopeItemAuditItemAttribute),
                            StringComparison.OrdinalIgnoreCase) == true)
                        return itemsNode.GetChildByIndex(i);
                }
                catch (Exception ex)
                {
                    // A child that fails to read is logged and skipped so the remaining children
                    // are still compared.
                    Trace.TraceWarning(string.Format("Error reading Scope Item node: '{0}'", ex));
                }
            }

            throw new ScopeItemNotFoundException(moGuid, serverName);
        }

        private IACNode GetScopeItemNodeById(string moGuid, string itemGuid)
        {
            // Linear scan comparing each child's node name with itemGuid, ignoring case; the first
            // match is returned.
            IACNode itemsNode = GetScopeItemsNode(moGuid);

            for (uint i = 0; i < itemsNode.ChildCount; i++)
            {
                try
                {
                    IACNode node = itemsNode.CheckChildByIndex(i);
                    if (itemGuid.Equals(node.Name, StringComparison.OrdinalIgnoreCase))
                        return node;
                }
                catch (Exception ex)
                {
                    // Read failures are logged and the scan continues; a null itemGuid fails on
                    // every child here, so each one is logged before the not-found exception.
                    Trace.TraceWarning(string.Format("Error reading Scope Item node: '{0}'", ex));
                }
            }

            // Reached when no child matched, including when the scope items node has no children.
            throw new ScopeItemNotFoundException(moGuid, itemGuid);
        }
    }
}

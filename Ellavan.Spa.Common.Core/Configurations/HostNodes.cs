using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Common.Logging;
using Ellavan.AuditCore;
using Ellavan.Spa.Common.Core.Configurations.Interfaces;
using Ellavan.Spa.Common.Core.Configurations.Interfaces.Nodes;
using Ellavan.Spa.Common.Core.Configurations.Nodes;
using Ellavan.Spa.Common.Holder;
using Ellavan.Vma.Common.Configurations.Host;
using ScopeItems = Ellavan.Spa.Common.Core.Configurations.Interfaces.Nodes.ManagedObjects.Item.AuditedSystems.Item.ScopeItems;

// The configuration store as the SPA host (001) reads it: the configuration root with the common
// settings and the managed objects, the audit archive root, the accounts cache, the commands and
// the collector status nodes. Written from the host's calls.

namespace Ellavan.Spa.Common.Core.Configurations.Interfaces.Nodes
{
    /// <summary>
    /// The command nodes: a node of the command type named by a container under
    /// /Commands/ManagedObjectsDataCollectionCommand/{audit system} asks for its collection now.
    /// </summary>
    public static class CommandsRoot
    {
        public static readonly string Name = "/Commands";

        public static class ManagedObjectsDataCollectionCommand
        {
            public static readonly string Name = "ManagedObjectsDataCollectionCommand";

            public static class AuditSystem
            {
                public static class Command
                {
                    public static readonly string NodeType = "DataCollectionCommand";
                }
            }
        }
    }

    /// <summary>
    /// The collector status nodes: /Statuses/{audit system}/{container}, one child per item.
    /// </summary>
    public static class StatusesRoot
    {
        public static readonly string Name = "/Statuses";
        public static readonly string State = "State";
        public static readonly string Description = "Description";
        public static readonly string Time = "StatusDateTime";
        public static readonly string LastDataCollectionTime = "LastDataCollectionTime";
        public static readonly string Items = "Items";
    }

    public static class ConfigServerPaths
    {
        /// <summary>
        /// Stores an empty node for each missing node of the path (the store keeps no node
        /// without its parent).
        /// </summary>
        public static void EnsurePath(IConfigServer configServer, string path)
        {
            string parent = "";
            foreach (string name in path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string current = parent + "/" + name;
                using (IACNode existing = configServer.RetrieveByPathIfExists(current, 0))
                {
                    if (existing == null)
                    {
                        using (IACNode node = ACNodeFactory.CreateNode(name))
                        {
                            node.SetPath(current);
                            configServer.Store(node, EnumStoreMode.esmUpdate);
                        }
                    }
                }
                parent = current;
            }
        }
    }

    public static class CommonSettings
    {
        public static readonly string Name = "Common";
    }

    public static class AccountsCache
    {
        public static readonly string Path = "/AccountsCache";
        public static readonly string UserName = "Username";
        public static readonly string Password = "Password";
    }

    public static class AuditArchiveRoot
    {
        public static readonly string Path = "/AuditArchive";
    }
}

namespace Ellavan.Spa.Common.Core.Configurations.Nodes
{
    public interface IConfigurationRootNode : IDisposable
    {
        IACNode GetCommonSettingsNode();

        IACNode GetManagedObjectNode(string managedObjectId);

        ICollection<IACNode> GetManagedObjectNodes();
    }

    public interface IAuditArchiveRootNode : IDisposable
    {
        IACNode GetNode();
    }

    /// <summary>
    /// The configuration root (/_CONFIGURATION) read from the store.
    /// </summary>
    public class ConfigurationRootNode2 : IConfigurationRootNode
    {
        private readonly IACNode source;
        private readonly bool ownsNode;

        public ConfigurationRootNode2(IACNode source, bool ownsNode)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            this.source = source;
            this.ownsNode = ownsNode;
        }

        public IACNode GetCommonSettingsNode()
        {
            return source.CheckChildByName(CommonSettings.Name);
        }

        public IACNode GetManagedObjectNode(string managedObjectId)
        {
            using (IACNode managedObjects = source.GetChildByName(ManagedObjects.Name))
            {
                return managedObjects.GetChildByName(managedObjectId);
            }
        }

        public ICollection<IACNode> GetManagedObjectNodes()
        {
            using (IACNode managedObjects = source.CheckChildByName(ManagedObjects.Name))
            {
                return managedObjects == null ? new List<IACNode>() : managedObjects.GetChildrenDict().Values.ToList();
            }
        }

        public void Dispose()
        {
            if (ownsNode)
                source.Dispose();
        }
    }

    public class AuditArchiveRootNode2 : IAuditArchiveRootNode
    {
        private readonly IACNode source;
        private readonly bool ownsNode;

        public AuditArchiveRootNode2(IACNode source, bool ownsNode)
        {
            this.source = source;
            this.ownsNode = ownsNode;
        }

        public IACNode GetNode()
        {
            return source;
        }

        public void Dispose()
        {
            if (ownsNode && source != null)
                source.Dispose();
        }
    }

    /// <summary>
    /// Hands on to the root node set last (SetTarget), which it owns when told so.
    /// </summary>
    public class ConfigurationRootNodeContainerWrapper : IConfigurationRootNode
    {
        private readonly bool ownsTarget;
        private IConfigurationRootNode target;

        public ConfigurationRootNodeContainerWrapper(bool ownsTarget)
        {
            this.ownsTarget = ownsTarget;
        }

        public void SetTarget(IConfigurationRootNode value)
        {
            IConfigurationRootNode old = target;
            target = value;
            if (old != null && old != value)
                old.Dispose();
        }

        public IACNode GetCommonSettingsNode() => Target.GetCommonSettingsNode();

        public IACNode GetManagedObjectNode(string managedObjectId) => Target.GetManagedObjectNode(managedObjectId);

        public ICollection<IACNode> GetManagedObjectNodes() => Target.GetManagedObjectNodes();

        private IConfigurationRootNode Target
        {
            get
            {
                if (target == null) throw new InvalidOperationException("The configuration root node is not loaded");
                return target;
            }
        }

        public void Dispose()
        {
            if (ownsTarget && target != null)
                target.Dispose();
        }
    }

    /// <summary>
    /// Reads the root node under the update lock, so a refresh does not swap it mid-read.
    /// </summary>
    public class ConfigurationRootNodeThreadSafeWrapper : IConfigurationRootNode
    {
        private readonly IConfigurationRootNode target;
        private readonly ILockPolicy lockPolicy;
        private readonly bool ownsTarget;

        public ConfigurationRootNodeThreadSafeWrapper(IConfigurationRootNode target, ILockPolicy lockPolicy, bool ownsTarget)
        {
            if (target == null) throw new ArgumentNullException(nameof(target));
            this.target = target;
            this.lockPolicy = lockPolicy ?? new NoLockPolicy();
            this.ownsTarget = ownsTarget;
        }

        public IACNode GetCommonSettingsNode() => Utils.ExecuteWithLock(lockPolicy, () => target.GetCommonSettingsNode());

        public IACNode GetManagedObjectNode(string managedObjectId) => Utils.ExecuteWithLock(lockPolicy, () => target.GetManagedObjectNode(managedObjectId));

        public ICollection<IACNode> GetManagedObjectNodes() => Utils.ExecuteWithLock(lockPolicy, () => target.GetManagedObjectNodes());

        public void Dispose()
        {
            if (ownsTarget)
                target.Dispose();
        }
    }

    /// <summary>
    /// Holds the current configuration and audit archive root nodes for the state-in-time side.
    /// </summary>
    public interface IConfigurationNodesHolder : IHolder<IConfigurationRootNode>, IHolder<IAuditArchiveRootNode>, IDisposable
    {
    }

}

namespace Ellavan.Spa.Common.Sit.Config.Provider
{
    using Ellavan.Spa.Common.Core.Configurations.Nodes;

    public sealed class ConfigurationNodesHolder : IConfigurationNodesHolder
    {
        private readonly ILog log;
        private readonly ILockPolicy lockPolicy;
        private IConfigurationRootNode configurationRootNode;
        private IAuditArchiveRootNode auditArchiveRootNode;

        public ConfigurationNodesHolder(ILog log, ILockPolicy lockPolicy)
        {
            this.log = log;
            this.lockPolicy = lockPolicy ?? new NoLockPolicy();
        }

        IConfigurationRootNode Ellavan.Spa.Common.Provider.IProvider<IConfigurationRootNode>.Get()
        {
            return Utils.ExecuteWithLock(lockPolicy, () => configurationRootNode);
        }

        void IHolder<IConfigurationRootNode>.Set(IConfigurationRootNode value)
        {
            IConfigurationRootNode old = Utils.ExecuteWithLock(lockPolicy, () => { var o = configurationRootNode; configurationRootNode = value; return o; });
            if (old != null && old != value)
                old.Dispose();
            log?.Debug("Configuration root node updated");
        }

        IAuditArchiveRootNode Ellavan.Spa.Common.Provider.IProvider<IAuditArchiveRootNode>.Get()
        {
            return Utils.ExecuteWithLock(lockPolicy, () => auditArchiveRootNode);
        }

        void IHolder<IAuditArchiveRootNode>.Set(IAuditArchiveRootNode value)
        {
            IAuditArchiveRootNode old = Utils.ExecuteWithLock(lockPolicy, () => { var o = auditArchiveRootNode; auditArchiveRootNode = value; return o; });
            if (old != null && old != value)
                old.Dispose();
        }

        public void Dispose()
        {
            configurationRootNode?.Dispose();
            auditArchiveRootNode?.Dispose();
        }
    }
}

namespace Ellavan.Spa.Common.Core.Configurations.Nodes
{

    /// <summary>
    /// The common settings node (/_CONFIGURATION/Common).
    /// </summary>
    public class CommonSettingsNode2 : IDisposable
    {
        private readonly IACNode source;
        private readonly bool ownsNode;

        public CommonSettingsNode2(IACNode source, bool ownsNode)
        {
            this.source = source;
            this.ownsNode = ownsNode;
        }

        public IACNode GetNode()
        {
            return source;
        }

        public void Dispose()
        {
            if (ownsNode && source != null)
                source.Dispose();
        }
    }

    public interface IAccountsCacheNode : IDisposable
    {
        Account TryGetAccount(string key);

        void SetAccount(string key, Account account);

        void RemoveAccount(string key);
    }

    /// <summary>
    /// The accounts the host last used for each item, kept under /AccountsCache in the store.
    /// </summary>
    public class AccountsCacheNode : IAccountsCacheNode
    {
        private readonly IConfigServer configServer;

        public AccountsCacheNode(IConfigServer configServer)
        {
            if (configServer == null) throw new ArgumentNullException(nameof(configServer));
            this.configServer = configServer;
        }

        public Account TryGetAccount(string key)
        {
            using (IACNode node = configServer.RetrieveByPathIfExists(AccountsCache.Path + "/" + key))
            {
                if (node == null)
                    return null;
                return new Account
                {
                    UserName = node.GetAttributeString(AccountsCache.UserName, null),
                    Password = node.GetAttributeString(AccountsCache.Password, null)
                };
            }
        }

        public void SetAccount(string key, Account account)
        {
            using (IACNode node = ACNodeFactory.CreateNode(key))
            {
                ConfigServerPaths.EnsurePath(configServer, AccountsCache.Path);
                node.SetPath(AccountsCache.Path + "/" + key);
                node.SetAttribute(AccountsCache.UserName, account.UserName ?? string.Empty);
                node.SetAttribute(AccountsCache.Password, account.Password ?? string.Empty);
                configServer.Store(node, EnumStoreMode.esmUpdate);
            }
        }

        public void RemoveAccount(string key)
        {
            configServer.DeleteByPath(AccountsCache.Path + "/" + key);
        }

        public void Dispose()
        {
        }
    }

    public interface IAccountCache
    {
        Account TryGet(string key);

        void Set(string key, Account account);

        void Remove(string key);
    }

    public class ConfigServerAccountCache : IAccountCache
    {
        private readonly IAccountsCacheNode node;
        private readonly ILockPolicy lockPolicy;

        public ConfigServerAccountCache(IAccountsCacheNode node, ILockPolicy lockPolicy)
        {
            if (node == null) throw new ArgumentNullException(nameof(node));
            this.node = node;
            this.lockPolicy = lockPolicy ?? new NoLockPolicy();
        }

        public Account TryGet(string key) => Utils.ExecuteWithLock(lockPolicy, () => node.TryGetAccount(key));

        public void Set(string key, Account account) => Utils.ExecuteWithLock(lockPolicy, () => node.SetAccount(key, account));

        public void Remove(string key) => Utils.ExecuteWithLock(lockPolicy, () => node.RemoveAccount(key));
    }

    public static class AccountCacheHelper
    {
        public static Account TryGetAccount(IAccountCache cache, HostItemKey key)
        {
            return cache.TryGet(GetKey(key));
        }

        public static void AddAccount(IAccountCache cache, HostItemKey key, Account account)
        {
            if (account == null)
                cache.Remove(GetKey(key));
            else
                cache.Set(GetKey(key), account);
        }

        public static void RemoveAccount(IAccountCache cache, HostItemKey key)
        {
            cache.Remove(GetKey(key));
        }

        private static string GetKey(HostItemKey key)
        {
            return key.ContainerId + "_" + key.ItemId;
        }
    }

    /// <summary>
    /// A managed object's item as the configuration store has it.
    /// </summary>
    public class ManagedObjectParameters<TNode>
    {
        public TNode ManagedObjectNode { get; set; }

        public Account Account { get; set; }

        public string DisplayName { get; set; }
    }
}

namespace Ellavan.Spa.Common.Core.Configurations
{
    public static class HostConfigurationHelper
    {
        // 081's ConfigurationFactory defaults of a report: delivered three minutes into its
        // period, once an hour.
        private static readonly TimeSpan DefaultReportDeliveryTime = new TimeSpan(0, 3, 0);
        private static readonly TimeSpan DefaultReportPeriod = new TimeSpan(1, 0, 0);

        /// <summary>
        /// Every item of the given node type in the collector nodes of the managed objects, keyed
        /// by container, item id and value.
        /// </summary>
        public static IDictionary<HostItemKey, ManagedObjectParameters<TNode>> GetManagedObjectParameters<TNode>(
            IConfigurationRootNode rootNode,
            string itemNodeType,
            Func<IACNode, TNode> createManagedObjectNode,
            Func<TNode, IACNode> getCollectorNode,
            ConfigurationHelper configurationHelper,
            string[] managedObjectIds)
            where TNode : IManagedObjectNode
        {
            var result = new Dictionary<HostItemKey, ManagedObjectParameters<TNode>>();
            foreach (IACNode node in rootNode.GetManagedObjectNodes())
            {
                if (managedObjectIds != null && !managedObjectIds.Contains(node.Name))
                    continue;
                TNode managedObject = createManagedObjectNode(node);
                using (IACNode collector = getCollectorNode(managedObject))
                using (IACNode items = collector == null ? null : collector.CheckChildByName(ScopeItems.Name))
                {
                    if (items == null)
                        continue;
                    foreach (IACNode item in items.GetChildrenDict().Values.Where(x => x.NodeType == itemNodeType))
                    {
                        var key = new HostItemKey
                        {
                            ContainerId = node.Name,
                            ItemId = item.Name,
                            ItemValue = item.GetAttributeString(ScopeItems.Item.Value, item.Name)
                        };
                        var account = new Account();
                        using (var itemNode = new CollectorItemNode2(item, false))
                        {
                            configurationHelper.Load(itemNode, account);
                        }
                        result[key] = new ManagedObjectParameters<TNode>
                        {
                            ManagedObjectNode = managedObject,
                            Account = account,
                            DisplayName = key.ItemValue
                        };
                    }
                }
            }
            return result;
        }

        public static ReportConfiguration GetReportConfiguration(IManagedObjectNode managedObjectNode)
        {
            var result = new ReportConfiguration { DeliveryTime = DefaultReportDeliveryTime, Period = DefaultReportPeriod, EmailReportType = EmailReportType.Summary };
            new ConfigurationHelper().Load(managedObjectNode, result);
            return result;
        }

        /// <summary>
        /// The report configuration of each managed object.
        /// </summary>
        public static IDictionary<string, ReportConfiguration> GetManagedObjectReportConfigurations(IConfigurationRootNode rootNode)
        {
            var result = new Dictionary<string, ReportConfiguration>();
            foreach (IACNode node in rootNode.GetManagedObjectNodes())
            {
                using (var managedObject = new ManagedObjectNodeAdapter(node))
                {
                    result[node.Name] = GetReportConfiguration(managedObject);
                }
            }
            return result;
        }

        private sealed class ManagedObjectNodeAdapter : ManagedObjectNode2
        {
            public ManagedObjectNodeAdapter(IACNode source) : base(source, false)
            {
            }
        }
    }
}

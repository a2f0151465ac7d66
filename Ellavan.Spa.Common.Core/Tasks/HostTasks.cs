using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Common.Logging;
using Ellavan.AuditCore;
using Ellavan.Spa.Common.Core.Configurations.Interfaces.Nodes;
using Ellavan.Spa.Common.Core.Configurations.Nodes;
using Ellavan.Spa.Common.Core.Health;
using Ellavan.Spa.Common.Core.Logging;

// The host's configuration synchronization and collector status (001), written from its callers.

namespace Ellavan.Spa.Common.Core.Tasks
{
    public interface IHostConfigurationSynchronizer
    {
        void Synchronize();
    }

    /// <summary>
    /// Brings the local items (the host configuration file) into step with the current ones (the
    /// configuration store): an item only the store has is added, one only the file has is
    /// removed, one both have is validated (or upgraded by the map). An item whose step throws is
    /// a failed item, logged to its health.
    /// </summary>
    public abstract class HostConfigurationSynchronizer<TKey, TItem, TNode> : IHostConfigurationSynchronizer
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(HostConfigurationSynchronizer<TKey, TItem, TNode>));
        private readonly IConfigSynchronizerLogEventFactory logEventFactory;
        private readonly Func<TKey, IHealthDataProvider> healthDataProviderFactory;
        private readonly CancellationToken cancellationToken;

        protected HostConfigurationSynchronizer(IConfigurationRootNode rootNode, IConfigSynchronizerLogEventFactory logEventFactory,
            Func<TKey, IHealthDataProvider> healthDataProviderFactory, CancellationToken cancellationToken)
        {
            if (rootNode == null) throw new ArgumentNullException("rootNode");
            RootNode = rootNode;
            this.logEventFactory = logEventFactory;
            this.healthDataProviderFactory = healthDataProviderFactory;
            this.cancellationToken = cancellationToken;
            AddedItems = new HashSet<TKey>();
            RemovedItems = new HashSet<TKey>();
            FailedItems = new HashSet<TKey>();
            UpgradedItems = new HashSet<TKey>();
            ValidatedItems = new HashSet<TKey>();
        }

        protected IConfigurationRootNode RootNode { get; private set; }

        public HashSet<TKey> AddedItems { get; private set; }

        public HashSet<TKey> RemovedItems { get; private set; }

        public HashSet<TKey> FailedItems { get; private set; }

        public HashSet<TKey> UpgradedItems { get; private set; }

        public HashSet<TKey> ValidatedItems { get; private set; }

        public IEnumerable<TKey> AllProcessedItems
        {
            get { return AddedItems.Union(RemovedItems).Union(FailedItems).Union(UpgradedItems).Union(ValidatedItems); }
        }

        public void Synchronize()
        {
            IDictionary<TKey, ManagedObjectParameters<TNode>> currentItems = GetCurrentItems();
            IDictionary<TKey, TItem> localItems = GetLocalItems();
            IDictionary<TKey, TKey> upgradeMap = GetPreviousToCurrentItemUpgradeMap(localItems, currentItems);

            foreach (KeyValuePair<TKey, TItem> local in localItems)
            {
                cancellationToken.ThrowIfCancellationRequested();
                TKey currentKey;
                if (upgradeMap.TryGetValue(local.Key, out currentKey) && currentItems.ContainsKey(currentKey))
                {
                    Run(currentKey, () => UpgradeItemCore(local, new KeyValuePair<TKey, ManagedObjectParameters<TNode>>(currentKey, currentItems[currentKey])), UpgradedItems, logEventFactory.GetUpgradeItemError);
                }
                else if (currentItems.ContainsKey(local.Key))
                {
                    Run(local.Key, () => ValidateItemCore(local.Value, currentItems[local.Key]), ValidatedItems, logEventFactory.GetValidateItemError);
                }
                else
                {
                    Run(local.Key, () => RemoveItemCore(local.Value), RemovedItems, logEventFactory.GetRemoveItemError);
                }
            }
            foreach (KeyValuePair<TKey, ManagedObjectParameters<TNode>> current in currentItems)
            {
                cancellationToken.ThrowIfCancellationRequested();
                if (localItems.ContainsKey(current.Key) || upgradeMap.Values.Contains(current.Key))
                    continue;
                Run(current.Key, () => AddItemCore(current.Key, current.Value), AddedItems, logEventFactory.GetAddItemError);
            }
        }

        /// <summary>
        /// Logs a warning for each item value that more than one item holds.
        /// </summary>
        protected void CheckDublicateItems(IDictionary<TKey, ManagedObjectParameters<TNode>> currentItems)
        {
            foreach (var group in currentItems.GroupBy(x => x.Value.DisplayName, StringComparer.OrdinalIgnoreCase).Where(g => g.Count() > 1))
            {
                foreach (var item in group)
                {
                    LogEvent(item.Key, logEventFactory.GetDuplicateItemWarning(group.Key));
                }
            }
        }

        protected abstract IDictionary<TKey, ManagedObjectParameters<TNode>> GetCurrentItems();

        protected abstract IDictionary<TKey, TItem> GetLocalItems();

        protected abstract IDictionary<TKey, TKey> GetPreviousToCurrentItemUpgradeMap(IDictionary<TKey, TItem> localItems, IDictionary<TKey, ManagedObjectParameters<TNode>> currentItems);

        protected abstract bool UpgradeItemCore(KeyValuePair<TKey, TItem> localItem, KeyValuePair<TKey, ManagedObjectParameters<TNode>> currentItem);

        protected abstract bool RemoveItemCore(TItem item);

        protected abstract bool AddItemCore(TKey itemKey, ManagedObjectParameters<TNode> item);

        protected abstract bool ValidateItemCore(TItem item, ManagedObjectParameters<TNode> node);

        private void Run(TKey key, Func<bool> step, HashSet<TKey> done, Func<string, string, LogEventInfo> getError)
        {
            try
            {
                if (step())
                    done.Add(key);
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Logger.Error(string.Format(CultureInfo.InvariantCulture, "Synchronization of the item {0} failed", key), ex);
                FailedItems.Add(key);
                LogEvent(key, getError(key.ToString(), ex.Message));
            }
        }

        private void LogEvent(TKey key, LogEventInfo info)
        {
            if (healthDataProviderFactory == null || info == null)
                return;
            ActionHelper.ExecuteNoThrowAction(() => healthDataProviderFactory(key).AppendRecord(info), ex => Logger.Error("Cannot log the synchronization event", ex));
        }
    }

    public static class DefaultCollectorState
    {
        public const string Idle = "Idle";
        public const string Running = "RunInProgress";
        public const string Completed = "Completed";
        public const string Error = "Error";
    }

    public enum ItemStatus
    {
        Running,
        Completed,
        Error
    }

    public class ItemState
    {
        public string State { get; set; }
    }

    public class CollectorStatus
    {
        public CollectorStatus()
        {
            ItemStates = new Dictionary<string, ItemState>();
        }

        public string State { get; set; }

        public string Description { get; set; }

        public DateTime Time { get; set; }

        public IDictionary<string, ItemState> ItemStates { get; private set; }
    }

    public class DefaultDataCollectionCollectorStatus : CollectorStatus
    {
        public DateTime LastDataCollectionTime { get; set; }
    }

    /// <summary>
    /// An audit system's collector status nodes, /Statuses/{audit system}/{container}.
    /// </summary>
    public class AuditSystemStatusesNode
    {
        private readonly IConfigServer configServer;
        private readonly string auditSystemId;

        public AuditSystemStatusesNode(IConfigServer configServer, string auditSystemId)
        {
            if (configServer == null) throw new ArgumentNullException("configServer");
            this.configServer = configServer;
            this.auditSystemId = auditSystemId;
        }

        public string Path
        {
            get { return StatusesRoot.Name + "/" + auditSystemId; }
        }

        public ICollection<IACNode> TryGetCollectorStatusNodes()
        {
            using (IACNode node = configServer.RetrieveByPathIfExists(Path))
            {
                return node == null ? null : node.GetChildrenDict().Values.ToList();
            }
        }

        public void RemoveCollectorStatusNodes(IEnumerable<string> containerIds)
        {
            foreach (string containerId in containerIds)
            {
                configServer.DeleteByPath(Path + "/" + containerId);
            }
        }

        public void Store(string containerId, CollectorStatus status)
        {
            using (IACNode node = ACNodeFactory.CreateNode(containerId))
            {
                node.SetPath(Path + "/" + containerId);
                node.SetAttribute(StatusesRoot.State, status.State ?? string.Empty);
                node.SetAttribute(StatusesRoot.Description, status.Description ?? string.Empty);
                node.SetAttribute(StatusesRoot.Time, status.Time.ToString("o", CultureInfo.InvariantCulture));
                var collected = status as DefaultDataCollectionCollectorStatus;
                if (collected != null)
                {
                    node.SetAttribute(StatusesRoot.LastDataCollectionTime, collected.LastDataCollectionTime.ToString("o", CultureInfo.InvariantCulture));
                }
                using (IACNode items = node.AddChild(StatusesRoot.Items))
                {
                    foreach (KeyValuePair<string, ItemState> item in status.ItemStates)
                    {
                        using (IACNode itemNode = items.AddChild(item.Key))
                        {
                            itemNode.SetAttribute(StatusesRoot.State, item.Value.State ?? string.Empty);
                        }
                    }
                }
                ConfigServerPaths.EnsurePath(configServer, Path);
                configServer.DeleteByPath(Path + "/" + containerId);
                configServer.Store(node, EnumStoreMode.esmUpdate);
            }
        }
    }

    /// <summary>
    /// Writes the collector status of each container in Items to its status node.
    /// </summary>
    public class HealthUpdateTask
    {
        private readonly AuditSystemStatusesNode statusesNode;

        public HealthUpdateTask(IConfigServer configServer, string auditSystemId)
        {
            statusesNode = new AuditSystemStatusesNode(configServer, auditSystemId);
            Items = new Dictionary<string, CollectorStatus>();
        }

        public IDictionary<string, CollectorStatus> Items { get; private set; }

        public void Execute()
        {
            foreach (KeyValuePair<string, CollectorStatus> item in Items)
            {
                statusesNode.Store(item.Key, item.Value);
            }
        }
    }
}

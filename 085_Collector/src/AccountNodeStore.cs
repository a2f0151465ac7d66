/*
 * Persists per-account records in the configuration server's tree under a four-step path:
 * collector settings, managed objects, a node named after the managed object id, and an accounts
 * parent node. Store, find and remove each take the instance lock and walk that path from the root
 * retrieved by path. They then locate the account container by its id attribute. Storing creates
 * any missing nodes as it goes, while finding and removing stop with nothing when a step is
 * absent. Removal ends by pruning childless nodes from the bottom up.
 */
using AccountInfo = Ellavan.SQLA.Common.ScopeProvider.AccountInfo;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Ellavan.AuditCore;
using Ellavan.SQLA.Collector.Common;
using Ellavan.SQLA.Collector.Configuration.Host.Common;
using Ellavan.SQLA.Common.Utils;
using Ellavan.SQLA.Helper.CS.Configuration;

internal sealed class AccountNodeStore : IAccountStore
{
    private readonly IConfigServer _configServer;
    /// <summary>
    /// Serializes store, find and remove on this instance, so path creation and pruning by one call
    /// do not interleave with another's.
    /// </summary>
    private readonly object _lockObject = new object();

    public AccountNodeStore()
    {
        _configServer = ConfigServerFactory.GetInstance();
    }

    /// <summary>
    /// Replaces the record for the key: it creates the path and container when missing, swaps the
    /// record child, and stores the container in update mode. Failures are traced as warnings and
    /// not rethrown.
    /// </summary>
    public void StoreAccount(ItemKey itemKey, AccountInfo accountInfo)
    {
        lock (_lockObject)
        {
            try
            {
                using (var repositoriesRootNode = EnsureRepositoriesRootNode(itemKey.MoId))
                {
                    using (var accountsParentNode = EnsureAccountsParentNode(repositoriesRootNode, itemKey.ItemValue, true))
                    {
                        // Removing the previous child named ConfigurationSettings.Name first keeps
                        // a single record node per container.
                        IACNode existingNode = accountsParentNode.CheckChildByName(ConfigurationSettings.Name);

                        if (existingNode != null)
                        {
                            accountsParentNode.RemoveChild(existingNode);
                        }

                        accountsParentNode.AddChild(accountInfo.GetNode());

                        // A container created by EnsureAccountsParentNode exists only in memory
                        // until this call, because no earlier step stores it.
                        _configServer.Store(accountsParentNode, EnumStoreMode.esmUpdate);
                    }
                }

                Trace.TraceInformation(string.Format(UiTraceMessages.AD_Account_Saved, itemKey, accountInfo.UserName));
            }
            catch (Exception ex)
            {
                Trace.TraceWarning(string.Format(UiTraceMessages.Monat_Setup_Sheme_Save_Config_Failed, itemKey, ex));
            }
        }
    }

    /// <summary>
    /// Reads without creating anything. It returns null when a path step, the container or the
    /// record is missing, or when reading throws, in which case a warning is traced.
    /// </summary>
    public AccountInfo FindAccount(ItemKey itemKey)
    {
        lock (_lockObject)
        {
            try
            {
                using (var repositoriesRootNode = EnsureRepositoriesRootNode(itemKey.MoId, false))
                {
                    using (var accountsParentNode = EnsureAccountsParentNode(repositoriesRootNode, itemKey.ItemValue, false))
                    {
                        var acNode = accountsParentNode?.CheckChildByName(ConfigurationSettings.Name);

                        if (acNode == null)
                        {
                            return null;
                        }

                        var result = new AccountInfo(acNode);

                        Trace.TraceInformation(string.Format(UiTraceMessages.AD_Account_Scheme_Loaded, itemKey, result.UserName));

                        return result;
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.TraceWarning(string.Format(UiTraceMessages.Monat_Setup_Sheme_Load_Config_Failed, itemKey, ex));

                return null;
            }
        }
    }


    /// <summary>
    /// Deletes the containers for all keys and skips keys whose path or container is absent, then
    /// prunes. If any delete throws, pruning is skipped and a warning listing every key is traced.
    /// </summary>
    public void RemoveAccounts(IEnumerable<ItemKey> items)
    {
        lock (_lockObject)
        {
            // Materialized before the try, so the sequence is enumerated once and reused by both
            // trace messages, and an exception here reaches the caller.
            var itemsList = items.ToList();

            try
            {
                // Groups item values by managed object id so each path is walked once; keys (A,x),
                // (A,y), (B,z) give A to [x, y] and B to [z].
                var mos = new Dictionary<string, List<string>>();

                foreach (var item in itemsList)
                {
                    if (mos.ContainsKey(item.MoId))
                    {
                        mos[item.MoId].Add(item.ItemValue);
                    }
                    else
                    {
                        mos.Add(item.MoId, new List<string>{item.ItemValue});
                    }
                }

                foreach (var mo in mos)
                {
                    using (var repositoriesRootNode = EnsureRepositoriesRootNode(mo.Key, false))
                    {
                        if (repositoriesRootNode == null) continue;

                        foreach (var k in mo.Value)
                        {
                            using (var accountsParentNode = EnsureAccountsParentNode(repositoriesRootNode, k, false))
                            {
                                if (accountsParentNode == null) continue;

                                _configServer.DeleteByPath(accountsParentNode.Path);
                            }
                        }
                    }
                }

                RemoveEmptyNodesAfterDelete();

                Trace.TraceInformation(UiTraceMessages.AD_Account_Deleted + string.Join(", ", itemsList.Select(k => k.ToString()).ToArray()));
            }
            catch (Exception ex)
            {
                Trace.TraceWarning(string.Format(UiTraceMessages.CollectorSettings_Repository_Delete_Failed, string.Join(", ", itemsList.Select(x => x.ToString()).ToArray()), ex));
            }
        }
    }

    private IACNode GetRepositoriesRootNode()
    {
        var rootNode = _configServer.RetrieveByPath(ConfigurationSettings.ADAccountsStoreRootTag);

        return rootNode;
    }

    /// <summary>
    /// Walks four fixed steps, matching each child by name only; a step's value is used only when
    /// its node must be created. With createIfNotExists false, the first missing step returns null.
    /// Otherwise the node is created and added, and its parent is stored before the walk descends.
    /// </summary>
    private IACNode EnsureRepositoriesRootNode(string moId, bool createIfNotExists = true)
    {
        var rootNodeCandidates = new Queue<PathStep>(new List<PathStep> {
                    new PathStep(ConfigurationSettings.CollectorSettingNodeName, ConfigurationSettings.CollectorSettingAttributeValue),
                    new PathStep(ConfigurationSettings.ManagedObjectsNodeName, null),
                    new PathStep(moId, ConfigurationSettings.CollectorSettingMoAttributeValue),
                    new PathStep(ConfigurationSettings.ADAccountsParentNodeName, ConfigurationSettings.ADAccountsParentNodeName)
                });
        
        using (var scopesRoot = GetRepositoriesRootNode())
        {
            
            var parentNode = scopesRoot;

            do
            {
                var candidate = rootNodeCandidates.Dequeue();

                var repositoryRootNode = parentNode.CheckChildByName(candidate.GetName());

                if (repositoryRootNode == null)
                {
                    if (!createIfNotExists) return null;
                    repositoryRootNode = (candidate.GetValue() != null)
                                ? ACNodeFactory.CreateNode(candidate.GetName(), candidate.GetValue())
                                : ACNodeFactory.CreateNode(candidate.GetName());

                    parentNode.AddChild(repositoryRootNode);

                    _configServer.Store(parentNode, EnumStoreMode.esmUpdate);
                }

                parentNode = repositoryRootNode;
            } while (rootNodeCandidates.Any());

            // A clone is returned because scopesRoot, which the walked nodes belong to, is
            // disposed when this block ends; callers dispose the clone.
            return parentNode.CloneNode(true);
        }
    }

    /// <summary>
    /// Returns the child whose account id attribute exists and equals accountId. If none matches
    /// and creation is allowed, it adds a child named by a fresh GUID and carrying that attribute
    /// to the passed node only, without storing it. Otherwise, or for a null node or id, it returns
    /// null.
    /// </summary>
    private IACNode EnsureAccountsParentNode(IACNode repositoriesRootNode, string accountId, bool createIfNotExists = true)
    {
        if (repositoriesRootNode == null || accountId == null) return null;

        foreach (var value in repositoriesRootNode.ChildrenDict.Values)
        {
            if (value.CheckAttribute(ConfigurationSettings.ADAccountIdAttribyte) != null && value.GetAttributeString(ConfigurationSettings.ADAccountIdAttribyte) == accountId)
            {
                return value;
            }
        }

        if (createIfNotExists)
        {
            var accountRootNode = ACNodeFactory.CreateNode(Guid.NewGuid().ToString());
            accountRootNode.SetAttribute(ConfigurationSettings.ADAccountIdAttribyte, accountId);
            repositoriesRootNode.AddChild(accountRootNode);

            return accountRootNode;
        }

        return null;
    }

    /// <summary>
    /// Deletes every childless node under the collector settings node, that node included, both on
    /// the server and from its in-memory parent. Pre-order pushing means each node pops after all
    /// its descendants, so a parent whose children were just removed shows ChildCount 0. Example:
    /// an accounts parent, mo, managed objects and settings chain with no other children is deleted
    /// in that order.
    /// </summary>
    private void RemoveEmptyNodesAfterDelete()
    {
        using (var rootNode = GetRepositoriesRootNode())
        {
            var tmpNode = rootNode.CheckChildByName(ConfigurationSettings.CollectorSettingNodeName);
            var stack = new Stack<IACNode>();

            if (tmpNode == null) return;
            EnqueueNodes(tmpNode, stack);
            
            while (stack.Any())
            {
                using (var node = stack.Pop())
                {
                    if (node.ChildCount == 0)
                    {
                        _configServer.DeleteByPath(node.Path);

                        node.GetParent().RemoveChild(node);
                    }
                }
            }
        }
    }

    private void EnqueueNodes(IACNode parentNode, Stack<IACNode> stack)
    {
        stack.Push(parentNode);

        foreach (var childNode in parentNode.ChildrenDict.Values)
        {
            EnqueueNodes(childNode, stack);
        }
    }

    /// <summary>
    /// One step of the path walk: the child name to find and, when not null, the value given to the
    /// node if it must be created.
    /// </summary>
    private sealed class PathStep
    {
        private readonly string _name;
        private readonly string _value;

        public PathStep(string name, string value)
        {
            _name = name;
            _value = value;
        }

        public string GetName()
        {
            return _name;
        }

        public string GetValue()
        {
            return _value;
        }
    }
}

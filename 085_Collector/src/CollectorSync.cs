/*
 * Removes SQL Server items and availability-group items from local monitoring, along with the data
 * collected for them. Initialize checks stored items against the config server's managed objects
 * and drops any item that no scope covers. ImportNames and ImportAgItems work on explicit lists.
 * They delete audit tables and collection traces through a connection factory, then remove
 * accounts, temp folders and store keys. Cancellation is checked between the audit and trace
 * steps. Most step failures are only traced as warnings, but a failure while removing store keys
 * in the import paths is rethrown.
 */
using CancellationToken = Ellavan.Spa.Common.CancellationToken;
using System;
using System.Linq;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using Ellavan.AuditCore;
using Ellavan.SQLA.Collector.Configuration.Host.Common;
using Ellavan.SQLA.Common;
using Ellavan.SQLA.Common.ScopeProvider;
using Ellavan.SQLA.Common.Services;
using Ellavan.SQLA.EventsLibrary.Trace;
using Ellavan.SQLA.Helper.CS.Helpers;
using Ellavan.SQLA.Library.DatabaseManagment;
using Ellavan.SQLA.Library.DMLAudit;
using Ellavan.SQLA.Library.SQLTrace;

/// <summary>
/// Class helper executing operations of exclusion items
/// </summary>
internal sealed class CollectorSync : IDatabaseLoader
{
    #region Private fields

    private readonly Ellavan.SQLA.Library.ServerSessions.Version2.TaskInfo _taskInfo;

    private readonly IAccountStore _taskRepository;

    private readonly ServerItemStore _serversRepository;

    private readonly AgItemStore _agRepository;

    private readonly IHostServiceProvider _hostCommands;

    private readonly CancellationToken _cancellationToken;
    #endregion

    private readonly string _moId;

    #region ctor

    public CollectorSync(Ellavan.SQLA.Library.ServerSessions.Version2.TaskInfo taskInfo,
                         ServerItemStore serversRepository,
                         AgItemStore agRepository,
                         IAccountStore taskRepository,
                         IHostServiceProvider hostCommands,
                         CancellationToken token)
    {
        // Throws ArgumentNullException for a null task info, server store, account store or host
        // provider.
        if (taskInfo == null) 
            throw new ArgumentNullException("taskInfo");

        if (serversRepository == null) 
            throw new ArgumentNullException("serversRepository");

        if (taskRepository == null) 
            throw new ArgumentNullException("taskRepository");

        if (hostCommands == null) 
            throw new ArgumentNullException("hostCommands");

        _taskInfo = taskInfo;
        _taskRepository = taskRepository;
        _serversRepository = serversRepository;
        _agRepository = agRepository;
        _hostCommands = hostCommands;
        _cancellationToken = token;
        // Cached managed object id; ImportNames builds lookup keys with it, and the audit and
        // trace deletion calls receive it.
        _moId = taskInfo.ManagedObjectGuid;
    }
    #endregion



    public void Initialize()
    {
        try
        {
            // Server items and AG items are merged so one pass decides exclusion for both stores.
            List<IItemLocation> allItems = new List<IItemLocation>();
            allItems.AddRange(_serversRepository.GetItems());
            allItems.AddRange(_agRepository.GetItems());

            // moIdsFromService collects managed object names whose scope monitors everything;
            // moIdsFromConfig collects item names listed in scopes that do not.
            HashSet<string> moIdsFromService, moIdsFromConfig;
            GetMoIdsFromService(out moIdsFromService, out moIdsFromConfig);

            var deletedItems = allItems.Where(p => IsItemExcluded(p, moIdsFromService, moIdsFromConfig)).ToList();

            // With nothing to exclude the method returns before any data classification, store,
            // account or folder cleanup.
            if (!CollectionHelper.HasListItems(deletedItems)) return;

            var monitoredDeletedItems = new List<string>();

            // This scans every stored item, not just the excluded ones. Every item whose managed
            // object is not fully monitored contributes its MoId, once per item.
            foreach (var item in allItems)
            {
                if (!moIdsFromService.Contains(item.ItemKey.MoId))
                {
                    monitoredDeletedItems.Add(item.ItemKey.MoId);
                }
            }

            DeleteDeletedItemsFromDataClassificationService(_hostCommands, monitoredDeletedItems);

            // The same key list goes to the server store, the AG store and the account store.
            var excludedServers = deletedItems.Select(p => p.ItemKey).ToList();
            
            _serversRepository.RemoveKeys(excludedServers);

            _agRepository.RemoveKeys(excludedServers);

            _taskRepository.RemoveAccounts(excludedServers);

            DeleteTempFolders(deletedItems.Select(p => p.Path).ToList());


            Trace.TraceInformation("Excluded servers list: " + string.Join(", ", excludedServers.Select(p => p.ToString())));

        }
        catch (Exception ex)
        {
            // Any exception from the steps above is traced as a warning and swallowed, so
            // Initialize never throws to its caller.
            Trace.TraceWarning(string.Format("Excluding servers failed: {0}", ex));
        }
        
    }

    public void ImportNames(IEnumerable<string> names, ConnectionFactory connectionFactory)
    {
        // Materialises the sequence once so it is not enumerated again for the trace and the loop.
        var serverNames = names as string[] ?? names.ToArray();

        if (!CollectionHelper.HasArrayItems(serverNames))
        {
            return;
        }

        // ToDictionary throws if two stored items share an ItemKey. The lookups below rely on
        // ItemKey equality and hashing.
        var serverItems = _serversRepository.GetItems().ToDictionary(p => p.ItemKey, p => p);

        var excludedItems = new List<IItemLocation>();

        Trace.TraceInformation("Servers to exclude: " + string.Join(", ", serverNames));

        foreach (var serverName in serverNames)
        {
            // Keys are built with this task's MoId, so a name only matches items of the current
            // managed object. For example, "SQL01" matches a stored item only when its ItemValue
            // is "SQL01" and its MoId is this task's id. Names without a stored item are skipped.
            var itemKey = new ItemKey { ItemValue = serverName, MoId = _moId };

            if (serverItems.ContainsKey(itemKey))
            {
                excludedItems.Add(serverItems[itemKey]);
            }
        }

        Trace.TraceInformation("Found servers to exclude: " + string.Join(", ", excludedItems.Select(p => p.ItemKey.ToString())));

        // Audit data and traces are deleted first, while the items are still in the stores. A
        // cancellation inside DeleteAuditData skips the later account, folder and store removal.
        DeleteAuditData(excludedItems.Select(p => p.ItemKey.ItemValue).ToList(), connectionFactory);

        DeleteMonitoringData(excludedItems.Select(p => p.ItemKey).ToList());

        DeleteTempFolders(excludedItems.Select(p => p.Path).ToList());

        // Failures here propagate to the caller, because ExcludeItemsFromMonitoring rethrows.
        ExcludeItemsFromMonitoring<ServerItem>(excludedItems.Select(p => p.ItemKey).ToList(), _serversRepository);

        Trace.TraceInformation("Excluding servers completed");
    }

    private static void GetMoIdsFromService(out HashSet<string> moIdsFromService, out HashSet<string> moIdsFromConfig)
    {
        moIdsFromService = new HashSet<string>();
        moIdsFromConfig = new HashSet<string>();

        // Reads the ManagedObjects subtree from the config server; each node is disposed by its
        // using block.
        IConfigServer configServer = ConfigServerFactory.GetInstance();

        using (var rootNode = configServer.RetrieveByPath("ManagedObjects"))
        {
            foreach (var node in rootNode.GetChildrenDict().Values)
            {
                using (node)
                {
                    // Only SqlServer managed objects are considered. Other node types, and nodes
                    // without Settings, Scope or Items children, add nothing to either set.
                    if (node.NodeType != "SqlServer")
                        continue;

                    using (var settingsNode = node.CheckChildByName("Settings"))
                    {
                        if (settingsNode == null)
                            continue;

                        using (var scopeNode = settingsNode.CheckChildByName("Scope"))
                        {
                            if (scopeNode == null)
                                continue;

                            var monitorAllAttribute = scopeNode.CheckAttribute("MonitorAll");

                            // A missing MonitorAll attribute counts as monitoring everything, the
                            // same as a true value.
                            if (monitorAllAttribute == null || monitorAllAttribute.GetBool())
                            {
                                moIdsFromService.Add(node.Name);
                                continue;
                            }

                            using (var itemsNode = scopeNode.CheckChildByName("Items"))
                            {
                                if (itemsNode == null)
                                    continue;

                                // Only children accepted by CheckSqlaItemTypes contribute item
                                // names.
                                foreach (var itemNode in itemsNode.ChildrenDict.Values.Where(n => ConfigurationHelper.CheckSqlaItemTypes(n)))
                                {
                                    using (itemNode)
                                    {
                                        var itemName = itemNode.GetAttributeString("Name");

                                        if (!moIdsFromConfig.Contains(itemName))
                                        {
                                            moIdsFromConfig.Add(itemName);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        // Logs both sets so exclusion decisions can be checked afterwards.
        Trace.TraceInformation("Managed objects monitored entirely: " + string.Join(", ", moIdsFromService));
        Trace.TraceInformation("Items monitored from configuration: " + string.Join(", ", moIdsFromConfig));
    }

    private static bool IsItemExcluded(IItemLocation deletedItem, HashSet<string> moIdsFromService, HashSet<string> moIdsFromConfig)
    {
        var itemKey = deletedItem.ItemKey;
        // An item whose managed object is monitored entirely is always kept.
        if (moIdsFromService.Contains(itemKey.MoId))
        {
            return false;
        }

        // The HashSet was filled with the default comparer, but this Enumerable.Contains call
        // compares case-insensitively. For example, "srv1" is kept when the config lists "SRV1".
        // An item not found by either check is excluded.
        return !moIdsFromConfig.Contains(itemKey.ItemValue, StringComparer.InvariantCultureIgnoreCase);
    }


    #region Private methods

    /// <summary>
    /// Deletes items data from data classification service
    /// </summary>
    private static void DeleteDeletedItemsFromDataClassificationService(IHostServiceProvider hostCommands, List<string> moIds)
    {
        // An empty list returns before a data classification client is requested.
        if (moIds.Count == 0)
            return;

        try
        {
            // Getting the client is inside the try, so a failure there is only traced. An
            // exception from RemoveMo stops the remaining managed objects.
            var dataClassificationClient = hostCommands.GetDataClassificationClient();

            foreach (var moId in moIds)
            {
                dataClassificationClient.RemoveMo(moId);
            }
        }
        catch (Exception ex)
        {
            Trace.TraceWarning(string.Format("Deleting collected items from Data Classification service failed: {0}", ex));
        }
    }

    /// <summary>
    /// Delete temp folders
    /// </summary>
    private static void DeleteTempFolders(List<string> collectedPaths)
    {
        // Each path has its own try, so one failed delete does not stop the other folders.
        foreach (var path in collectedPaths)
        {
            try
            {
                // Null, empty or already missing paths are skipped; existing folders are deleted
                // recursively with their contents.
                if (!string.IsNullOrEmpty(path) && Directory.Exists(path))
                {
                    Directory.Delete(path, true);
                }
            }
            catch (Exception ex)
            {
                Trace.TraceWarning(string.Format("Deleting excluded items temp folders failed: {0} ({1})", path, ex));
            }
        }
    }

    /// <summary>
    /// Delete dml audit tables and collection traces of the servers
    /// </summary>
    private void DeleteAuditData(List<string> serverNames, ConnectionFactory connectionFactory)
    {
        // A deferred query, so each call below that enumerates it creates fresh Server objects.
        var servers = serverNames.Select(s => new Server(s));

        // Cancellation is checked before each of the three deletion steps, so a cancel stops the
        // sequence before the next step starts.
        _cancellationToken.ThrowIfCancellationRequested();

        // Receives the plain names, the task's MoId and the connection factory.
        DMLAuditHelper.RemoveFromNoneAuditedServers(serverNames, _moId, connectionFactory, _taskInfo, _cancellationToken);

        _cancellationToken.ThrowIfCancellationRequested();

        TraceManager.RemoveOldCollectionTracing(
            servers,
            _taskInfo.LocalSavePath,
            _moId,
            connectionFactory);

        _cancellationToken.ThrowIfCancellationRequested();

        TraceReaderHelper.DeteleTraces(servers, _taskInfo, connectionFactory);
    }

    #region EventMonitors

    private void DeleteMonitoringData(List<ItemKey> excludedServers)
    {
        try
        {
            // Removes the stored accounts for the keys. A failure is only traced as a warning, so
            // the import steps that follow still run.
            _taskRepository.RemoveAccounts(excludedServers);
        }
        catch (Exception ex)
        {
            string msg = string.Format("Deleting eventmonitors failed, {0}", ex);
            Trace.TraceWarning(msg);
        }
    }

    /// <summary>
    /// Unlike the other removal helpers, this one logs at error level and rethrows, so the caller
    /// sees the failure.
    /// </summary>
    private void ExcludeItemsFromMonitoring<T>(List<ItemKey> excludedServers, FileBackedStore<T> eventMonitorRepository) where T : IItemLocation
    {
        try
        {
            eventMonitorRepository.RemoveKeys(excludedServers);
        }
        catch (Exception ex)
        {
            Trace.TraceError(string.Format("Excluding items from monitoring failed, {0}", ex));

            throw;
        }
    }
    #endregion
    #endregion
    #region AgRepository monitoring

    public void ImportAgItems(List<AgItem> AgItems, ConnectionFactory connectionFactory)
    {
        if (!CollectionHelper.HasListItems(AgItems))
        {
            return;
        }

        // Each AG item is processed in its own try. A failure is traced with the item's value and
        // AgId, and the loop continues.
        foreach (var item in AgItems)
        {
            try
            {
                MonitorAgItem(item, connectionFactory);
            }
            catch (Exception ex)
            {
                Trace.TraceWarning(string.Format("Monitoring Ag failed, {0}, {1} {2}", item.ItemKey.ItemValue, item.AgId, ex));
            }
        }

        // Accounts, temp folders and store keys are removed for every passed AG item, including
        // those whose trace cleanup failed or was skipped.
        DeleteMonitoringData(AgItems.Select(p => p.ItemKey).ToList());

        DeleteTempFolders(AgItems.Select(p => p.Path).ToList());

        ExcludeItemsFromMonitoring<AgItem>(AgItems.Select(p => p.ItemKey).ToList(), _agRepository);
    }

    private void MonitorAgItem(AgItem item, ConnectionFactory connectionFactory)
    {
        _cancellationToken.ThrowIfCancellationRequested();
        // Without a stored account the item's trace cleanup is skipped silently.
        var accountInfo = _taskRepository.FindAccount(item.ItemKey);
        if (accountInfo == null)
            return;

        // A null impersonation token also skips cleanup without logging.
        var tokenHolder = ImpersonationFactory.CreateToken(item.ItemKey.ItemValue, accountInfo, null);
        if (tokenHolder == null)
        {
            return;
        }

        var servers = new List<IServer>();

        // One Server is created per listed instance with the AG id. The token is registered with
        // the connection factory for each, so trace removal can connect with the item's account.
        foreach (var sqlServerInstance in item.Servers)
        {
            var server = new Server(sqlServerInstance, item.AgId);

            servers.Add(server);
            connectionFactory.AddToken(server, tokenHolder);
        }

        _cancellationToken.ThrowIfCancellationRequested();

        // Removes old collection tracing for all the group's servers under the task's local save
        // path.
        TraceManager.RemoveOldCollectionTracing(
           servers,
           _taskInfo.LocalSavePath,
           _moId,
           connectionFactory);

        _cancellationToken.ThrowIfCancellationRequested();

        // Then deletes the traces through the same connection factory and task info.
        TraceReaderHelper.DeteleTraces(servers, _taskInfo, connectionFactory);
    }
    #endregion
}

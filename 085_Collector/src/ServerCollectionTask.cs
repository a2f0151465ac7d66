/*
 * Runs one collection pass for a managed object: builds SQL Server targets from the current scope
 * and from servers stored locally, probes them in parallel for @@SERVERNAME, major version and
 * online databases, reconciles them with stored records and registers them in the scope provider.
 * Availability group items are then resolved to a group_id, reconciled with stored AG records,
 * expanded into databases and replicas, and added to the scope. _currentServerItems,
 * _currentAgItems and _connectionFactory are filled by earlier steps and read by later ones, so
 * Execute's order is required. Last, enabled data classification receives the servers, and its
 * statuses become health events.
 */
using ClassificationPatchSettings = Ellavan.SQLA.Common.Services.Interfaces.ClassificationPatchSettings;
using DcReceiverSettings = Ellavan.SQLA.Common.Services.Interfaces.DcReceiverSettings;
using RestApiDcReceiverSettings = Ellavan.SQLA.Common.Services.Interfaces.RestApiDcReceiverSettings;
using CancellationToken = Ellavan.Spa.Common.CancellationToken;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using Ellavan.SQLA.Collector.Configuration.Host.Common;
using Ellavan.SQLA.Common;
using Ellavan.SQLA.Common.ErrorReporting;
using ELMLib.Impersonation;
using Ellavan.SQLA.Common.ScopeProvider;
using Ellavan.SQLA.Common.Services;
using Ellavan.SQLA.Common.Services.Interfaces;
using Ellavan.SQLA.Common.StateProvider;
using Ellavan.SQLA.Helper.CS.Configuration;
using Ellavan.SQLA.Library.DatabaseManagment;
using Ellavan.SQLA.Library.DataClassification;
using Ellavan.SQLA.Library.ServerSessions;
using Ellavan.SQLA.Library.ServerSessions.Version2;

internal sealed class ServerCollectionTask
{
    /// <summary>
    /// SqlId placeholder written for every server when data classification is off.
    /// UpdateServerItems also treats a stored item with this value as replaceable rather than as a
    /// redeployed server.
    /// </summary>
    private readonly string _globalDefaultInstance = "MSSQLSERVER";
    /// <summary>
    /// Task name passed to RegisterTasks and to EventWriter.GetEventWriter when further work must
    /// be scheduled or data classification statuses reported.
    /// </summary>
    private readonly string _pendingTasksToRegister = "SqlCollector";

    /// <summary>
    /// Servers for this pass, keyed by name ignoring case. Scope and stored entries that differ
    /// only in case collapse to one, and the scope entry wins because it is added first.
    /// </summary>
    private readonly Dictionary<string, ServerTarget> _currentServerItems = new Dictionary<string, ServerTarget>(StringComparer.InvariantCultureIgnoreCase);
    /// <summary>
    /// Availability groups resolved in this pass, keyed by the scope item's name ignoring case.
    /// FindAgList fills it, GetAgConfig drops redeployed groups, and AgItemsRegister sets each
    /// entry's enabled flag.
    /// </summary>
    private readonly Dictionary<string, AgTarget> _currentAgItems = new Dictionary<string, AgTarget>(StringComparer.InvariantCultureIgnoreCase);

    private readonly TaskInfo _taskInfo;
    private readonly string _moId;
    private readonly bool _isDcEnabled;
    /// <summary>
    /// When true, data classification statuses are fetched with no delay, and the pending task name
    /// is registered even if there is nothing to report.
    /// </summary>
    private readonly bool _isMorePendingTasks;
    private readonly IHostServiceProvider _hostServiceProvider;
    private readonly DataClassificationOmit _omits;
    private readonly IHealthProvider _healthProvider;
    private readonly TaskStateProvider _taskStateProvider;
    private readonly EventWriter _eventWriter;
    private readonly CancellationToken _cancellationToken;
    private readonly ServerItemStore _serverItemsProvider;
    private readonly AgItemStore _agItemsProvider;
    /// <summary>
    /// Account store keyed by ItemKey. Accounts are stored for registered servers and AGs, looked
    /// up for stored servers, and removed when an AG record is moved to a new key.
    /// </summary>
    private readonly IAccountStore _tokenProvider;
    /// <summary>
    /// CollectorSync built over the same server, AG and account store instances. It is used here
    /// for Initialize, ImportNames and ImportAgItems.
    /// </summary>
    private readonly IDatabaseLoader _agItemTokenProvider;

    /// <param name="omits">DataClassification items omits.</param>
    /// <param name="cancellationToken">запрос отмены текущей задачи</param>
    public ServerCollectionTask(
        TaskInfo taskInfo,
        IHostServiceProvider hostServiceProvider,
        DataClassificationOmit omits,
        bool isDcEnabled,
        bool isMorePendingTasks,
        IHealthProvider healthProvider,
        TaskStateProvider taskStateProvider,
        EventWriter eventWriter,
        CancellationToken cancellationToken)
    {
        // Only taskInfo and eventWriter are checked; the other dependencies are stored as given.
        if (taskInfo == null)
        {
            throw new ArgumentNullException("taskInfo");
        }

        if (eventWriter == null)
        {
            throw new ArgumentNullException("eventWriter");
        }

        _taskInfo = taskInfo;
        // Managed object id that goes into every ItemKey built here and filters stored items to
        // this object.
        _moId = taskInfo.ManagedObjectGuid;
        _hostServiceProvider = hostServiceProvider;
        _omits = omits;
        _isDcEnabled = isDcEnabled;
        _isMorePendingTasks = isMorePendingTasks;
        _healthProvider = healthProvider;
        _taskStateProvider = taskStateProvider;
        _eventWriter = eventWriter;
        _cancellationToken = cancellationToken;

        // Both stores use the task's local save path, and the same instances are also given to
        // CollectorSync below.
        _serverItemsProvider = new ServerItemStore(taskInfo.LocalSavePath);
        _agItemsProvider = new AgItemStore(taskInfo.LocalSavePath);
        _tokenProvider = new AccountNodeStore();
        _agItemTokenProvider = new CollectorSync(taskInfo, _serverItemsProvider, _agItemsProvider, _tokenProvider, hostServiceProvider, cancellationToken);
    }


    /// <summary>
    /// Runs the pass in the order later steps depend on. Servers must be registered and the
    /// ConnectionFactory built before probing, and probed SqlIds are needed before GetTokens
    /// reconciles them. AGs must be resolved and reconciled before their details are loaded and
    /// published. DiscoverServers, GetTokens, GetAgConfig and AgItemsUpdate run inside
    /// NamedLockRunner.RunExclusiveGlobal with the cancellation token; the parallel probing steps
    /// run outside it.
    /// </summary>
    public void Execute()
    {
        System.Diagnostics.Trace.TraceInformation("[Orchestrator] Start work");
        NamedLockRunner.RunExclusiveGlobal(_cancellationToken, DiscoverServers);

        // On cancellation this returns early, and the servers keep no SqlId or database list.
        GetDatabaseConfig();

        NamedLockRunner.RunExclusiveGlobal(_cancellationToken, GetTokens);
        System.Diagnostics.Trace.TraceInformation("[Account GetTokens] end");
        System.Diagnostics.Trace.TraceInformation("[CollectorData] DataCollection  start");

        FindAgList();

        NamedLockRunner.RunExclusiveGlobal(_cancellationToken, GetAgConfig);

        AgItemsRegister();

        NamedLockRunner.RunExclusiveGlobal(_cancellationToken, AgItemsUpdate);

        System.Diagnostics.Trace.TraceInformation("[CollectorData] DataCollection  end");

        // Runs even if an earlier parallel step returned early on cancellation; its own errors are
        // caught and reported inside it.
        DataContainersUpload();
    }

    /// <summary>
    /// Null until RegisterServers runs inside DiscoverServers; every later step that opens a
    /// connection goes through it.
    /// </summary>
    private ConnectionFactory _connectionFactory;
    /// <summary>
    /// Returns the factory built by the last DiscoverServers call, or null before Execute has
    /// reached that step.
    /// </summary>
    public ConnectionFactory GetConnectionFactory()
    {
        return _connectionFactory;
    }
    private void DiscoverServers()
    {
        System.Diagnostics.Trace.TraceInformation("[DiscoverServers] Начало опроса серверов");

        // Clear runs before RegisterServers reads the store, and CollectorSync.Initialize runs
        // between them, all under the global lock taken by Execute.
        _serverItemsProvider.Clear();
        _agItemTokenProvider.Initialize();
        RegisterServers();

        System.Diagnostics.Trace.TraceInformation("[DiscoverServers] End");
    }

    /// <summary>
    /// Builds _currentServerItems in two passes and then builds the ConnectionFactory from it.
    /// Scope servers become Fixed with the scope's account. Stored servers of this managed object
    /// that are not in scope become Saved, using the account stored for their key or else the task
    /// account. A stored server with neither account is skipped with a warning. Example: scope {A}
    /// and store {A, B} give A as Fixed and B as Saved.
    /// </summary>
    private void RegisterServers()
    {
        // Deferred LINQ query: the store is read when the foreach below enumerates it, after the
        // scope servers have been added.
        var savedServerItems = _serverItemsProvider.GetItems().Where(w => w.ItemKey.MoId == _moId);

        foreach (var item in _taskInfo.ScopeProvider.GetServerItems())
        {
            var wrapped = new ServerTarget();
            wrapped.SetName(item.Name);
            wrapped.SetAccount((AccountInfo)item.AccountInfo);
            wrapped.SetState(ServerItemType.Fixed);
            // Add throws on a second scope server with the same name ignoring case, which aborts
            // the whole step.
            _currentServerItems.Add(item.Name, wrapped);
        }

        // Регистрируем все серверы
        foreach (var item in savedServerItems)
        {
            // Skips stored servers already taken from the scope, so a server present in both is
            // treated as Fixed.
            if (!_currentServerItems.ContainsKey(item.ItemKey.ItemValue))
            {
                //даже если элемент не смог опросится, он должен быть зарегистрирован
                try
                {
                    var account = _tokenProvider.FindAccount(item.ItemKey);
                    // Falls back to the task-level account when none was stored for this key.
                    if (account == null) account = _taskInfo.AccountInfo;
                    if (account != null)
                    {
                        var serverInfoWrapper = new ServerTarget();
                        serverInfoWrapper.SetName(item.ItemKey.ItemValue);
                        serverInfoWrapper.SetAccount(account);
                        serverInfoWrapper.SetState(ServerItemType.Saved);
                        _currentServerItems.Add(item.ItemKey.ItemValue, serverInfoWrapper);
                    }
                    else
                    {
                        System.Diagnostics.Trace.TraceWarning("[RegisterServers] CASE: Ошибка получения данных сервера из таблицы Ag_Server_items.  Object: " + item.ItemKey.ItemValue);
                    }
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.TraceWarning($"[RegisterServers] Ошибка получения данных сервера из таблицы Ag_Server_items. Object: {item.ItemKey.ItemValue}\nException: {ex}");
                }
            }
        }

        // One impersonation token per current server name, each made from that server's account.
        // The factory is built from these tokens, and later server connections go through it.
        var impersonationTokens = ImpersonationFactory.CreateTokens(_currentServerItems.Values.ToDictionary(k => k.GetName(), v => v.GetAccount()), _eventWriter);
        _connectionFactory = new ConnectionFactory(impersonationTokens);
    }

    /// <summary>
    /// Passes the names of Saved servers, those known only from the store, to
    /// CollectorSync.ImportNames with the connection factory, then reconciles the Fixed servers
    /// against the store.
    /// </summary>
    private void GetTokens()
    {
        System.Diagnostics.Trace.TraceInformation("[GetTokens] Start");
        _agItemTokenProvider.ImportNames(_currentServerItems.Values.Where(w => w.GetState() == ServerItemType.Saved).Select(s => s.GetName()), _connectionFactory);
        UpdateServerItems();
        System.Diagnostics.Trace.TraceInformation("[GetTokens] End");
    }

    /// <summary>
    /// Reconciles each Fixed server with the stored ServerItems, matching first by SqlId and then
    /// by key. With data classification off, the SqlId match is ignored, and every server is
    /// handled by key with SqlId MSSQLSERVER. Keys queued in itemsToRemove are removed only after
    /// the loop.
    /// </summary>
    private void UpdateServerItems()
    {
        // Snapshot of stored items keyed by ItemKey, taken before any change in this method.
        // ToDictionary throws if two stored items have equal keys.
        var savedItems = _serverItemsProvider.GetItems().ToDictionary(s => s.ItemKey, v => v);
        var itemsToRemove = new List<ItemKey>();

        foreach (var server in _currentServerItems.Values.Where(w => w.GetState() == ServerItemType.Fixed))
        {
            var serverName = server.GetName();
            var sqlId = server.GetSqlId();
            // Example: the probe returned HOST\INST. With data classification on, the stored value
            // is HOST\INST; with it off, it is MSSQLSERVER.
            var effectiveSqlId = _isDcEnabled ? sqlId : _globalDefaultInstance;
            var itemKey = new ItemKey() { ItemValue = server.GetName(), MoId = _moId };

            System.Diagnostics.Trace.TraceInformation("[GetTokens] Server: " + serverName + " SqlId: " + sqlId);

            // Finds a stored item under any key with the same SqlId. Whether one exists, and under
            // which key, decides whether this server is new, unchanged, or already stored under
            // another name.
            var sameSqlIdItem = savedItems.Values.FirstOrDefault(p => p.SqlId == sqlId);
            // Taken when no stored item shares this SqlId, and always when data classification is
            // off.
            if (sameSqlIdItem == null || !_isDcEnabled)
            {
                if (savedItems.ContainsKey(itemKey))
                {
                    var savedItem = savedItems[itemKey];
                    // A stored or effective SqlId of MSSQLSERVER is treated as compatible, since
                    // one side was recorded without a real SqlId. Otherwise, reaching here with
                    // data classification on means the item stored under this name has a different
                    // real SqlId. Example: stored HOST\A and probed HOST\B are reported as a
                    // redeployment, and the server is not registered.
                    if (savedItem.SqlId == _globalDefaultInstance || effectiveSqlId == _globalDefaultInstance)
                    {
                        // The stored item gets the new SqlId and is then passed to Remove;
                        // registration below still proceeds for this server.
                        if (savedItem.SqlId != effectiveSqlId)
                        {
                            var oldSqlId = savedItem.SqlId;
                            savedItem.SqlId = effectiveSqlId;
                            _serverItemsProvider.Remove(savedItem);
                            System.Diagnostics.Trace.TraceInformation("[GetTokens] SqlId of server " + serverName + " changed to " + effectiveSqlId + " from " + oldSqlId);
                        }

                        _tokenProvider.StoreAccount(itemKey, server.GetAccount());
                        _taskInfo.ScopeProvider.AddServer(serverName, server.GetDatabases());
                        System.Diagnostics.Trace.TraceInformation("[GetTokens] Server is registered: " + serverName + " SqlId: " + effectiveSqlId);
                    }
                    else
                    {
                        _eventWriter.WriteTargetErrorEvent(serverName, "Server " + serverName + " was redeployed while monitoring.", null);
                        System.Diagnostics.Trace.TraceWarning("[GetTokens] Server " + serverName + " has SqlId " + effectiveSqlId + ", saved SqlId " + savedItem.SqlId);
                    }
                }
                else
                {
                    // New server: creates its session directory under the local save path and
                    // stores it with the effective SqlId before registering the account and the
                    // scope entry.
                    var sessionDirectory = ServerSessionFunctions.GetAndCreateServerSessionDir(_taskInfo.LocalSavePath, _moId, serverName);
                    _serverItemsProvider.Add(new ServerItem { ItemKey = itemKey, SqlId = effectiveSqlId, Path = sessionDirectory });
                    _tokenProvider.StoreAccount(itemKey, server.GetAccount());
                    _taskInfo.ScopeProvider.AddServer(serverName, server.GetDatabases());
                    System.Diagnostics.Trace.TraceInformation("[GetTokens] Server is added: " + serverName + " SqlId: " + effectiveSqlId);
                }
            }
            else if (sameSqlIdItem.ItemKey == itemKey)
            {
                _tokenProvider.StoreAccount(itemKey, server.GetAccount());
                _taskInfo.ScopeProvider.AddServer(serverName, server.GetDatabases());
                System.Diagnostics.Trace.TraceInformation("[GetTokens] Server is registered: " + serverName + " SqlId: " + effectiveSqlId);
            }
            else
            {
                // Same SqlId under a different key means one instance reached through two names.
                // This name is not registered, and its own stored item, if any, is queued for
                // removal so the other name keeps the record.
                System.Diagnostics.Trace.TraceInformation("[GetTokens] Server is registered under another name: " + serverName + " SqlId: " + effectiveSqlId);
                _eventWriter.WriteTargetWarningEvent(serverName, "Server " + serverName + " is already monitored under another name.", null);
                if (savedItems.ContainsKey(itemKey))
                {
                    System.Diagnostics.Trace.TraceWarning("[GetTokens] Server item is removed: " + serverName + " SqlId: " + effectiveSqlId);
                    itemsToRemove.Add(itemKey);
                }
            }
        }

        // Runs once after the loop with every key queued by the another-name branch; an empty list
        // is passed when none was queued.
        _serverItemsProvider.RemoveKeys(itemsToRemove);
    }

    private void GetDatabaseConfig()
    {
        System.Diagnostics.Trace.TraceInformation("[GetDatabaseConfig] Start");

        Func<string, ServerItemType, ServerProbeResult> probe = ProbeServer;
        // Each BeginInvoke runs ProbeServer on a thread pool thread; the dictionary keeps the
        // pending result for each server name.
        var results = _currentServerItems.ToDictionary(k => k.Key, v => probe.BeginInvoke(v.Key, v.Value.GetState(), null, null));

        while (results.Values.Any(r => !r.IsCompleted))
        {
            if (_cancellationToken.IsCancellationRequested)
            {
                return;
            }
            System.Threading.Thread.Sleep(1000);
        }

        foreach (var result in results)
        {
            // EndInvoke yields ProbeServer's return value; ProbeServer catches its own exceptions
            // and turns every failure into null.
            var probeResult = probe.EndInvoke(result.Value);
            if (probeResult == null)
            {
                if (_currentServerItems[result.Key].GetState() != ServerItemType.Saved)
                {
                    _currentServerItems.Remove(result.Key);
                }
            }
            else
            {
                var server = _currentServerItems[result.Key];
                server.SetSqlId(probeResult.GetServerName());
                server.SetDatabases(probeResult.GetDatabases());
            }
        }

        System.Diagnostics.Trace.TraceInformation("[GetDatabaseConfig] End");
    }

    /// <summary>
    /// Wraps QueryServer so no exception reaches the parallel caller. A failing Fixed server
    /// produces a target error event, while a failing Saved server only logs a warning. An
    /// unsupported version gives an error event for either kind.
    /// </summary>
    private ServerProbeResult ProbeServer(string serverName, ServerItemType itemType)
    {
        try
        {
            var result = QueryServer(serverName, _connectionFactory);
            System.Diagnostics.Trace.TraceInformation(string.Format("[GetDatabaseConfig] Server: {0} SQL name: {1} Version: {2}", serverName, result.GetServerName(), result.GetVersionMajor()));
            if (!IsSupportedVersion(result))
            {
                _eventWriter.WriteTargetErrorEvent(serverName, "The SQL Server version is not supported.", null);
                return null;
            }
            return result;
        }
        catch (Exception ex)
        {
            if (itemType == ServerItemType.Fixed)
            {
                System.Diagnostics.Trace.TraceError(string.Format("[GetDatabaseConfig] Server: {0} Exception: {1}", serverName, ex));
                _eventWriter.WriteTargetErrorEvent(serverName, "Failed to collect data from server " + serverName + ".", ex);
            }
            else
            {
                System.Diagnostics.Trace.TraceWarning(string.Format("[GetDatabaseConfig] Server: {0} Exception: {1}", serverName, ex));
            }
            return null;
        }
    }

    /// <summary>
    /// Major version 9 or higher is accepted; for example, a ServerVersion of 8.00.x gives 8 and is
    /// rejected.
    /// </summary>
    private bool IsSupportedVersion(ServerProbeResult result)
    {
        return result.GetVersionMajor() >= 9;
    }

    private static ServerProbeResult QueryServer(string serverName, ConnectionFactory connectionFactory)
    {
        ServerProbeResult result;
        using (var connection = connectionFactory.CreateConnection(serverName))
        {
            connection.Open();
            using (var command = new SqlCommand("SELECT @@SERVERNAME", connection.SqlConnection))
            {
                command.CommandTimeout = 60;
                var sqlServerName = (string)command.ExecuteScalar();
                var version = connection.SqlConnection.ServerVersion;
                // The major version is the text before the first dot of ServerVersion, so
                // 15.00.2000 gives 15. A value without a dot makes Substring throw, which
                // ProbeServer catches.
                var versionMajor = Convert.ToInt32(version.Substring(0, version.IndexOf('.')));
                result = new ServerProbeResult(sqlServerName, versionMajor);
            }
        }

        using (var connection = connectionFactory.CreateConnection(serverName))
        {
            connection.Open();
            // state = 0 keeps ONLINE databases. From version 11, where sys.databases has
            // replica_id, databases belonging to an availability group are excluded; those
            // databases reach the scope through AgItemsUpdate instead.
            var query = result.GetVersionMajor() >= 11
                ? "SELECT name FROM sys.databases WHERE state = 0 AND replica_id IS NULL"
                : "SELECT name FROM sys.databases WHERE state = 0";
            using (var command = new SqlCommand(query, connection.SqlConnection))
            {
                command.CommandTimeout = 60;
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        result.GetDatabases().Add((string)reader["name"]);
                    }
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Resets the AG store, then resolves every AG item in scope concurrently, with the same
    /// polling and early return on cancellation as GetDatabaseConfig. Resolved groups are added to
    /// _currentAgItems by item name. Items that fail have already been reported by TryLoadAgTarget
    /// and are left out. Two scope items whose names differ only in case make Add throw.
    /// </summary>
    private void FindAgList()
    {
        System.Diagnostics.Trace.TraceInformation("[FindAgList] Start");
        _agItemsProvider.Clear();

        Func<IItemInfo, AgTarget> loadAgTarget = TryLoadAgTarget;
        var results = _taskInfo.ScopeProvider.GetAgItems().ToDictionary(k => k, v => loadAgTarget.BeginInvoke(v, null, null));

        while (results.Values.Any(r => !r.IsCompleted))
        {
            if (_cancellationToken.IsCancellationRequested)
            {
                return;
            }
            System.Threading.Thread.Sleep(1000);
        }

        foreach (var result in results)
        {
            var agItem = result.Key;
            var agTarget = loadAgTarget.EndInvoke(result.Value);
            if (agTarget != null)
            {
                _currentAgItems.Add(agItem.Name, agTarget);
            }
        }
        System.Diagnostics.Trace.TraceInformation("[FindAgList] End");
    }

    /// <summary>
    /// A null result and an exception produce the same item error event; the exception is attached
    /// only in the second case.
    /// </summary>
    private AgTarget TryLoadAgTarget(IItemInfo item)
    {
        try
        {
            var agTarget = WorkAgCollectionByItem(item);
            if (agTarget == null)
            {
                _eventWriter.WriteItemErrorEvent(item.Name, "Failed to get the availability group information.", null);
            }
            return agTarget;
        }
        catch (Exception ex)
        {
            _eventWriter.WriteItemErrorEvent(item.Name, "Failed to get the availability group information.", ex);
            return null;
        }
    }

    /// <summary>
    /// Connects to the server named by the AG item with an impersonation token created from the
    /// item's account, and reads the group_id for item.AgName. Returns an AgTarget holding the id,
    /// name, item and token. A missing token, or a group not found on that server, returns null.
    /// </summary>
    private AgTarget WorkAgCollectionByItem(IItemInfo item)
    {
        string serverName = item.Name;

        var agToken = ImpersonationFactory.CreateToken(serverName, (AccountInfo)item.AccountInfo, _eventWriter);
        if (agToken == null)
        {
            System.Diagnostics.Trace.TraceError("[FindAgList] Server: " + serverName + " SQL Token error");
            return null;
        }

        string agId;
        using (var connection = _connectionFactory.CreateAgConnetion(serverName, agToken))
        {
            connection.Open();
            using (var command = new SqlCommand("SELECT group_id FROM sys.availability_groups WHERE name = @agName", connection.SqlConnection))
            {
                // A null AgName is sent as DBNull, and a comparison with NULL matches no row, so
                // the method returns null.
                command.Parameters.AddWithValue("@agName", (object)item.AgName ?? DBNull.Value);
                command.CommandTimeout = 600;
                var result = command.ExecuteScalar();
                if (result == null)
                {
                    return null;
                }
                // ExecuteScalar returns null when no row matches. group_id is a uniqueidentifier,
                // kept here as a lowercase string that later equality checks compare against.
                agId = ((Guid)result).ToString().ToLower();
                System.Diagnostics.Trace.TraceInformation("[FindAgList] Server: " + serverName + " AgId: " + agId);
            }
        }

        if (string.IsNullOrEmpty(agId))
        {
            return null;
        }

        var agItemInfo = new AgTarget();
        agItemInfo.SetAgId(agId);
        agItemInfo.SetAgName(item.AgName);
        agItemInfo.SetItemInfo(item);
        agItemInfo.SetToken(agToken);

        // Registers the token under agId, the key that GetAgDatabases and GetAgServers later pass
        // to CreateAgConnection.
        _connectionFactory.AddAgToken(agId, serverName, agToken);
        return agItemInfo;
    }

    /// <summary>
    /// Reconciles each resolved AG with the stored AgItems, matching by AgId ignoring case. An
    /// unknown AgId gets a new session directory and record. A record stored under another item key
    /// is moved to the current key when its ItemId matches, keeping its session path. A different
    /// ItemId means the group was redeployed, and the AG is dropped from this pass. Each AG not
    /// dropped has its account stored under the current key.
    /// </summary>
    private void GetAgConfig()
    {
        System.Diagnostics.Trace.TraceInformation("[GetAgInfo] Start");

        var savedAgItems = _agItemsProvider.GetItems();

        var agsToRemove = new List<string>();

        foreach (var item in _currentAgItems)
        {
            var itemKey = new ItemKey();
            itemKey.MoId = _moId;
            itemKey.ItemValue = item.Key;

            var itemId = item.Value.GetItemInfo().Id;
            var agId = item.Value.GetAgId();

            var savedItem = savedAgItems.FirstOrDefault(p => p.AgId.Equals(agId, StringComparison.CurrentCultureIgnoreCase));

            if (savedItem == null)
            {
                var sessionDirectory = ServerSessionFunctions.GetAndCreateAgSessionDir(_taskInfo.LocalSavePath, _moId, agId);
                _agItemsProvider.Add(
                        new AgItem
                        {
                            ItemKey = itemKey,
                            AgId = agId,
                            Path = sessionDirectory,
                            ItemId = itemId
                        }
                    );
                System.Diagnostics.Trace.TraceInformation(
                    "[GetAgInfo] CASE 1: Server is not registered. AG: " + item.Key +
                    " Name: " + item.Value.GetAgName() + " AgId: " + agId + " ItemId: " + itemId);
            }
            else if (savedItem.ItemKey != itemKey)
            {
                // Same scope item under a new key: the old key's record and account are removed,
                // then the record is added again under the new key with the same Path.
                if (savedItem.ItemId == itemId)
                {
                    var agToUpdate = new AgItem
                    {
                        ItemKey = itemKey,
                        AgId = agId,
                        Path = savedItem.Path,
                        ItemId = itemId
                    };

                    var agsToClear = new[]
                    {
                        savedItem.ItemKey
                    };
                    _agItemsProvider.RemoveKeys(agsToClear);
                    _tokenProvider.RemoveAccounts(agsToClear);
                    _agItemsProvider.Add(agToUpdate);
                }
                else
                {
                    _eventWriter.WriteItemWarningEvent(item.Key, $"The current AG {item.Key} was redeployed while monitoring", null);
                    // Removal waits until after the loop, because removing from _currentAgItems
                    // while enumerating it would throw InvalidOperationException. continue skips
                    // storing the account.
                    agsToRemove.Add(item.Key);
                    continue;
                }
            }

            _tokenProvider.StoreAccount(itemKey, (AccountInfo)item.Value.GetItemInfo().AccountInfo);
        }

        foreach (var ag in agsToRemove)
        {
            _currentAgItems.Remove(ag);
        }
        System.Diagnostics.Trace.TraceInformation("[GetAgInfo] End");
    }

    /// <summary>
    /// Loads the databases and replicas of every resolved AG concurrently, polling every second; on
    /// cancellation it returns before any flag is set. Each AG's enabled flag records whether its
    /// details loaded, and AgItemsUpdate skips disabled ones.
    /// </summary>
    private void AgItemsRegister()
    {
        System.Diagnostics.Trace.TraceInformation("[CollectorData] AgItemsRegister  start");

        Func<AgTarget, bool> loadAgDetails = TryLoadAgDetails;
        var results = _currentAgItems.ToDictionary(k => k.Key, v => loadAgDetails.BeginInvoke(v.Value, null, null));

        while (results.Values.Any(r => !r.IsCompleted))
        {
            if (_cancellationToken.IsCancellationRequested)
            {
                return;
            }
            System.Threading.Thread.Sleep(1000);
        }

        foreach (var result in results)
        {
            var agKey = result.Key;
            var isEnabled = loadAgDetails.EndInvoke(result.Value);
            _currentAgItems[agKey].SetEnabled(isEnabled);
        }
        System.Diagnostics.Trace.TraceInformation("[FindAgList] End");
        System.Diagnostics.Trace.TraceInformation("[CollectorData] AgItemsRegister  end");
    }

    /// <summary>
    /// Turns any failure from LoadAgDetails into false plus an item error event naming the AG.
    /// </summary>
    private bool TryLoadAgDetails(AgTarget agTarget)
    {
        try
        {
            LoadAgDetails(agTarget);
            return true;
        }
        catch (Exception ex)
        {
            _eventWriter.WriteItemErrorEvent(agTarget.GetItemInfo().Name, "Failed to get the availability group details: " + agTarget.GetAgName(), ex);
            return false;
        }
    }

    /// <summary>
    /// Reads databases first and servers second. A failure in either step is traced with the list
    /// that failed and then rethrown, so TryLoadAgDetails reports it. The AG keeps whatever list
    /// was set before the failure.
    /// </summary>
    private void LoadAgDetails(AgTarget agTarget)
    {
        string agId = agTarget.GetAgId();
        string agName = agTarget.GetAgName();

        try
        {
            var databases = GetAgDatabases(agId);
            agTarget.SetDatabaseList(databases);
            System.Diagnostics.Trace.TraceInformation("[AgItemsRegister] AG: " + agName + " Databases: " + string.Join(", ", databases));
        }
        catch (Exception ex)
        {
            System.Diagnostics.Trace.TraceError(string.Format("[AgItemsRegister] Failed to get databases. AG: {0} AgId: {1} Exception: {2}", agName, agId, ex));
            throw;
        }

        try
        {
            var servers = GetAgServers(agId);
            agTarget.SetServers(servers);
            System.Diagnostics.Trace.TraceInformation("[AgItemsRegister] AG: " + agName + " Servers: " + string.Join(", ", servers));
        }
        catch (Exception ex)
        {
            System.Diagnostics.Trace.TraceError(string.Format("[AgItemsRegister] Failed to get servers. AG: {0} AgId: {1} Exception: {2}", agName, agId, ex));
            throw;
        }
    }

    /// <summary>
    /// Lists the AG's databases from sys.availability_databases_cluster, connecting through the
    /// token registered for agId by WorkAgCollectionByItem.
    /// </summary>
    private List<string> GetAgDatabases(string agId)
    {
        var databases = new List<string>();
        using (var connection = _connectionFactory.CreateAgConnection(agId))
        {
            connection.Open();
            using (var command = new SqlCommand("SELECT database_name FROM sys.availability_databases_cluster WHERE group_id = @agId", connection.SqlConnection))
            {
                command.Parameters.AddWithValue("@agId", (object)agId ?? DBNull.Value);
                command.CommandTimeout = 600;
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        databases.Add((string)reader["database_name"]);
                    }
                }
            }
        }
        return databases;
    }

    /// <summary>
    /// Lists the AG's replica server names, one per row of sys.availability_replicas, through the
    /// same agId connection.
    /// </summary>
    private List<string> GetAgServers(string agId)
    {
        var servers = new List<string>();
        using (var connection = _connectionFactory.CreateAgConnection(agId))
        {
            connection.Open();
            using (var command = new SqlCommand("SELECT replica_server_name FROM sys.availability_replicas WHERE group_id = @agId", connection.SqlConnection))
            {
                command.Parameters.AddWithValue("@agId", (object)agId ?? DBNull.Value);
                command.CommandTimeout = 600;
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        servers.Add((string)reader["replica_server_name"]);
                    }
                }
            }
        }
        return servers;
    }

    /// <summary>
    /// For each enabled AG, adds a scope entry for the AG item itself, built with the extra true
    /// argument, and one entry per replica server. Each entry carries the AG's database list, and
    /// each gets the AG's token in the connection factory. Example: an AG with replicas N1 and N2
    /// yields three scope entries. The stored AgItem with the same AgId then receives the replica
    /// list and is passed to Remove.
    /// </summary>
    private void AgItemsUpdate()
    {
        System.Diagnostics.Trace.TraceInformation("[AgItemsUpdate] Start");
        foreach (var item in _currentAgItems)
        {
            var agTarget = item.Value;
            if (!agTarget.IsEnabled())
            {
                continue;
            }

            var ag = new Server(agTarget.GetItemInfo().Name, agTarget.GetAgId(), true);
            ag.AddDatabases(agTarget.GetDatabaseList());

            _taskInfo.ScopeProvider.AddServer(ag, agTarget.GetItemInfo());
            _connectionFactory.AddToken(ag, agTarget.GetToken());

            foreach (var server in agTarget.GetServers())
            {
                var agServer = new Server(server, agTarget.GetAgId());
                agServer.AddDatabases(agTarget.GetDatabaseList());
                _taskInfo.ScopeProvider.AddServer(agServer, agTarget.GetItemInfo());
                _connectionFactory.AddToken(agServer, agTarget.GetToken());
            }

            var newAgToSave =
                    _agItemsProvider.GetItems().FirstOrDefault(w => w.AgId == agTarget.GetAgId());
            if (newAgToSave != null)
            {
                newAgToSave.Servers = agTarget.GetServers();
                _agItemsProvider.Remove(newAgToSave);
            }
        }

        BindTokensForAgLoosedAlwaysOnItems();
        System.Diagnostics.Trace.TraceInformation("[AgItemsUpdate] End");
    }

    /// <summary>
    /// Collects stored AgItems of this managed object whose AgId matches no AG kept in this pass,
    /// such as a group whose item failed to resolve or was dropped as redeployed. These are passed
    /// to CollectorSync.ImportAgItems with the connection factory.
    /// </summary>
    private void BindTokensForAgLoosedAlwaysOnItems()
    {
        var lostItems = new List<AgItem>();
        foreach (var item in _agItemsProvider.GetItems().Where(p => p.ItemKey.MoId == _moId))
        {
            var agTarget = _currentAgItems.Values.FirstOrDefault(s => s.GetAgId() == item.AgId);
            if (agTarget != null) continue;

            lostItems.Add(item);
            System.Diagnostics.Trace.TraceInformation(string.Format("[AgItemsUpdate] AG item is not found in the current scope: {0}", item));
        }

        _agItemTokenProvider.ImportAgItems(lostItems, _connectionFactory);
    }

    /// <summary>
    /// With data classification enabled, sends every scope server and AG endpoint that is not
    /// omitted, with its database list, to the data classification client, then reads its statuses
    /// and reports them. With it disabled but more tasks pending, registers the pending task and
    /// removes this managed object from the service. Any exception is caught and written as one
    /// error event in the DataClassification category, so a failure here does not fail Execute.
    /// </summary>
    private void DataContainersUpload()
    {
        try
        {
            var status = _taskInfo.DataClassificationConfig.Enabled;
            if (status)
            {
                var dataClassification = _hostServiceProvider.GetDataClassificationClient();

                var allServers = _taskInfo.ScopeProvider.GetAllServers().ToList();
                allServers.AddRange(_taskInfo.ScopeProvider.GetAgEndPoints());
                dataClassification.StartCollect(
                    _moId,
                    allServers
                        .Where(s => !_omits.IsOmitServer(s.Name))
                        .Select(ServerInfo)
                        .ToList(),
                    DataClassificationConfiguration());

                // No wait when more tasks are pending; otherwise GetStatus is given the configured
                // ErrorsDelay.
                var dataClassificationDelay = _isMorePendingTasks ? TimeSpan.Zero : _taskInfo.DataClassificationConfig.ErrorsDelay;
                var dataClassificationStatuses = dataClassification.GetStatus(_moId, dataClassificationDelay);
                HandleDataClassificationStatus(dataClassificationStatuses);
            }
            else if (_isMorePendingTasks)
            {
                _taskStateProvider.RegisterTasks(_pendingTasksToRegister);

                DataContainersClear();
            }
        }
        catch (Exception ex)
        {
            _eventWriter.WriteErrorEvent("Ошибка связи с сервисом классификации данных", ex, "DataClassification");
            System.Diagnostics.Trace.TraceError($"408 tilt todo DataClassification SQLA6613 {ex}");
        }
    }

    /// <summary>
    /// Copies the server name and its databases into the data classification client's ServerInfo.
    /// </summary>
    private ServerInfo ServerInfo(IServer server)
    {
        var serverInfo = new ServerInfo
        {
            Name = server.Name
        };
        serverInfo.Databases.AddRange(server.Databases);
        return serverInfo;
    }

    /// <summary>
    /// Errors from the client are logged at information level and not rethrown.
    /// </summary>
    private void DataContainersClear()
    {
        try
        {
            var dataClassification = _hostServiceProvider.GetDataClassificationClient();

            dataClassification.RemoveMo(_moId);
        }
        catch (Exception ex)
        {
            var message = $"implemented by SQLA-10649: Autodelete of SQL MOs after host service(s) is/are unavailable for more than 72h {ex}";
            System.Diagnostics.Trace.TraceInformation(message);
        }
    }

    /// <summary>
    /// Copies the task's settings into the Interfaces settings types aliased at the top.
    /// RestApiDcReceiverSettings and ClassificationPatchSettings are read unconditionally.
    /// DcReceiverSettings is copied only when present and is otherwise left unset.
    /// </summary>
    private DataClassificationConfiguration DataClassificationConfiguration()
    {
        var config = _taskInfo.DataClassificationConfig;
        var result = new DataClassificationConfiguration
        {
            UseRestApi = config.UseRestApi,
            RestApiDcReceiverSettings = new RestApiDcReceiverSettings
            {
                ServerUrl = config.RestApiDcReceiverSettings.ServerUrl,
                Account = config.RestApiDcReceiverSettings.Account,
                Domain = config.RestApiDcReceiverSettings.Domain,
                Password = config.RestApiDcReceiverSettings.Password
            },
            ClassificationPatchSettings = new ClassificationPatchSettings
            {
                BatchTimeout = config.ClassificationPatchSettings.BatchTimeout,
                RetryTimeout = config.ClassificationPatchSettings.RetryTimeout,
                TotalTimeout = config.ClassificationPatchSettings.TotalTimeout,
            }
        };
        if (config.DcReceiverSettings != null)
        {
            result.DcReceiverSettings = new DcReceiverSettings
            {
                DocumentStoreBatchSize = config.DcReceiverSettings.DocumentStoreBatchSize,
                DocumentRemoveBatchSize = config.DcReceiverSettings.DocumentRemoveBatchSize,
                DocumentSearchBatchSize = config.DcReceiverSettings.DocumentSearchBatchSize,
                VacuumRatio = config.DcReceiverSettings.VacuumRatio,
                EmptySourceReadInterval = config.DcReceiverSettings.EmptySourceReadInterval,
                SourceListUpdateInterval = config.DcReceiverSettings.SourceListUpdateInterval,
                OldDataRetention = config.DcReceiverSettings.OldDataRetention,
                OldDataDeleteInterval = config.DcReceiverSettings.OldDataDeleteInterval,
                DocumentReadPageSize = config.DcReceiverSettings.DocumentReadPageSize,
                DbExclusiveLock = config.DcReceiverSettings.DbExclusiveLock,
                DocumentNameIdSource = config.DcReceiverSettings.DocumentNameIdSource,
                ConsumeStrategyFactor = config.DcReceiverSettings.ConsumeStrategyFactor,
                ConsumeStatsConcurrency = config.DcReceiverSettings.ConsumeStatsConcurrency
            };
        }
        return result;
    }

    /// <summary>
    /// Creates a fresh EventWriter for the pending task name, and registers that task, only when
    /// there are statuses or more pending tasks. Statuses without a server become managed object
    /// events, and those with a server become target events. Error severity gives an error event;
    /// any other severity gives a warning. The writer is null only when the status list is empty,
    /// so the loop then does nothing.
    /// </summary>
    private void HandleDataClassificationStatus(ICollection<StatusInfo> dataClassificationStatuses)
    {
        EventWriter eventWriter = null;

        if (dataClassificationStatuses.Any() || _isMorePendingTasks)
        {
            eventWriter = EventWriter.GetEventWriter(_healthProvider, _moId, _pendingTasksToRegister);
            eventWriter.Configure(_taskInfo.ManagmentObjectName, _taskInfo.ScopeProvider);

            _taskStateProvider.RegisterTasks(_pendingTasksToRegister);
        }

        foreach (var item in dataClassificationStatuses)
        {
            if (item.Server == null)
            {
                if (item.Severity == Severity.Error)
                {
                    eventWriter?.WriteErrorEvent("DataClassification error: " + item.Message, null, "DataClassification");
                }
                else
                {
                    eventWriter?.WriteWarningEvent("DataClassification warning: " + item.Message, null, "DataClassification");
                }
            }
            else
            {
                if (item.Severity == Severity.Error)
                {
                    eventWriter?.WriteTargetErrorEvent(item.Server, "DataClassification error: " + item.Message, null, "DataClassification");
                }
                else
                {
                    eventWriter?.WriteTargetWarningEvent(item.Server, "DataClassification warning: " + item.Message, null, "DataClassification");
                }
            }
        }
    }

    /// <summary>
    /// Fixed servers come from the current scope. Saved servers exist only in the local store for
    /// this managed object and are kept even when unreachable.
    /// </summary>
    private enum ServerItemType
    {
        Fixed = 1,
        Saved = 2
    }

    /// <summary>
    /// Mutable record for one server in _currentServerItems; its SqlId and databases stay null
    /// until a successful probe in GetDatabaseConfig.
    /// </summary>
    private sealed class ServerTarget
    {
        private string _name;
        private ServerItemType _state;
        private string _sqlId;
        private AccountInfo _account;
        private List<string> _databases;

        public string GetName()
        {
            return _name;
        }

        public void SetName(string name)
        {
            _name = name;
        }

        public ServerItemType GetState()
        {
            return _state;
        }

        public void SetState(ServerItemType state)
        {
            _state = state;
        }

        public string GetSqlId()
        {
            return _sqlId;
        }

        public void SetSqlId(string sqlId)
        {
            _sqlId = sqlId;
        }

        public AccountInfo GetAccount()
        {
            return _account;
        }

        public void SetAccount(AccountInfo account)
        {
            _account = account;
        }

        public List<string> GetDatabases()
        {
            return _databases;
        }

        public void SetDatabases(List<string> databases)
        {
            _databases = databases;
        }
    }

    /// <summary>
    /// Mutable record for one resolved AG; _enabled starts true and is overwritten by
    /// AgItemsRegister with whether the details loaded.
    /// </summary>
    private sealed class AgTarget
    {
        private string _agName;
        private string _agId;
        private IItemInfo _itemInfo;
        private IImpersonationToken _token;
        private List<string> _servers;
        private List<string> _databaseList;
        private bool _enabled = true;

        public string GetAgName()
        {
            return _agName;
        }

        public void SetAgName(string agName)
        {
            _agName = agName;
        }

        public string GetAgId()
        {
            return _agId;
        }

        public void SetAgId(string agId)
        {
            _agId = agId;
        }

        public bool IsEnabled()
        {
            return _enabled;
        }

        public void SetEnabled(bool enabled)
        {
            _enabled = enabled;
        }

        public IItemInfo GetItemInfo()
        {
            return _itemInfo;
        }

        public void SetItemInfo(IItemInfo itemInfo)
        {
            _itemInfo = itemInfo;
        }

        public IImpersonationToken GetToken()
        {
            return _token;
        }

        public void SetToken(IImpersonationToken token)
        {
            _token = token;
        }

        public List<string> GetServers()
        {
            return _servers;
        }

        public void SetServers(List<string> servers)
        {
            _servers = servers;
        }

        public List<string> GetDatabaseList()
        {
            return _databaseList;
        }

        public void SetDatabaseList(List<string> databaseList)
        {
            _databaseList = databaseList;
        }
    }

    /// <summary>
    /// Result of QueryServer; its database list is filled in place through GetDatabases after
    /// construction.
    /// </summary>
    private sealed class ServerProbeResult
    {
        private readonly string _serverName;
        private readonly int _versionMajor;
        private readonly List<string> _databases = new List<string>();

        public ServerProbeResult(string serverName, int versionMajor)
        {
            _serverName = serverName;
            _versionMajor = versionMajor;
        }

        public string GetServerName()
        {
            return _serverName;
        }

        public int GetVersionMajor()
        {
            return _versionMajor;
        }

        public List<string> GetDatabases()
        {
            return _databases;
        }
    }
}

/*
 * Reads and writes a collector's status and scheduling data in the config server's node tree. The
 * instance methods find the status node under a fixed collector path, then the instance name, then
 * the key given to the constructor. When asked, they create the collector, instance and key levels
 * that a lookup does not find. The static methods wrap a given node in CollectorStatusNode2, set
 * or read the status and daily-task attributes on the node it yields, and store that node with a
 * chosen mode.
 */
using System;
using Common.Logging;
using Ellavan.AuditCore;
using Ellavan.O365.Spa.Core.Configurations.Interfaces.Nodes;
using Ellavan.O365.Spa.Core.Configurations.Interfaces.Nodes.AuditedSystems;
using Ellavan.O365.Spa.Core.Configurations.Nodes;
using Ellavan.O365.Spa.Core.Instance;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Common.Core.Configurations.Interfaces.Nodes;
using Ellavan.Spa.Common.Core.Configurations.Nodes;
using Ellavan.Spa.Common.Core.Properties;

internal sealed class CollectorStatusNodeWriter : IDisposable
{
    private static readonly ILog _log = LogManager.GetCurrentClassLogger();
    /// <summary>
    /// Collector holder path, built once in the static constructor from three fixed names; every
    /// instance and key path is appended to it.
    /// </summary>
    private static readonly string _spaOnlineCollectorStatusPath;
  
    private readonly IConfigServer _configServer;
    private readonly IRootNode _rootNode;
    private readonly string _instanceName;
    /// <summary>
    /// Name of the leaf child under the instance holder; GetStatusNode reads this path and
    /// CreateStatusNode adds it, so lookup and creation agree.
    /// </summary>
    private readonly string _denyAnnotatorKey;

    static CollectorStatusNodeWriter()
    {
        _spaOnlineCollectorStatusPath = NodeExtensions.BuildPath(
            StatusesRoot.Name,
            StatusesRoot.ManagedObjectsDataCollectionStatus.Name,
            SpaOnlineCollectorNode.Name);            
    }

    public CollectorStatusNodeWriter(IConfigServer configServer, string instanceName, string denyAnnotatorKey)
    {
        _configServer = configServer;
        // Owned by this writer and released in Dispose; only the creation chain uses it, to reach
        // the parent of the collector node.
        _rootNode = new RootNode(_configServer);
        _instanceName = instanceName;
        _denyAnnotatorKey = denyAnnotatorKey;
    }

    /// <summary>
    /// Sets the status through CollectorStatusNode2, then stores the node that the wrapper yields
    /// rather than node itself. saveLastSucceeded selects StoreAndSaveLastSucceeded over plain
    /// Store, and both wrappers are disposed after the two trace lines.
    /// </summary>
    public static void StoreStatus(IConfigServer configServer, IACNode node, CollectorStatus status, bool saveLastSucceeded)
    {
        using (CollectorStatusNode2 statusNode = new CollectorStatusNode2(node, false))
        {
            statusNode.SetStatus(status);
            using (IACNode dailyTaskStatusNode = statusNode.TryGetNode())
            {
                EnumStoreMode storeMode = saveLastSucceeded ? EnumStoreMode.StoreAndSaveLastSucceeded : EnumStoreMode.Store;
                configServer.Store(dailyTaskStatusNode, storeMode);
                _log.Trace($"Newly Acquired {GetStatusAsStringForLog(status)} at: {node.Name}");
                _log.Trace(dailyTaskStatusNode.ToStringPresentation(true));
            }                
        }
    }

    public void UpdateStatus(CollectorStatus status, bool createIfNotExists, bool saveLastSucceeded)
    {
        // GetStatusNode returns null when nothing is found and creation is off; using accepts
        // null, and SetStatusInternal then only logs.
        using (var node = GetStatusNode(createIfNotExists))
        {
            SetStatusInternal(node, status, saveLastSucceeded);
        }
    }

    /// <summary>
    /// Returns the node at instance path plus key, or null if retrieval finds none and
    /// createIfNotExists is false; the caller owns and disposes the result.
    /// </summary>
    public IACNode GetStatusNode(bool createIfNotExists)
    {
        var path = NodeExtensions.BuildPath(GetInstanceManagedObjectsStatusesRootPath(), _denyAnnotatorKey);
        var node = _configServer.RetrieveByPathIfExists(path);
        if (node == null && createIfNotExists)
        {
            node = CreateStatusNode();
        }
        return node;
    }

    /// <summary>
    /// Each Create method disposes its parent holder once the child is added and hands the new
    /// child to its caller; the chain goes upward only through levels whose lookup returned null.
    /// </summary>
    private IACNode CreateStatusNode()
    {
        using (var componentHolder = GetInstanceStatusesHolder())
        {
            return componentHolder.AddChild(_denyAnnotatorKey);
        }
    }

    private IACNode GetInstanceStatusesHolder()
    {
        var path = GetInstanceManagedObjectsStatusesRootPath();
        var node = _configServer.RetrieveByPathIfExists(path);
        return node ?? CreateInstanceStatusesHolder();
    }

    private string GetInstanceManagedObjectsStatusesRootPath()
    {
        string[] pathComponents = { _spaOnlineCollectorStatusPath, _instanceName };
        var path = NodeExtensions.BuildPath(pathComponents);
        return path;
    }

    private IACNode CreateInstanceStatusesHolder()
    {
        using (var componentHolder = GetSpaOnlineStatusesHolder())
        {
            return componentHolder.AddChild(_instanceName);
        }
    }

    private IACNode GetSpaOnlineStatusesHolder()
    {
        var node = _configServer.RetrieveByPathIfExists(_spaOnlineCollectorStatusPath);
        return node ?? CreateSpaOnlineStatusesHolder();
    }

    /// <summary>
    /// Topmost level this class adds; its parent comes from the RootNode rather than from a path
    /// lookup.
    /// </summary>
    private IACNode CreateSpaOnlineStatusesHolder()
    {
        using (var componentHolder = GetManagedObjectsDataCollectionStatusNode())
        {
            return componentHolder.AddChild(SpaOnlineCollectorNode.Name);
        }
    }

    private IACNode GetManagedObjectsDataCollectionStatusNode()
    {
        return _rootNode.GetManagedObjectsDataCollectionStatusNode();
    }

    /// <summary>
    /// The status is written only when one is given, while the stop event name and the three flags
    /// are always set as attributes and stored with plain Store.
    /// </summary>
    public static void StoreSchedulerData(IConfigServer configServer, IACNode node, DefaultDataCollectionTaskSchedulerData dataCollectionTaskData)
    {
        using (var statusNode = new CollectorStatusNode2(node, false))
        {
            if (dataCollectionTaskData.Status != null)
            {
                statusNode.SetStatus(dataCollectionTaskData.Status);
            }
            using (var dailyTaskStatusNode = statusNode.TryGetNode())
            {
                dailyTaskStatusNode.SetAttribute(DailyTaskNode.StopEventName, dataCollectionTaskData.StopEventName);
                dailyTaskStatusNode.SetAttribute(DailyTaskNode.IsRemoteDailyTask, dataCollectionTaskData.IsRemoteDailyTask);
                dailyTaskStatusNode.SetAttribute(DailyTaskNode.IsCalculateStatusTask, dataCollectionTaskData.IsCalculateStatusTask);
                dailyTaskStatusNode.SetAttribute(DailyTaskNode.IsForced, dataCollectionTaskData.IsForced);
                configServer.Store(dailyTaskStatusNode, EnumStoreMode.Store);
                _log.Trace($"Newly Acquired {GetManagedDataCollectionSettingsAsStringForLog(dataCollectionTaskData)} at: {node.Name}");
                _log.Trace(dailyTaskStatusNode.ToStringPresentation(true));
            }                
        }
    }

    /// <summary>
    /// Reads the same layout StoreSchedulerData writes; each flag is read with false passed as the
    /// default.
    /// </summary>
    public static DefaultDataCollectionTaskSchedulerData LoadSchedulerData(IConfigServer configServer, IACNode managedObjectFolderNode)
    {
        using (var statusNode = new CollectorStatusNode2(managedObjectFolderNode, false))
        {
            var dataCollectionTaskData = new DefaultDataCollectionTaskSchedulerData
            {
                Status = statusNode.TryGetStatus()
            };

            using (var dailyTaskNode = statusNode.TryGetNode())
            {
                dataCollectionTaskData.StopEventName = dailyTaskNode.GetAttributeString(DailyTaskNode.StopEventName);
                dataCollectionTaskData.IsRemoteDailyTask = dailyTaskNode.GetAttributeBool(DailyTaskNode.IsRemoteDailyTask, false);
                dataCollectionTaskData.IsCalculateStatusTask = dailyTaskNode.GetAttributeBool(DailyTaskNode.IsCalculateStatusTask, false);
                dataCollectionTaskData.IsForced = dailyTaskNode.GetAttributeBool(DailyTaskNode.IsForced, false);
            }

            return dataCollectionTaskData;
        }
    }

    /// <summary>
    /// A null node means nothing was found and creation was not requested; the update is dropped
    /// with a debug message instead of an exception.
    /// </summary>
    private void SetStatusInternal(IACNode node, CollectorStatus status, bool saveLastSucceeded)
    {
        if (node != null)
        {
            SetStatus(status, node, saveLastSucceeded);
        }
        else
        {
            _log.Debug("Cannot set status");
        }
    }

    private void SetStatus(CollectorStatus status, IACNode node, bool saveLastSucceeded)
    {
        StoreStatus(_configServer, node, status, saveLastSucceeded);            
    }

    private static string GetStatusAsStringForLog(CollectorStatus status)
    {
        // A null State or Description prints as Unknown, e.g. State null and Description x give
        // Status: "State": Unknown, "Desc": x, followed by the time.
        return $"Status: \"State\": {(status.State ?? "Unknown")}, \"Desc\": {(status.Description ?? "Unknown")}, \"Time\": {status.Time}";
    }

    private static string GetManagedDataCollectionSettingsAsStringForLog(DefaultDataCollectionTaskSchedulerData dataCollectionTaskData)
    {
        // Status and stop event are skipped when null, each followed by a comma; the three flags
        // always follow, the last with no comma. Example: no status, stop event E and flags true,
        // false, false give Stop Event: E, IsRemoteDailyTask: True, IsCalculateStatusTask: False,
        // IsForced: False.
        var log = string.Empty;
        if (dataCollectionTaskData.Status != null)
        {
            log += GetStatusAsStringForLog(dataCollectionTaskData.Status) + ", ";
        }

        if (dataCollectionTaskData.StopEventName != null)
        {
            log += "Stop Event: " + dataCollectionTaskData.StopEventName + ", ";                
        }

        log += "IsRemoteDailyTask: " + dataCollectionTaskData.IsRemoteDailyTask.ToString() + ", ";

        log += "IsCalculateStatusTask: " + dataCollectionTaskData.IsCalculateStatusTask.ToString() + ", ";

        log += "IsForced: " + dataCollectionTaskData.IsForced.ToString() ;

        return log;
    }

    public void Dispose()
    {
        _rootNode.Dispose();
    }
}

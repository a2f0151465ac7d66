/*
 * Manages config-server subscriptions that wait for a collector's result. StartSubscription stops
 * earlier ones, creates a signal keyed by a new GUID, subscribes to data changes under the
 * instance, and registers the pair. It then saves scheduler data with an Acquired status and the
 * signal's handle name as the stop event. When a changed daily-task node carries a state that is
 * not an expected name, the handler reads that node's status and records it as the signal's
 * result, but only while the key is registered. Stopping signals each key, removes its
 * subscription and disposes the key, with the dictionary guarded by a monitor lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Logging;
using Ellavan.AuditCore;
using Ellavan.O365.Spa.Core.Configurations.Interfaces.Nodes;
using Ellavan.O365.Spa.Core.Configurations.Nodes;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Common.Core.Properties;
using Ellavan.O365.Spa.Core.Instance;
using Ellavan.Spa.Common.Core.Configurations.Nodes;

sealed class CollectorSubscriptionManager : IDisposable
{
    private static readonly ILog _log = LogManager.GetCurrentClassLogger();

    private readonly IConfigServer _configServer;
    private readonly IConfigSubscriptionsMgr _configSubscriptionsManager;
    private readonly string _instanceName;
    private readonly bool _isForDailyTask;
    private readonly bool _isCalculateStatusTask;
    private readonly bool _isForced;
    private readonly IDictionary<CollectorStatusSignal, IConfigServerSubscription> _subscriptions;
    /// <summary>
    /// Read by SetResult before it takes the lock, so a set flag turns later results away.
    /// </summary>
    private volatile bool _disposed;
    private readonly ILockPolicy _lockPolicy = new MonitorResourceLock();
    
    public CollectorSubscriptionManager(IConfigServer configServer, IConfigSubscriptionsMgr configSubscriptionsManager, 
        string instanceName, bool isForDailyTask, bool isCalculateStatusTask, bool isForced)
    {
        _configServer = configServer;
        _configSubscriptionsManager = configSubscriptionsManager;
        _instanceName = instanceName;
        _isForDailyTask = isForDailyTask;
        _isCalculateStatusTask = isCalculateStatusTask;
        _isForced = isForced;
        _subscriptions = new Dictionary<CollectorStatusSignal, IConfigServerSubscription>();
    }

    public CollectorStatusSignal StartSubscription()
    {
        // Earlier keys leave the dictionary here, so a late change for one of them fails
        // SetResult's key check.
        StopAllSubscriptions();
        var key = new CollectorStatusSignal(Guid.NewGuid().ToString());
        var statusData = new DefaultDataCollectionTaskSchedulerData
                         {
                             Status = new CollectorStatus { State = StateStrings.Acquired, Time = DateTime.UtcNow },
                             StopEventName = key.GetHandleName(),
                             IsRemoteDailyTask = _isForDailyTask,
                             IsCalculateStatusTask = _isCalculateStatusTask,
                             IsForced = _isForced
                         };

        // The lambda captures key, tying every notification from this subscription to its own
        // signal; only data modifications are requested.
        var subscription = CollectorNodes.CreateSubscription(_configSubscriptionsManager, _instanceName,
            (conSubscription, directlyChilCollectordModified, nodeModifications) => OnConfigNodeChangedHandler(nodeModifications, key), EnumNodeModifyContent.ModifyData);

        subscription.Start();

        // Registered before the scheduler data is written, so a modification that follows the
        // write finds the key and SetResult can record it.
        AddToSubscriptions(new KeyValuePair<CollectorStatusSignal, IConfigServerSubscription>(key, subscription));

        CollectorNodes.SaveTaskSchedulerData(statusData, _instanceName, _configServer, true);

        return key;
    }

    public void StopAllSubscriptions()
    {
        KeyValuePair<CollectorStatusSignal, IConfigServerSubscription> item = default(KeyValuePair<CollectorStatusSignal, IConfigServerSubscription>);
        // Each entry is removed under the lock and handled after the lock is released; the loop
        // runs until the dictionary is empty, including entries added meanwhile.
        while (RemoveAndReturnLastSubscription(ref item))
        {
            DisposeAndStopSubscription(item);
        }
    }

    private void DisposeAndStopSubscription(KeyValuePair<CollectorStatusSignal, IConfigServerSubscription> item)
    {
        // The key is signalled before its subscription is removed and before it is disposed; it is
        // already out of the dictionary, so SetResult can no longer set a result on it.
        item.Key.Signal();
        _configSubscriptionsManager.RemoveSubscription(item.Value);            
        item.Key.Dispose();
    }

    private void OnConfigNodeChangedHandler(IEnumerable<ISubscribeModification> nodeModifications, CollectorStatusSignal subscriptionKey)
    {
        // Any failure, including one from RetrieveByPath, leads to a Stalled status with the
        // current UTC time written straight to the key's context, without the registration check
        // that SetResult applies.
        try
        {
            // Only the first modification whose node name is a daily-task node is handled; an
            // empty or missing State attribute ends handling.
            var modificationFromManagedObject = nodeModifications.FirstOrDefault(chstiItem => CollectorNodes.IsDailyTaskNode(chstiItem.ModifiedData.Name));
            if (modificationFromManagedObject != null)
            {                    
                string state = modificationFromManagedObject.ModifiedData.GetAttributeString(DailyTaskNode.State);
                if (!string.IsNullOrEmpty(state))
                {
                    if (!CollectorNodes.IsExpectedNodeName(state))
                    {
                        _log.Debug("Stalled waiting");
                        using (var mofolderNode = new CollectorStatusNode2(_configServer.RetrieveByPath(modificationFromManagedObject.Path), true))
                        {
                            if (!SetResult(subscriptionKey, mofolderNode.TryGetStatus()))
                            {
                                _log.Warn(Resources.MessageStalledGetInformation);
                            }
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            _log.Error(Resources.MessageStalledGetFailed, ex);
            subscriptionKey.GetStatusContext().Result = new CollectorStatus
                                     {
                                         State = StateStrings.Stalled,
                                         Time = DateTime.UtcNow
                                     };
        }
    }

    private bool SetResult(CollectorStatusSignal subscriptionKey, CollectorStatus status)
    {
        bool added = false;
        if (!_disposed)
        {
            using (var autoLock = new AutoLock(_lockPolicy))
            {
                added = _subscriptions.ContainsKey(subscriptionKey);
                if (added)
                {
                    // Assigned inside the lock, so it cannot interleave with StopAllSubscriptions
                    // removing the same key.
                    subscriptionKey.GetStatusContext().Result = new CollectorStatus(status);
                }
            }
        }
        return added;
    }

    public void Dispose()
    {
        StopAllSubscriptions();
        // Set after stopping, so SetResult calls that arrive later return false without locking.
        _disposed = true;
    }

    private void AddToSubscriptions(KeyValuePair<CollectorStatusSignal, IConfigServerSubscription> subscription)
    {
        Utils.ExecuteWithLock(_lockPolicy, () => _subscriptions.Add(subscription));
    }

    private bool RemoveAndReturnLastSubscription(ref KeyValuePair<CollectorStatusSignal, IConfigServerSubscription> subscription)
    {
        using (new AutoLock(_lockPolicy))
        {
            if (_subscriptions.Any())
            {
                subscription = _subscriptions.First();
                _subscriptions.Remove(subscription.Key);
                return true;
            }
            return false;
        }
    }
}

/*
 * Watches a single configuration-server path for one task's data collection commands and raises
 * CommandReceived with the modified data each time a notification names exactly that path. Open
 * creates the subscription under the lock and starts it. Close removes the subscription and clears
 * configServerSub, the shared field that IsOpen reads under the same lock. PushCallback is the
 * subscription callback: it filters items by path, raises the event for each match, and logs
 * exceptions instead of letting them escape.
 */
namespace Ellavan.Spa.Services.SpaServiceHost
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Runtime.CompilerServices;
    using global::Common.Logging;
    using Ellavan.AuditCore;
    using Ellavan.Spa.Common;
    using Ellavan.Spa.Common.Core;
    using Ellavan.Spa.Common.Core.Health;
    using Ellavan.Spa.Common.Core.Logging;
    using Ellavan.Spa.Common.Core.Configurations.Interfaces;
    using Ellavan.Spa.Core.Logging;
    using Nodes = Ellavan.Spa.Common.Core.Configurations.Interfaces.Nodes;

    internal sealed class TaskServiceHost : IDisposable
    {
        // Log
        private static readonly ILog ms_Log = LogManager.GetCurrentClassLogger();

        #region CommandReceived

        /// <summary>
        /// Raised once for each notification item whose path equals taskId. The arguments carry
        /// that item's ModifiedData.
        /// </summary>
        public event EventHandler<CommandEventArgs> CommandReceived;

        #endregion

        /// <summary>
        /// Guards configServerSub, which is null exactly when the host is not subscribed.
        /// </summary>
        private readonly ILockPolicy m_lockPolicy = new MonitorResourceLock();

        private readonly IConfigSubscriptionsMgr configSubMgr;
        private IConfigServerSubscription configServerSub;

        private readonly IHealthDataProvider healthDataProvider;

        private readonly String taskId;

        public TaskServiceHost(IConfigSubscriptionsMgr configSubMgr, IHealthDataProvider healthDataProvider, String taskId)
        {
            this.configSubMgr = configSubMgr;
            this.configServerSub = null;

            this.healthDataProvider = healthDataProvider;

            // The field holds the full path (commands root, data collection command node, then the
            // given id), not the raw id. Both subscribing and matching use it.
            this.taskId = NodeExtensions.BuildPath(new[] { Nodes.CommandsRoot.Name, Nodes.CommandsRoot.ManagedObjectsDataCollectionCommand.Name, taskId });
        }

        public void Open()
        {
            // A second Open while subscribed does nothing.
            if (IsOpen())
            {
                return;
            }
            // The callback ignores the subscription and isInitial arguments and forwards only the
            // modified items.
            m_lockPolicy.ExecuteWithLock(() =>
                configServerSub = Subscribe(configSubMgr, (subscription, isInitial, items) => PushCallback(items)));

            // Start runs after the lock is released.
            configServerSub.Start();
        }
        public void Close()
        {
            using (var autoLock = new AutoLock(m_lockPolicy))
            {
                // Once the field is cleared, IsOpen reports false, and a later Open can subscribe
                // again.
                if (configServerSub != null)
                {
                    UnSubscribe(configServerSub);
                    this.configServerSub = null;
                }
            }
        }
        public void Dispose()
        {
            // Calling this again is harmless, because Close does nothing once configServerSub is
            // null.
            this.Close();
        }

        private void PushCallback(IEnumerable<ISubscribeModification> modifiedItems)
        {
            try
            {
                // A late notification is only logged. Its items are still processed below.
                if (!IsOpen())
                {
                    ms_Log.InfoFormat(CultureInfo.InvariantCulture, "Got notification after service was closed");
                }
                foreach (var item in modifiedItems)
                {
                    // Any item whose path is not exactly taskId is skipped, with a trace entry.
                    if (!IsValidPath(item.Path))
                    {
                        ms_Log.TraceFormat(CultureInfo.InvariantCulture, "Got notification for the path {0} which is not a part of our subscriptions", item.Path);
                        continue;
                    }
                    string origalPath = item.Path;
                    ms_Log.DebugFormat(CultureInfo.InvariantCulture, "Send an external notification on this path {0}", origalPath);
                    OnCommandReceived(new CommandEventArgs(item.ModifiedData));
                }
            }
            catch (Exception ex)
            {
                // Exceptions thrown by event handlers land here too. The rest of the batch is then
                // skipped and the error goes to the health data provider.
                ms_Log.Error("Failed to push the notification", ex);
                LogUnexpectedError(ex);
            }
        }

        private bool IsOpen()
        {
            return m_lockPolicy.ExecuteWithLock(() => configServerSub != null);
        }
        private void LogUnexpectedError(Exception ex)
        {
            HostLogUtils.LogCommonUnexpectedError(healthDataProvider, ex);
        }

        #region Service

        private void UnSubscribe(IConfigServerSubscription configServerSub)
        {
            try
            {
                configSubMgr.RemoveSubscription(configServerSub);
            }
            catch (Exception ex)
            {
                // Only core-service-unavailable errors are swallowed. Any other error is rethrown,
                // so Close does not reach the line that clears configServerSub, and the host stays
                // marked open.
                if (CoreUtils.IsCoreServiceUnavailableError(ex))
                {
                    ms_Log.Error("Failed to unsubscribe from the notifications", ex);
                }
                else
                {
                    throw;
                }
            }
        }

        private IConfigServerSubscription Subscribe(IConfigSubscriptionsMgr mgr, SubscriptionCallback_t callback)
        {
            if (null == mgr)
                throw new ArgumentNullException("mgr");

            ms_Log.InfoFormat(CultureInfo.InvariantCulture, "Subscribing to the path {0}", taskId);

            // The subscription asks for the modified data, recursive add/remove notifications and
            // every kind of change on taskId.
            return mgr.CreateSubscription(EnumSubscribeOptions.ecsoSendModifiedData | EnumSubscribeOptions.ecsoRecursiveAddRemove
                , EnumNodeModifyContent.enmcAllChanges, taskId, callback);
        }

        #endregion

        #region Push

        private bool IsValidPath(String path)
        {
            // Ordinal, case-sensitive equality with the full path.
            return path == taskId;
        }

        private void OnCommandReceived(CommandEventArgs e)
        {
            // Copies the handler to a local so that an unsubscribe between the null check and the
            // call cannot leave a null delegate.
            var handler = CommandReceived;
            if (handler != null)
                handler(this, e);
        }

        #endregion
    }
}

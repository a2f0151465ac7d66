/*
 * Watchdog signal that records liveness in the configuration store. The constructor fetches the
 * node at ConfigConst.ConfNotifySenderNode once. Each SignalAlive call then overwrites that node's
 * LastKeepAlive attribute with the current time and stores the node back in update mode.
 */
using Ellavan.AuditCore;
using EllaVan.ChangeReporterConfigurator;
using EllaVan.CommonHelper;
using System;

namespace EllaVan.CommonReports
{
    public class NotificationSenderStatus : IWatchdogSignal
    {
        private readonly IConfigServer configServer;
        private readonly IACNode node;
        private static readonly string pathConfigNotifySender = ConfigConst.ConfNotifySenderNode;
        public NotificationSenderStatus(IConfigServer configServer)
        {
            this.configServer = configServer;
            this.node = CreateConfNotifySender(pathConfigNotifySender);
        }
        public void SignalAlive()
        {
            SetLastKeepAlive(node, DateTime.Now);
            SaveNode();
        }
        private IACNode CreateConfNotifySender(string path)
        {
            return this.configServer.RetrieveByPath(path);
        }
        private void SetLastKeepAlive(IACNode node, DateTime dateTime)
        {
            // The local time is converted to UTC before ISO formatting, so the stored value does
            // not depend on the machine's time zone.
            node.SetAttribute("LastKeepAlive", IsoDateTimeParser.ToString(dateTime.ToUniversalTime()));
        }
        private void SaveNode()
        {
            this.configServer.Store(this.node, EnumStoreMode.esmUpdate);
        }
    }
}

/*
 * Handles only the /StateInTimeReporting node. It reads just that section from the node, or, when
 * there is no node, the StateInTimeReporting part of the default WsaConfig. It then copies the
 * snapshot collection period into the task info.
 */
using SCMLib.ConfServer;
using SCMLib.ConfigurationManagement;
using SCMLib.TaskInfo.Version3;

namespace SCMLib.HostImpl
{
    public partial class WsaSitReportingHandler : ICustomSettingHandler
    {
        #region ICustomSettingHandler Members

        public string Path => MONITORING_PLAN_STATE_IN_TIME_REPORTING_PATH;

        private const string MONITORING_PLAN_STATE_IN_TIME_REPORTING_PATH = @"/StateInTimeReporting";

        public void OnNodeChange(Ellavan.AuditCore.IACNode node, CTaskInfo taskInfo)
        {
            // Both branches produce a StateInTimeReportingType, so the assignment below works
            // either way.
            var nodeSettings = node == null
                ? CollectorConfigLoader.ReadDefaultType<WsaConfig>().StateInTimeReporting
                : CollectorConfigLoader.ReadType<WsaConfig.StateInTimeReportingType>(node);

            taskInfo.SitSnapshotCollectionPeriodMinutes = nodeSettings.SnapshotCollectionPeriodMinutes;
        }

        #endregion
    }
}

/*
 * Handles the software provider settings node, whose path is a slash followed by
 * DataDefinitions.SoftwareProviderSettings. It passes the node and task info straight to
 * ConfigurationHelper, which does all the reading and assignment.
 */
using SCMLib.ConfigurationManagement;
using SCMLib.TaskInfo.Version3;

namespace SCMLib.HostImpl
{
    public partial class WsaSoftwareProviderHandler : ICustomSettingHandler
    {
        #region ICustomSettingHandler Members

        public string Path => MONITORING_PLAN_SOFTWARE_PROVIDER_PATH;

        private const string MONITORING_PLAN_SOFTWARE_PROVIDER_PATH = @"/" + DataDefinitions.SoftwareProviderSettings;

        public void OnNodeChange(Ellavan.AuditCore.IACNode node, CTaskInfo ti)
        {
            ConfigurationHelper.GetSoftwareProviderSettingsFromNode(node, ti);
        }

        #endregion
    }
}

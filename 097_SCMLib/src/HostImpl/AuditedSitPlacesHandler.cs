using Ellavan.AuditCore;
using SCMLib.ConfigurationManagement;
using SCMLib.ConfServer;
using SCMLib.TaskInfo.Version3;

namespace SCMLib.HostImpl
{
    /// <summary>
    /// Represents handler for AuditedSitPlacesType.
    /// </summary>
    public class AuditedSitPlacesHandler : ICustomSettingHandler
    {
        /// <summary>
        /// Gets the absolute path of the ConfigServerNode.
        /// </summary>
        public string Path { get { return @"/AuditedSitPlaces"; } }

        /// <summary>
        /// Invoked when the node is modified.
        /// </summary>
        /// <param name="node">Modified node.</param>
        /// <param name="taskInfo">ComputerTask where to set configuration parameters.</param>
        public void OnNodeChange(IACNode node, CTaskInfo taskInfo)
        {
            // With no node, the default configuration's audited places are used, so a removed
            // setting falls back to the defaults.
            WsaConfig.AuditedPlacesType lTypes = (node == null)
                                         ? CollectorConfigLoader.ReadDefaultType<global::SCMLib.ConfServer.WsaConfig>().AuditedSitPlaces
                                         : CollectorConfigLoader.ReadType<WsaConfig.AuditedPlacesType>(node);
            taskInfo.Configuration.SitAudit = lTypes.ConfAuditType;
        }
    }
}

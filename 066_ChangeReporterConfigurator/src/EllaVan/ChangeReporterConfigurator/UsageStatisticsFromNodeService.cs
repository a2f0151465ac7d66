/*
 * Reads and writes the enabled flag of the usage statistics node, which is taken once from the
 * root config node at construction. Update changes only the in-memory node, and nothing reaches
 * the store until Save writes that node in override mode. Store failures raised as Hrx are
 * rethrown through ConfigStoreException.
 */
using System.Diagnostics;
using Ellavan.AuditCore;

namespace EllaVan.ChangeReporterConfigurator
{
    internal sealed class UsageStatisticsFromNodeService : IUsageStatisticsService
    {
        private readonly IConfigServer configServer;

        private readonly IACNode usageStatisticsNode;

        public UsageStatisticsFromNodeService(
            AuditData auditData, 
            Connection connection,
            IACNode uxDashboardConfigurationNode,
            IConfigServer configServer,
            IACNode rootConfigServerNode)
        {
            this.configServer = configServer;
            // Read and Update both work on this single node object, so Read reflects an Update
            // even before Save.
            this.usageStatisticsNode = rootConfigServerNode.GetChildByName(UsageStatisticsConfigStorePaths.UsageStatisticsNodeName);
        }

        public UsageStatistics Read()
        {
            var settings = new UsageStatistics();
            settings.Enabled = this.usageStatisticsNode.GetAttributeBool(UsageStatisticsConfigStorePaths.EnabledAttribute);
            return settings;
        }

        public void Update(UsageStatistics usageStatistics)
        {
            this.usageStatisticsNode.SetAttribute(UsageStatisticsConfigStorePaths.EnabledAttribute, usageStatistics.Enabled);
        }

        public void Save()
        {
            try
            {
                const string traceMessage = "UsageStatisticsSettingsServices.Save - Saving Product Usage Statistics Node";

                Trace.TraceInformation(traceMessage);
                // Override mode replaces the stored node with the in-memory one, including any
                // value set by Update.
                this.configServer.Store(this.usageStatisticsNode, EnumStoreMode.esmOverride);
            }
            catch (Hrx e)
            {
                ConfigStoreException.Throw(e);
            }
        }
    }
}

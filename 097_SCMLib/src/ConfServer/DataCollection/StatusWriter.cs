/*
 * Replaces the stored status of one item under a collector's tenant node on the configuration
 * server.
 */
using System;
using Ellavan.AuditCore;

namespace SCMLib.ConfServer.DataCollection
{
    internal class StatusWriter
    {
        private readonly IConfigServer m_cs;

        public StatusWriter(IConfigServer cs)
        {
            m_cs = cs;
        }

        /// <summary>
        /// The item's old status node is deleted before the tenant node is checked, so when the
        /// tenant is missing the old status is already gone when InvalidOperationException
        /// (carrying the tenant path) is thrown.
        /// </summary>
        public virtual void UpdateStatus(string collectorName, string itemId, DataCollectionStatusType status)
        {
            Guid collectorId = CollectorConfigLoader.CollectorGuid;

            string tenantPath = Win32Path(collectorId, collectorName);
            m_cs.DeleteByPath(Win32Path(collectorId, collectorName, itemId));

            using (IACNode tenantNode = m_cs.RetrieveByPathIfExists(tenantPath))
            {
                if (tenantNode != null)
                    CollectorConfigLoader.WriteType(m_cs, status, tenantNode, itemId);
                else
                    throw new InvalidOperationException(tenantPath);
            }
        }

        private static string Win32Path(Guid collectorId, string collectorName)
        {
            return Funcs.Combine(
               @"DataCollectionStatus",
               CollectorConfigLoader.MoIdToString(collectorId), collectorName);
        }

        /// <summary>
        /// Extends the tenant path with the item id and a final "DataCollectionStatus" segment.
        /// </summary>
        private static string Win32Path(Guid collectorId, string externalTenantName, string itemId)
        {
            return Funcs.Combine(
               @"DataCollectionStatus",
               CollectorConfigLoader.MoIdToString(collectorId),
               externalTenantName, itemId, "DataCollectionStatus");
        }
    }
}

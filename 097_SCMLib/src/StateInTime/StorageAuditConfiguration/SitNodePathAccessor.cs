/*
 * Builds per-system node paths by joining a state-in-time node name with the audited system id
 * through Path.Combine, so the separator follows the platform.
 */
using System.IO;

namespace SCMLib.StateInTime.StorageAuditConfiguration
{
    public static class SitNodePathAccessor
    {
        public static string SitStateStatusNodePath(string auditedSystemIdentificator) => Path.Combine(StateInTimeConfigStorePaths.SitStateNodeName, auditedSystemIdentificator);

        public static string UpdateSitCommandNodePath(string auditedSystemIdentificator) => Path.Combine(StateInTimeConfigStorePaths.UpdateSITCommandNodeName, auditedSystemIdentificator);
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.AuditCore;
using EllaVan.ChangeReporterConfigurator;

/// <summary>
/// Keeps the licence usage store in step with the managed objects that exist: under each audited
/// system, the usage entry of a managed object that is not among the given ids is deleted. The
/// total-count entry is kept.
/// </summary>
internal static class AccountContainerLicenseUsageService
{
    public static void Update(IConfigServer configServer, IACNode usageRoot, IEnumerable<Guid> managedObjectIds)
    {
        var kept = new HashSet<string>(managedObjectIds.Select(id => id.ToString()), StringComparer.OrdinalIgnoreCase);
        try
        {
            foreach (var auditedSystemNode in usageRoot.GetChildrenDict().Values)
            {
                foreach (var usageNode in auditedSystemNode.GetChildrenDict().Values)
                {
                    if (!usageNode.Name.Equals(LicensesConfigStorePaths.TotalLicenseCountNodeName, StringComparison.OrdinalIgnoreCase)
                        && !kept.Contains(usageNode.Name))
                    {
                        configServer.DeleteByPath(usageNode.Path);
                    }
                }
            }
        }
        catch (Hrx ex)
        {
            ConfigStoreException.Throw(ex);
        }
    }
}

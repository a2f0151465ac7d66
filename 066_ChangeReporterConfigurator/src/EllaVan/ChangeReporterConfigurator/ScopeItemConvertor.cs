/*
 * Flattens the configurator's sites into one sequence of scope item IDs, walking each site's
 * audited systems in turn.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace EllaVan.ChangeReporterConfigurator
{
    public static class ScopeItemConvertor
    {

        // Methods
        public static IEnumerable<Guid> ConvertTo(ChangeReporterConfigurator configurator)
        {
            // Read runs when ConvertTo is called, but the flattening happens during enumeration;
            // duplicate IDs are kept.
            return from site in configurator.GetContainerService().Read()
                   from scopeItem in site.AuditedSystems
                   from scopeItemId in scopeItem.ScopeItems
                   select scopeItemId;
        }
    }
}

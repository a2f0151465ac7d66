/*
 * Declares an internal builder that turns one snapshot change into a sequence of audit object
 * properties.
 */
using System.Collections.Generic;
using Ellavan.Spa.Common.Data.Audit;
using Ellavan.Spa.Common.Data.Snapshot;

namespace Ellavan.Spa.Core.Audit
{
    internal interface IAuditObjectPropertiesBuilder
    {
        IEnumerable<AuditObjectProperty> GetProperties(SnapshotChange source);
    }
}

/*
 * Extends the bulk audit archive copier for database changes with a settable membership provider.
 */
using Ellavan.Spa.Common.Core.AuditArchive;
using Ellavan.Spa.Common.Data.Audit;
using Ellavan.Spa.Core.Membership;

namespace Ellavan.Spa.Core
{
    public interface IAuditArchiveDataCopier : IAuditArchiveBulkDataCopier<DatabaseChange>
    {
        IMembershipProvider MembershipProvider { get; set; }
    }
}

using System.Linq;
using Ellavan.SharePoint.Audit.Services.Interfaces;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core.Logging;
using Ellavan.Spa.Common.Data;

namespace Ellavan.Spa.Core.Audit
{
    /// <summary>
    /// The Central Administration's tree is built whole: nothing is excluded.
    /// </summary>
    public partial class AuditItemTreeCentralAdminBuilder
    {
        public AuditItemTreeCentralAdminBuilder(ISharePointDataService service, IAuditItemFactory factory, IDataSetWriter<LogEventInfo> logWriter, CancellationToken cancellationToken)
            : base(service, factory, Enumerable.Empty<Ellavan.Spa.Services.Interfaces.CustomAuditItem>(), logWriter, cancellationToken)
        {
        }
    }
}

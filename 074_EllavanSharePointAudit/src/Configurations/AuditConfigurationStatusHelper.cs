/*
 * Reports whether an audit status tree holds any error, walking from site items down to each
 * item's operations. Either an object-level error or any operation with a recorded error counts.
 */
using System.Linq;

using Ellavan.SharePoint.Audit.Services.Interfaces;

namespace Ellavan.SharePoint.Audit.Configurations
{
    static internal class AuditConfigurationStatusHelper
    {
        public static bool IsContainsError(AuditConfigurationItemsStatus status)
        {
            return status.SiteItems.Any(i => IsContainsError(i.Value));
        }

        public static bool IsContainsError(MonitoredItemStatus status)
        {
            // An object error returns true before any operation is checked.
            if (status.IsObjectError())
            {
                return true;
            }

            return status.Operations.Any(i => IsContainsError(i.Value));
        }

        public static bool IsContainsError(AuditOperationStatus operationStatus)
        {
            return operationStatus.Errors.Count > 0;
        }
    }
}

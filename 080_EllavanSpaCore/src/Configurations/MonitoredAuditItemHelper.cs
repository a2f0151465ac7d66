/*
 * Reports whether an audit configuration update result holds an error in either its removed or its
 * added configuration.
 */
using System;
using Ellavan.Spa.Services.Interfaces;

namespace Ellavan.Spa.Core.Configurations
{
    public static class MonitoredAuditItemHelper
    {
        public static bool IsContainsError(AuditConfigurationItemUpdateResult status)
        {
            if (status == null)
            {
                throw new ArgumentNullException(nameof(status));
            }

            // The removed part is checked first; the added part is checked only when the removed
            // part reports no error.
            if (status.RemovedConfiguration.IsContainsError())
            {
                return true;
            }

            return status.AddedConfiguration.IsContainsError();
        }
    }
}

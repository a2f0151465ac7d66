using System;
using Ellavan.Spa.Services.Interfaces;

namespace Ellavan.Spa.Core.Configurations
{
    /// <summary>
    /// Contains extensions for @see Ellavan.Spa.Services.FarmAuditItem.
    /// Uses to format @see Ellavan.Spa.Services.FarmAuditItem Audit Configuration.
    /// </summary>
    public static class AuditConfigurationExtensions
    {
        /// <summary>
        /// Convert Farm Audit Item to list of AuditConfiguration
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public static AuditConfigurationList ToList(this FarmAuditItem item)
        {
            // Each call builds its own converter over the item, so the returned list reflects the
            // item's settings at this moment.
            var converter = new AuditConfigurationConverter(item);
            return converter.GetConfigurationAsList();
        }
    }
}

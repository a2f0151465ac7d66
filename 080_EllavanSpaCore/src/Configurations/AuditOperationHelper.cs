/*
 * Builds and combines audit operation models, each pairing an operation enum value with a filter
 * value. Create wraps an operation and a filter in a new model. The Add…Level methods merge one
 * model's filter into another's by bitwise OR, changing dest and returning it. There is one such
 * method per pairing of level (site, web, list, item in the type names) and operation kind, so the
 * compiler keeps filter types of different pairings from being mixed.
 */
using System;
using Ellavan.Spa.Services.Interfaces;

namespace Ellavan.Spa.Core.Configurations
{
    public static class AuditOperationHelper
    {
        /// <summary>
        /// Works as an extension on any comparable struct operation with any IConvertible filter. A
        /// new model comes back on each call, and nothing checks that the operation and the filter
        /// belong together.
        /// </summary>
        public static AuditOperationModel<TAuditOperation, TOperationFilter> Create<TAuditOperation, TOperationFilter>(this TAuditOperation operation, TOperationFilter level)
            where TOperationFilter : IConvertible where TAuditOperation : struct, IComparable
        {
            return new AuditOperationModel<TAuditOperation, TOperationFilter>() {
                Operation = operation,
                OperationFilter = level,
            };
        }

        public static AuditOperationModel<SiteAuditOperation, SiteLevelSiteOperationFilters> AddSiteOperationLevel(
            AuditOperationModel<SiteAuditOperation, SiteLevelSiteOperationFilters> source,
            AuditOperationModel<SiteAuditOperation, SiteLevelSiteOperationFilters> dest)
        {
            // Bitwise OR merges the filter flags: if dest held 1 and source held 2, dest ends with
            // 3. Source is unchanged, and neither model's Operation is read or compared.
            dest.OperationFilter |= source.OperationFilter;
            // Returning dest lets these calls be chained or used as an aggregate step.
            return dest;
        }

        /// <summary>
        /// Site-level filters for web operations.
        /// </summary>
        public static AuditOperationModel<WebAuditOperation, SiteLevelWebOperationFilters> AddWebOperationLevel(
            AuditOperationModel<WebAuditOperation, SiteLevelWebOperationFilters> source,
            AuditOperationModel<WebAuditOperation, SiteLevelWebOperationFilters> dest)
        {
            dest.OperationFilter |= source.OperationFilter;
            return dest;
        }

        /// <summary>
        /// Site-level filters for list operations.
        /// </summary>
        public static AuditOperationModel<ListAuditOperation, SiteLevelListOperationFilters> AddListOperationLevel(
            AuditOperationModel<ListAuditOperation, SiteLevelListOperationFilters> source,
            AuditOperationModel<ListAuditOperation, SiteLevelListOperationFilters> dest)
        {
            dest.OperationFilter |= source.OperationFilter;
            return dest;
        }

        /// <summary>
        /// Site-level filters for item operations.
        /// </summary>
        public static AuditOperationModel<ItemAuditOperation, SiteLevelItemOperationFilters> AddItemOperationLevel(
            AuditOperationModel<ItemAuditOperation, SiteLevelItemOperationFilters> source,
            AuditOperationModel<ItemAuditOperation, SiteLevelItemOperationFilters> dest)
        {
            dest.OperationFilter |= source.OperationFilter;
            return dest;
        }

        /// <summary>
        /// Same merge for web-level filters; the filter type separates it from the site-level
        /// AddWebOperationLevel.
        /// </summary>
        public static AuditOperationModel<WebAuditOperation, WebLevelWebOperationFilters> AddWebOperationLevel(
            AuditOperationModel<WebAuditOperation, WebLevelWebOperationFilters> source,
            AuditOperationModel<WebAuditOperation, WebLevelWebOperationFilters> dest)
        {
            dest.OperationFilter |= source.OperationFilter;
            return dest;
        }

        /// <summary>
        /// Web-level filters for list operations.
        /// </summary>
        public static AuditOperationModel<ListAuditOperation, WebLevelListOperationFilters> AddListOperationLevel(
            AuditOperationModel<ListAuditOperation, WebLevelListOperationFilters> source,
            AuditOperationModel<ListAuditOperation, WebLevelListOperationFilters> dest)
        {
            dest.OperationFilter |= source.OperationFilter;
            return dest;
        }

        /// <summary>
        /// Web-level filters for item operations.
        /// </summary>
        public static AuditOperationModel<ItemAuditOperation, WebLevelItemOperationFilters> AddItemOperationLevel(
            AuditOperationModel<ItemAuditOperation, WebLevelItemOperationFilters> source,
            AuditOperationModel<ItemAuditOperation, WebLevelItemOperationFilters> dest)
        {
            dest.OperationFilter |= source.OperationFilter;
            return dest;
        }

        /// <summary>
        /// List-level filters for list operations.
        /// </summary>
        public static AuditOperationModel<ListAuditOperation, ListLevelListOperationFilters> AddListOperationLevel(
            AuditOperationModel<ListAuditOperation, ListLevelListOperationFilters> source,
            AuditOperationModel<ListAuditOperation, ListLevelListOperationFilters> dest)
        {
            dest.OperationFilter |= source.OperationFilter;
            return dest;
        }

        /// <summary>
        /// List-level filters for item operations.
        /// </summary>
        public static AuditOperationModel<ItemAuditOperation, ListLevelItemOperationFilters> AddItemOperationLevel(
            AuditOperationModel<ItemAuditOperation, ListLevelItemOperationFilters> source,
            AuditOperationModel<ItemAuditOperation, ListLevelItemOperationFilters> dest)
        {
            dest.OperationFilter |= source.OperationFilter;
            return dest;
        }

        /// <summary>
        /// Item-level filters for item operations.
        /// </summary>
        public static AuditOperationModel<ItemAuditOperation, ItemLevelItemOperationFilters> AddItemOperationLevel(
            AuditOperationModel<ItemAuditOperation, ItemLevelItemOperationFilters> source,
            AuditOperationModel<ItemAuditOperation, ItemLevelItemOperationFilters> dest)
        {
            dest.OperationFilter |= source.OperationFilter;
            return dest;
        }
    }
}

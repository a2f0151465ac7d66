using System;

using Ellavan.SharePoint.Audit.Services.Interfaces;
using Ellavan.Spa.Common.Data.Audit;

namespace Ellavan.Spa.Core.Audit
{
    /// <summary>
    /// Extends <see cref="Event"/> and related types.
    /// </summary>
    internal static class EventExtensions
    {
        #region Public methods

        /// <summary>
        /// Gets the id of the specified event.
        /// </summary>
        /// <param name="auditEvent">The event to get the id of.</param>
        /// <returns>The event id.</returns>
        public static Guid GetId(this SiteCollectionEvent auditEvent)
        {
            // Event ids are nested in the key, so this returns the object's Guid, not the key
            // itself.
            return auditEvent.Id.Id;
        }

        /// <summary>
        /// Gets the id of the specified event.
        /// </summary>
        /// <param name="auditEvent">The event to get the id of.</param>
        /// <returns>The event id.</returns>
        public static Guid GetId(this WebSiteEvent auditEvent)
        {
            return auditEvent.Id.Id;
        }

        /// <summary>
        /// Gets the id of the specified event.
        /// </summary>
        /// <param name="auditEvent">The event to get the id of.</param>
        /// <returns>The event id.</returns>
        public static Guid GetId(this ListEvent auditEvent)
        {
            return auditEvent.Id.Id;
        }

        /// <summary>
        /// Gets the id of the specified event.
        /// </summary>
        /// <param name="auditEvent">The event to get the id of.</param>
        /// <returns>The event id.</returns>
        public static Guid GetId(this ListItemEvent auditEvent)
        {
            return auditEvent.Id.Id;
        }

        /// <summary>
        /// Gets the id of the specified event.
        /// </summary>
        /// <param name="auditEvent">The event to get the id of.</param>
        /// <returns>The event id.</returns>
        public static Guid GetId(this CustomSPEvent auditEvent)
        {
            return auditEvent.ItemId;
        }

        /// <summary>
        /// The cast picks the SharePointAuditEvent overload's source, ItemId, for view events.
        /// </summary>
        public static Guid GetId(this ViewEvent auditEvent)
        {
            return ((SharePointAuditEvent)auditEvent).ItemId;
        }

        /// <summary>
        /// Gets the id of the specified event.
        /// </summary>
        /// <param name="auditEvent">The event to get the id of.</param>
        /// <returns>The event id.</returns>
        public static Guid GetId(this SharePointAuditEvent auditEvent)
        {
            return auditEvent.ItemId;
        }

        /// <summary>
        /// True when the Database bit is set, whatever other bits the mask has.
        /// </summary>
        public static bool IsRequiredDatabaseProperty(this VisibilityMasks mask)
        {
            return (mask & VisibilityMasks.Database) != 0;
        }

        /// <summary>
        /// True when the Common bit is set, whatever other bits the mask has.
        /// </summary>
        public static bool IsRequiredCommonProperty(this VisibilityMasks mask)
        {
            return (mask & VisibilityMasks.Common) != 0;
        }

        #endregion
    }
}

/*
 * Passes every configuration event on to a fixed set of handlers, so a caller that accepts one
 * IAuditConfigurationEventHandler can notify several. Each method hands its arguments unchanged to
 * the ForEach call over the handler list and adds no logic of its own. The list is built once in
 * the constructor and is not changed afterwards.
 */
using System;
using System.Collections.Generic;
using Ellavan.SharePoint.Audit.Services.Interfaces;
using Ellavan.Spa.Common;

namespace Ellavan.SharePoint.Audit.Configurations
{
    internal class CompositeConfigurationHandler : IAuditConfigurationEventHandler
    {
        private readonly ICollection<IAuditConfigurationEventHandler> handlers;

        /// <summary>
        /// Copies the params array into a new list, so later changes to the array do not alter the
        /// handlers. Calling it with no arguments gives a composite that forwards to nobody, and
        /// passing a null array makes the List constructor throw ArgumentNullException.
        /// </summary>
        public CompositeConfigurationHandler(params IAuditConfigurationEventHandler[] handlers)
        {
            this.handlers = new List<IAuditConfigurationEventHandler>(handlers);
        }

        public void OnObjectError(SiteKey key, Exception ex, SiteAuditConfiguration config)
        {
            handlers.ForEach(i => i.OnObjectError(key, ex, config));
        }

        public void OnObjectError(WebSiteKey key, Exception ex, WebAuditConfiguration config)
        {
            handlers.ForEach(i => i.OnObjectError(key, ex, config));
        }

        public void OnObjectError(ListKey key, Exception ex, ListAuditConfiguration config)
        {
            handlers.ForEach(i => i.OnObjectError(key, ex, config));
        }

        public void OnObjectError(ListItemKey key, Exception ex, ItemAuditConfiguration config)
        {
            handlers.ForEach(i => i.OnObjectError(key, ex, config));
        }

        public void OnReceiverUpdate(SiteKey key, AuditOperationsStatus<AuditOperation> status)
        {
            handlers.ForEach(i => i.OnReceiverUpdate(key, status));
        }

        public void OnReceiverUpdate(WebSiteKey key, AuditOperationsStatus<AuditOperation> status)
        {
            handlers.ForEach(i => i.OnReceiverUpdate(key, status));
        }

        public void OnReceiverUpdate(ListKey key, AuditOperationsStatus<AuditOperation> status)
        {
            handlers.ForEach(i => i.OnReceiverUpdate(key, status));
        }

        public void OnReceiverUpdate(ListItemKey key, AuditOperationsStatus<AuditOperation> status)
        {
            handlers.ForEach(i => i.OnReceiverUpdate(key, status));
        }

        /// <summary>
        /// Security changes come only at site, web and list level; unlike errors and receiver
        /// updates, there is no item overload.
        /// </summary>
        public void OnSecurityUpdate(SiteKey key, SecurityOperations operations, Exception ex)
        {
            handlers.ForEach(i => i.OnSecurityUpdate(key, operations, ex));
        }

        public void OnSecurityUpdate(WebSiteKey key, SecurityOperations operations, Exception ex)
        {
            handlers.ForEach(i => i.OnSecurityUpdate(key, operations, ex));
        }

        public void OnSecurityUpdate(ListKey key, SecurityOperations operations, Exception ex)
        {
            handlers.ForEach(i => i.OnSecurityUpdate(key, operations, ex));
        }


        /// <summary>
        /// Retention has only a site-level overload.
        /// </summary>
        public void OnAuditLogRetentionUpdate(SiteKey key, int value, Exception ex)
        {
            handlers.ForEach(i => i.OnAuditLogRetentionUpdate(key, value, ex));
        }

        /// <summary>
        /// View updates, like security updates, have no item-level overload.
        /// </summary>
        public void OnViewUpdate(SiteKey key, bool enabled, Exception ex)
        {
            handlers.ForEach(i => i.OnViewUpdate(key, enabled, ex));
        }

        public void OnViewUpdate(WebSiteKey key, bool enabled, Exception ex)
        {
            handlers.ForEach(i => i.OnViewUpdate(key, enabled, ex));
        }

        public void OnViewUpdate(ListKey key, bool enabled, Exception ex)
        {
            handlers.ForEach(i => i.OnViewUpdate(key, enabled, ex));
        }
    }
}

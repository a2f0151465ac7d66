/*
 * Declares the callbacks through which configuration work reports its results for each object
 * level, and the manager that takes a configuration together with a handler to report to.
 * IAuditConfigurationEventHandler joins the four narrower handler interfaces and adds a site-level
 * retention callback; CompositeConfigurationHandler implements it by forwarding to several
 * handlers. Errors and receiver updates cover site, web, list and item, security and view updates
 * stop at list, and retention exists only for sites.
 */
using System;
using Ellavan.SharePoint.Audit.Services.Interfaces;

namespace Ellavan.SharePoint.Audit.Configurations
{
    internal interface IAuditConfigurationEventHandler : IObjectErrorHandler, IEventReceiverChangeHandler, ISecurityAuditChangeHandler, IViewAuditChangeHandler
    {
        void OnAuditLogRetentionUpdate(SiteKey key, int value, Exception ex);
    }

    internal interface IObjectErrorHandler
    {
        void OnObjectError(SiteKey key, Exception ex, SiteAuditConfiguration config);
        void OnObjectError(WebSiteKey key, Exception ex, WebAuditConfiguration config);
        void OnObjectError(ListKey key, Exception ex, ListAuditConfiguration config);
        void OnObjectError(ListItemKey key, Exception ex, ItemAuditConfiguration config);
    }

    internal interface IEventReceiverChangeHandler
    {
        /// <summary>
        /// Receiver results arrive as an AuditOperationsStatus, whose IsApplied is false when it
        /// carries an exception.
        /// </summary>
        void OnReceiverUpdate(SiteKey key, AuditOperationsStatus<AuditOperation> status);
        void OnReceiverUpdate(WebSiteKey key, AuditOperationsStatus<AuditOperation> status);
        void OnReceiverUpdate(ListKey key, AuditOperationsStatus<AuditOperation> status);
        void OnReceiverUpdate(ListItemKey key, AuditOperationsStatus<AuditOperation> status);
    }

    internal interface ISecurityAuditChangeHandler
    {
        void OnSecurityUpdate(SiteKey key, SecurityOperations operations, Exception ex);
        void OnSecurityUpdate(WebSiteKey key, SecurityOperations operations, Exception ex);
        void OnSecurityUpdate(ListKey key, SecurityOperations operations, Exception ex);
    }

    internal interface IViewAuditChangeHandler
    {
        void OnViewUpdate(SiteKey key, bool enabled, Exception ex);
        void OnViewUpdate(WebSiteKey key, bool enabled, Exception ex);
        void OnViewUpdate(ListKey key, bool enabled, Exception ex);
    }

    /// <summary>
    /// Adding and removing both take the same handler type, so one CompositeConfigurationHandler
    /// can receive the reports from either.
    /// </summary>
    internal interface IConfigurationManager
    {
        void AddConfiguration(AuditConfiguration configuration, IAuditConfigurationEventHandler handler);
        void RemoveConfiguration(AuditConfiguration configuration, IAuditConfigurationEventHandler handler);
    }
}

/*
 * Reads security, view and general audit events that match a filter, and writes a single audit
 * event.
 */
using Ellavan.SharePoint.Audit.Services.Interfaces;


namespace Ellavan.SharePoint.Audit
{
    internal interface IAuditLogManager
    {
        SecurityEventCollection GetSecurityEvents(SecurityEventFilter filter);

        ViewEventCollection GetViewEvents(ViewEventFilter filter);

        AuditEventCollection GetAuditEvents(AuditEventFilter filter);
        
        void WriteAuditEvent(Event auditEvent);
    }
}

/*
 * Hands out the event service and the audit log manager; within this namespace the name hides
 * System.IServiceProvider.
 */
using Ellavan.Spa.Services.Interfaces;

namespace Ellavan.SharePoint.Audit
{
    internal interface IServiceProvider
    {
        IEventService GetEventService();

        IAuditLogManager GetAuditLogManager();
    }
}

/*
 * Receives one audit Event at a time for handling.
 */
using Ellavan.SharePoint.Audit.Services.Interfaces;

namespace Ellavan.SharePoint.Audit
{
    internal interface IEventHandler
    {
        void HandleEvent(Event eventItem);
    }
}

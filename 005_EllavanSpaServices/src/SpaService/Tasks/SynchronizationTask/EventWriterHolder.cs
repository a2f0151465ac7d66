/*
 * Bundles the three event writers a synchronization task works with: file data set writers for
 * content and security events, and a SharePoint writer for view and custom events. They are set
 * once in the constructor, and the private setters are not used anywhere else.
 */
using Ellavan.Spa.Common.Data;
using Ellavan.SharePoint.Audit.Services.Interfaces;
using Ellavan.Spa.Core.Audit;

namespace Ellavan.Spa.Services.SpaService.Tasks.SynchronizationTask
{
    internal class EventWriterHolder
    {
        public EventWriterHolder(
            IFileDataSetWriter<Event> contentWriter, 
            IFileDataSetWriter<SecurityEvent> securityWriter,
            ISharePointEventWriter<ViewEvent, CustomSharePointEvent> viewWriter)
        {
            ContentWriter = contentWriter;
            SecurityWriter = securityWriter;
            ViewWriter = viewWriter;
        }

        public IFileDataSetWriter<Event> ContentWriter { get; private set; }
        public IFileDataSetWriter<SecurityEvent> SecurityWriter { get; private set; }
        public ISharePointEventWriter<ViewEvent, CustomSharePointEvent> ViewWriter { get; private set; }
    }
}

using Ellavan.Common.Sit;
using Ellavan.Common.Sit.Status.EventViewer;
using Ellavan.SQLA.Common.ErrorReporting;
using Ellavan.SQLA.Common.ErrorReporting.Common;

namespace Ellavan.SQLA.Sit.Common
{
    /// <summary>
    /// Writes a status change as a StatusChanged event of the container (error, warning or
    /// information as the new level is), unless the omit list holds it.
    /// </summary>
    public sealed class SitEventWriter : ISitEventWriter
    {
        private readonly IEventListener listener;
        private readonly EventOmitList omitList;

        public SitEventWriter(IEventListener listener, EventOmitList omitList)
        {
            this.listener = listener;
            this.omitList = omitList;
        }

        public void WriteStatusChanged(string containerName, string itemName, StatusLevel level, string message)
        {
            var ev = new Event
            {
                Type = level == StatusLevel.Error ? 2 : level == StatusLevel.Warning ? 1 : 0,
                LorveraEventId = LorveraEventId.StatusChanged,
                ManagedObject = containerName,
                Parameters = new[] { itemName, level.ToString(), message }
            };
            if (omitList == null || !omitList.IsOmitted(ev))
                listener.WriteEvent(ev);
        }
    }
}

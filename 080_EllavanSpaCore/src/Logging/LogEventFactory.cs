using Ellavan.Spa.Common.Core.Logging;

namespace Ellavan.Spa.Core.Logging
{
    /// <summary>
    /// The shared helpers' log events (data-set reads, cache collections, temporary data) with this
    /// service's ids, taken from EventsHelper.
    /// </summary>
    public class LogEventFactory : ILogEventFactory
    {
        public LogEventInfo GetOpenReaderError(string error)
        {
            return EventsHelper.GetOpenReaderError(error);
        }

        public LogEventInfo GetLoadRecordError(string error)
        {
            return EventsHelper.GetLoadRecordError(error);
        }

        public LogEventInfo CannotDeleteTemporaryDataEvent(string error)
        {
            return EventsHelper.CannotDeleteTemporaryDataEvent(error);
        }

        public LogEventInfo GetLoadCollectionError(string collectionName, string error)
        {
            return EventsHelper.CannotLoadCacheItemsEvent(collectionName, error);
        }

        public LogEventInfo GetSaveCollectionError(string collectionName, string error)
        {
            return EventsHelper.CannotSaveCacheItemsEvent(collectionName, error);
        }
    }
}

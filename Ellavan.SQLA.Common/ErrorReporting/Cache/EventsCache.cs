using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Ellavan.SQLA.Common.ErrorReporting.Common;
using Ellavan.SQLA.Common.Helpers;

namespace Ellavan.SQLA.Common.ErrorReporting.Cache
{
    public interface IEventsCache
    {
        /// <summary>
        /// Notes the event; false when the same event was noted within the time frame.
        /// </summary>
        bool Register(Event ev);

        void Reset();
    }

    public class CachedEvent
    {
        public string Key { get; set; }

        public DateTime Time { get; set; }
    }

    /// <summary>
    /// The events a container's runs have written, by their text, with the time each was written,
    /// kept in a file of the container's common folder from run to run.
    /// </summary>
    public abstract class EventsCache : IEventsCache
    {
        private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(List<CachedEvent>));

        private readonly string path;
        private readonly TimeSpan timeFrame;

        protected EventsCache(string commonPath, string fileName, TimeSpan timeFrame)
        {
            path = Path.Combine(commonPath, fileName);
            this.timeFrame = timeFrame;
        }

        public bool Register(Event ev)
        {
            var key = ev.Type + "|" + ev.Task + "|" + ev.Target + "|" + ev.Message;
            var now = DateTime.UtcNow;
            var cached = FileHelper.Load(path, Serializer, () => new List<CachedEvent>());
            cached.RemoveAll(c => now - c.Time >= timeFrame);
            bool fresh = cached.All(c => c.Key != key);
            if (fresh)
                cached.Add(new CachedEvent { Key = key, Time = now });
            FileHelper.Save(path, Serializer, cached);
            return fresh;
        }

        public void Reset()
        {
            FileHelper.Delete(path);
        }
    }

    public sealed class DailyTaskEventsCache : EventsCache
    {
        public DailyTaskEventsCache(string commonPath, string containerId, TimeSpan timeFrame)
            : base(commonPath, "dailyEvents" + containerId + ".xml", timeFrame)
        {
        }
    }

    public sealed class SyncTaskEventsCache : EventsCache
    {
        public SyncTaskEventsCache(string commonPath, string containerId, TimeSpan timeFrame)
            : base(commonPath, "syncEvents" + containerId + ".xml", timeFrame)
        {
        }
    }
}

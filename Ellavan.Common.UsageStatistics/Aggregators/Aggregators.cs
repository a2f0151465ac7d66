using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Ellavan.Common.UsageStatistics.Aggregators
{
    /// <summary>
    /// A counter that takes values one by one.
    /// </summary>
    public interface ICounter<in TValue>
    {
        void Add(TValue value);
    }

    /// <summary>
    /// How many durations were added and their average.
    /// </summary>
    [Serializable]
    [DataContract]
    public class AverageDurationCounter : ICounter<TimeSpan>
    {
        [DataMember]
        public int Count { get; set; }

        [DataMember]
        public TimeSpan Total { get; set; }

        public TimeSpan Average
        {
            get { return Count == 0 ? TimeSpan.Zero : TimeSpan.FromTicks(Total.Ticks / Count); }
        }

        public void Add(TimeSpan value)
        {
            Count++;
            Total += value;
        }
    }

    /// <summary>
    /// Counters by name, each made on its first value.
    /// </summary>
    [Serializable]
    [DataContract]
    public class CounterAggregator<TCounter, TValue> where TCounter : ICounter<TValue>, new()
    {
        [DataMember]
        private Dictionary<string, TCounter> counters = new Dictionary<string, TCounter>();

        public void Aggregate(string name, TValue value)
        {
            TCounter counter;
            if (!counters.TryGetValue(name, out counter))
                counters[name] = counter = new TCounter();
            counter.Add(value);
        }

        public IEnumerable<KeyValuePair<string, TCounter>> GetCounters()
        {
            return counters.ToList();
        }
    }

    /// <summary>
    /// For each flag, on how many servers it was seen (a server counts once per flag).
    /// </summary>
    [Serializable]
    [DataContract]
    public class FlagsAggregator
    {
        [DataMember]
        private Dictionary<string, HashSet<string>> serversByFlag = new Dictionary<string, HashSet<string>>();

        public void Aggregate(string serverName, IEnumerable<string> flags)
        {
            foreach (var flag in flags)
            {
                HashSet<string> servers;
                if (!serversByFlag.TryGetValue(flag, out servers))
                    serversByFlag[flag] = servers = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                servers.Add(serverName);
            }
        }

        public IEnumerable<KeyValuePair<string, int>> GetCounters()
        {
            return serversByFlag.Select(f => new KeyValuePair<string, int>(f.Key, f.Value.Count)).ToList();
        }
    }

    /// <summary>
    /// The changed lines of the omit lists, by list: each line's hash with the kinds of change it had.
    /// </summary>
    public class OmitsResourceAgregator
    {
        private readonly Dictionary<string, Dictionary<string, List<string>>> changesByList = new Dictionary<string, Dictionary<string, List<string>>>();

        public void Aggregate(string category, ResourceFilesChangesTracker.LineChange change)
        {
            Dictionary<string, List<string>> lines;
            if (!changesByList.TryGetValue(category, out lines))
                changesByList[category] = lines = new Dictionary<string, List<string>>();
            string hash = ResourceFilesChangesTracker.CalculateCRC(change.Line).ToString(System.Globalization.CultureInfo.InvariantCulture);
            List<string> kinds;
            if (!lines.TryGetValue(hash, out kinds))
                lines[hash] = kinds = new List<string>();
            kinds.Add(change.Change.ToString());
        }

        public IEnumerable<KeyValuePair<string, CounterColumn>> GetCounters()
        {
            return changesByList.Select(l => new KeyValuePair<string, CounterColumn>(l.Key, new CounterColumn
            {
                Name = l.Key,
                Items = l.Value.Select(h => new KeyValuePair<string, object>(h.Key, h.Value.ToArray())).ToList()
            })).ToList();
        }
    }
}

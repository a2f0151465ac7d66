using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Ellavan.Spa.Common.Core.Logging;
using Ellavan.Spa.Common.Core.Storage;
using Ellavan.Spa.Common.Storage;
using Ellavan.Spa.Common.Core.Tasks;
using Ellavan.Spa.Common.Data;

// The health of the SPA collectors: per container or item, the count of the health events logged
// at each level since the last report, the levels already reported and the state of the daily
// task, kept in an XML file and written through to the event log. Written from its callers.

namespace Ellavan.Spa.Common.Core.Health
{
    /// <summary>
    /// Events that are logged but neither counted nor reported (their ids).
    /// </summary>
    public class ExcludeEventsFilter
    {
        public ExcludeEventsFilter()
        {
            NotReportedEvents = new HashSet<int>();
            ExcludeEvents = new HashSet<int>();
        }

        public HashSet<int> NotReportedEvents { get; private set; }

        /// <summary>
        /// Events (005's configured excluded ids) neither logged nor counted.
        /// </summary>
        public HashSet<int> ExcludeEvents { get; private set; }
    }

    public interface IHealthDataProvider : IDataSetWriter<LogEventInfo>
    {
        bool HasErrors { get; }

        bool HasWarnings { get; }

        IDictionary<LogEventLevel, uint> GetLogEventsSummary();

        void SetDefaultDataCollectionTaskStatus(Tasks.TaskStatus status, HashSet<LogEventLevel> completedLevels);

        bool IsDailyTaskHasBeenCompleted();

        /// <summary>
        /// The event synchronization task's state, kept like the daily task's (005).
        /// </summary>
        void SetSynchronizationTaskStatus(Tasks.TaskStatus status, HashSet<LogEventLevel> completedLevels);

        bool IsSynchronizationTaskHasBeenCompleted();

        ExcludeEventsFilter ExcludeFilter { get; set; }

        /// <summary>
        /// Marks the given levels reported (their counts are cleared) and returns those that had
        /// events.
        /// </summary>
        HashSet<LogEventLevel> SetReportedLogLevels(HashSet<LogEventLevel> levels);

        /// <summary>
        /// Gives levels taken by SetReportedLogLevels back (the report was not sent).
        /// </summary>
        void SetNotReportedLogLevels(HashSet<LogEventLevel> levels);

        void Reset();

        void Delete();
    }

    /// <summary>
    /// One health entry: the counts per level and the daily task's state.
    /// </summary>
    public class HealthData
    {
        public const int CurrentVersion = 1;

        public HealthData()
        {
            Counts = new List<HealthCount>();
        }

        public HealthData(int version) : this()
        {
            Version = version;
        }

        [XmlAttribute]
        public int Version { get; set; }

        [XmlAttribute]
        public bool SynchronizationTaskRunning { get; set; }

        [XmlAttribute]
        public bool SynchronizationTaskCompleted { get; set; }

        [XmlAttribute]
        public string Key { get; set; }

        [XmlAttribute]
        public bool DailyTaskRunning { get; set; }

        [XmlAttribute]
        public bool DailyTaskCompleted { get; set; }

        public List<HealthCount> Counts { get; set; }

        public static int GetCurrentVersion()
        {
            return CurrentVersion;
        }
    }

    public class HealthCount
    {
        [XmlAttribute]
        public LogEventLevel Level { get; set; }

        [XmlAttribute]
        public uint Count { get; set; }

        [XmlAttribute]
        public uint Reported { get; set; }
    }

    /// <summary>
    /// A health provider over one entry of the storage: each record goes to the log writer and,
    /// unless excluded, is counted under its level.
    /// </summary>
    public class HealthDataProvider<TData> : IHealthDataProvider where TData : class
    {
        private readonly IStorageAccessor<TData> storage;
        private readonly Func<TData, HealthData> getEntry;
        private readonly Action<TData> removeEntry;
        private readonly ResourceWrapper<IDataSetWriter<LogEventInfo>> logWriter;
        private readonly ILockPolicy lockPolicy;

        public HealthDataProvider(IStorageAccessor<TData> storage, Func<TData, HealthData> getEntry, Action<TData> removeEntry,
            ResourceWrapper<IDataSetWriter<LogEventInfo>> logWriter, ILockPolicy lockPolicy)
        {
            if (storage == null) throw new ArgumentNullException("storage");
            this.storage = storage;
            this.getEntry = getEntry;
            this.removeEntry = removeEntry;
            this.logWriter = logWriter;
            this.lockPolicy = lockPolicy ?? new NoLockPolicy();
        }

        public ExcludeEventsFilter ExcludeFilter { get; set; }

        public bool HasErrors
        {
            get { return Read(e => e.Counts.Any(c => c.Count != 0 && IsError(c.Level))); }
        }

        public bool HasWarnings
        {
            get { return Read(e => e.Counts.Any(c => c.Count != 0 && c.Level == LogEventLevel.Warning)); }
        }

        public void AppendRecord(LogEventInfo record)
        {
            if (record == null) return;
            if (ExcludeFilter != null && ExcludeFilter.ExcludeEvents.Contains(record.Id)) return;
            if (logWriter != null && logWriter.Get() != null)
            {
                logWriter.Get().AppendRecord(record);
            }
            if (ExcludeFilter != null && (ExcludeFilter.NotReportedEvents.Contains(record.Id) || ExcludeFilter.ExcludeEvents.Contains(record.Id)))
            {
                return;
            }
            Update(e => GetCount(e, record.Level).Count++);
        }

        public void Flush()
        {
            if (logWriter != null && logWriter.Get() != null)
            {
                logWriter.Get().Flush();
            }
        }

        public IDictionary<LogEventLevel, uint> GetLogEventsSummary()
        {
            return Read(e => e.Counts.GroupBy(c => c.Level).ToDictionary(g => g.Key, g => (uint)g.Sum(c => c.Count)));
        }

        public void SetDefaultDataCollectionTaskStatus(Tasks.TaskStatus status, HashSet<LogEventLevel> completedLevels)
        {
            Update(e =>
            {
                e.DailyTaskRunning = status == Tasks.TaskStatus.Running;
                e.DailyTaskCompleted = status == Tasks.TaskStatus.Completed;
                if (status == Tasks.TaskStatus.Completed && completedLevels != null)
                {
                    e.Counts.RemoveAll(c => completedLevels.Contains(c.Level) && c.Count == 0);
                }
            });
        }

        public bool IsDailyTaskHasBeenCompleted()
        {
            return Read(e => e.DailyTaskCompleted);
        }

        public void SetSynchronizationTaskStatus(Tasks.TaskStatus status, HashSet<LogEventLevel> completedLevels)
        {
            Update(e =>
            {
                e.SynchronizationTaskRunning = status == Tasks.TaskStatus.Running;
                e.SynchronizationTaskCompleted = status == Tasks.TaskStatus.Completed;
                if (status == Tasks.TaskStatus.Completed && completedLevels != null)
                {
                    e.Counts.RemoveAll(c => completedLevels.Contains(c.Level) && c.Count == 0);
                }
            });
        }

        public bool IsSynchronizationTaskHasBeenCompleted()
        {
            return Read(e => e.SynchronizationTaskCompleted);
        }

        public HashSet<LogEventLevel> SetReportedLogLevels(HashSet<LogEventLevel> levels)
        {
            var reported = new HashSet<LogEventLevel>();
            Update(e =>
            {
                foreach (HealthCount count in e.Counts.Where(c => levels.Contains(c.Level) && c.Count != 0))
                {
                    reported.Add(count.Level);
                    count.Reported += count.Count;
                    count.Count = 0;
                }
            });
            return reported;
        }

        public void SetNotReportedLogLevels(HashSet<LogEventLevel> levels)
        {
            Update(e =>
            {
                foreach (HealthCount count in e.Counts.Where(c => levels.Contains(c.Level)))
                {
                    count.Count += count.Reported;
                    count.Reported = 0;
                }
            });
        }

        public void Reset()
        {
            Update(e => e.Counts.Clear());
        }

        public void Delete()
        {
            using (new AutoLock(lockPolicy))
            {
                TData data = storage.Get();
                if (data != null && removeEntry != null)
                {
                    removeEntry(data);
                    storage.Set(data);
                }
            }
        }

        public void Dispose()
        {
            if (logWriter != null)
            {
                logWriter.Dispose();
            }
        }

        private static bool IsError(LogEventLevel level)
        {
            return level == LogEventLevel.Error || level == LogEventLevel.Exception || level == LogEventLevel.Fatal;
        }

        private static HealthCount GetCount(HealthData entry, LogEventLevel level)
        {
            HealthCount count = entry.Counts.FirstOrDefault(c => c.Level == level);
            if (count == null)
            {
                count = new HealthCount { Level = level };
                entry.Counts.Add(count);
            }
            return count;
        }

        private TResult Read<TResult>(Func<HealthData, TResult> read)
        {
            using (new AutoLock(lockPolicy))
            {
                TData data = storage.Get();
                return read(data == null ? new HealthData() : getEntry(data));
            }
        }

        private void Update(Action<HealthData> update)
        {
            using (new AutoLock(lockPolicy))
            {
                TData data = storage.Get();
                if (data == null)
                {
                    return;
                }
                update(getEntry(data));
                storage.Set(data);
            }
        }
    }

    /// <summary>
    /// A single service's health file (one entry).
    /// </summary>
    public static class HealthDataProviderFactory
    {
        public static IStorageAccessor<HealthData> GetDefaultStorageAccessor(string fileName)
        {
            return new ContextStorageAccessor<string, HealthData>(new XmlFileContextStorage<HealthData>(), fileName, new MonitorResourceLock());
        }

        /// <summary>
        /// The health file a report folder keeps (005's daily report).
        /// </summary>
        public static string GetDefaultFileName(string folderPath)
        {
            return System.IO.Path.Combine(folderPath, "Health.xml");
        }

        public static IHealthDataProvider GetDefault(string fileName, IThreadingModel threadingModel, IDataSetWriter<LogEventInfo> logWriter)
        {
            return GetDefault(GetDefaultStorageAccessor(fileName), threadingModel, logWriter);
        }

        public static IHealthDataProvider GetDefault(IStorageAccessor<HealthData> storage, IThreadingModel threadingModel, IDataSetWriter<LogEventInfo> logWriter)
        {
            return new HealthDataProvider<HealthData>(storage, d => d, null,
                new ResourceWrapper<IDataSetWriter<LogEventInfo>>(logWriter, false), threadingModel == null ? null : threadingModel.CreateLockObject());
        }
    }

    /// <summary>
    /// A health provider handed on: the host's shared providers are wrapped so that their users
    /// may dispose the proxy without closing the provider (unless it owns it).
    /// </summary>
    public class HealthProviderProxy : IHealthDataProvider
    {
        private readonly IHealthDataProvider target;
        private readonly bool ownsTarget;

        public HealthProviderProxy(IHealthDataProvider target) : this(target, false)
        {
        }

        public HealthProviderProxy(IHealthDataProvider target, bool ownsTarget)
        {
            if (target == null) throw new ArgumentNullException("target");
            this.target = target;
            this.ownsTarget = ownsTarget;
        }

        public ExcludeEventsFilter ExcludeFilter
        {
            get { return target.ExcludeFilter; }
            set { target.ExcludeFilter = value; }
        }

        /// <summary>
        /// Event ids this proxy keeps out of the counts as well.
        /// </summary>
        public HashSet<int> CustomExcludeEvents { get; set; }

        public bool HasErrors => target.HasErrors;

        public bool HasWarnings => target.HasWarnings;

        public void AppendRecord(LogEventInfo record)
        {
            if (record != null && CustomExcludeEvents != null && CustomExcludeEvents.Contains(record.Id))
            {
                return;
            }
            target.AppendRecord(record);
        }

        public void Flush() => target.Flush();

        public IDictionary<LogEventLevel, uint> GetLogEventsSummary() => target.GetLogEventsSummary();

        public void SetDefaultDataCollectionTaskStatus(Tasks.TaskStatus status, HashSet<LogEventLevel> completedLevels) => target.SetDefaultDataCollectionTaskStatus(status, completedLevels);

        public bool IsDailyTaskHasBeenCompleted() => target.IsDailyTaskHasBeenCompleted();

        public void SetSynchronizationTaskStatus(Tasks.TaskStatus status, HashSet<LogEventLevel> completedLevels) => target.SetSynchronizationTaskStatus(status, completedLevels);

        public bool IsSynchronizationTaskHasBeenCompleted() => target.IsSynchronizationTaskHasBeenCompleted();

        public HashSet<LogEventLevel> SetReportedLogLevels(HashSet<LogEventLevel> levels) => target.SetReportedLogLevels(levels);

        public void SetNotReportedLogLevels(HashSet<LogEventLevel> levels) => target.SetNotReportedLogLevels(levels);

        public void Reset() => target.Reset();

        public void Delete() => target.Delete();

        public void Dispose()
        {
            if (ownsTarget)
            {
                target.Dispose();
            }
        }
    }
}

namespace Ellavan.Spa.Common.Core.HostHealth
{
    using Ellavan.Spa.Common.Core.Health;

    /// <summary>
    /// The host's health file: one entry for the host, each container and each item.
    /// </summary>
    public class HostHealthData
    {
        public HostHealthData()
        {
            Entries = new List<HealthData>();
        }

        public HostHealthData(int version) : this()
        {
            Version = version;
        }

        [XmlAttribute]
        public int Version { get; set; }

        public List<HealthData> Entries { get; set; }

        public HealthData GetEntry(string key)
        {
            HealthData entry = Entries.FirstOrDefault(e => e.Key == key);
            if (entry == null)
            {
                entry = new HealthData { Key = key };
                Entries.Add(entry);
            }
            return entry;
        }
    }

    public class HostHealthDataProviderFactory
    {
        private const string HostKey = "";
        private readonly ILockPolicy lockPolicy;

        public HostHealthDataProviderFactory(ILockPolicy lockPolicy)
        {
            this.lockPolicy = lockPolicy;
        }

        public static string GetDefaultFileName(string folder)
        {
            return Path.Combine(folder, "HostHealth.xml");
        }

        public IStorageAccessor<HostHealthData> GetDefaultStorageAccessor(string fileName)
        {
            return new ContextStorageAccessor<string, HostHealthData>(new XmlFileContextStorage<HostHealthData>(), fileName, lockPolicy);
        }

        public IHealthDataProvider Create(IStorageAccessor<HostHealthData> storage, ResourceWrapper<IDataSetWriter<LogEventInfo>> logWriter)
        {
            return CreateCore(storage, logWriter, HostKey);
        }

        public IHealthDataProvider CreateContainer(IStorageAccessor<HostHealthData> storage, ResourceWrapper<IDataSetWriter<LogEventInfo>> logWriter, string containerId)
        {
            return CreateCore(storage, logWriter, containerId);
        }

        public IHealthDataProvider CreateItem(IStorageAccessor<HostHealthData> storage, ResourceWrapper<IDataSetWriter<LogEventInfo>> logWriter, string containerId, string itemId)
        {
            return CreateCore(storage, logWriter, containerId + "/" + itemId);
        }

        private IHealthDataProvider CreateCore(IStorageAccessor<HostHealthData> storage, ResourceWrapper<IDataSetWriter<LogEventInfo>> logWriter, string key)
        {
            return new HealthDataProvider<HostHealthData>(storage, d => d.GetEntry(key), d => d.Entries.RemoveAll(e => e.Key == key), logWriter, lockPolicy);
        }
    }
}

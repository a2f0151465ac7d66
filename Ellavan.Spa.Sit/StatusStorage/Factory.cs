using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Ellavan.Spa.Common.Core.Logging;
using Ellavan.Spa.Common.Data;
using Ellavan.Spa.Common.Holder;
using Ellavan.Spa.Common.Provider;
using Ellavan.Spa.Common.Sit.StatusStorage;

namespace Ellavan.Spa.Sit.StatusStorage
{
    /// <summary>
    /// The collect status, the collect period and the last run's level, all kept in one status
    /// file as "Name=Value" lines.
    /// </summary>
    public static partial class Factory
    {
        private const string LevelName = "Level";
        private const string PeriodName = "Period";

        public static ICollectStatus GetCollectStatus(string statusFileName, IDataSetWriter<LogEventInfo> eventWriter, IStateInTimeLogEventFactory logEventFactory)
        {
            return new CollectStatus(new StatusFile(statusFileName), eventWriter, logEventFactory);
        }

        public static IHolder<TimeSpan> GetCollectStatusActualPeriodHolder(string statusFileName)
        {
            return new PeriodHolder(new StatusFile(statusFileName));
        }

        public static IProvider<LogEventLevel> GetCollectStatusLevelProvider(string statusFileName)
        {
            return new LevelProvider(new StatusFile(statusFileName));
        }

        private sealed class StatusFile
        {
            private static readonly object Locker = new object();
            private readonly string _fileName;

            public StatusFile(string fileName)
            {
                _fileName = fileName;
            }

            public string Read(string name)
            {
                lock (Locker)
                {
                    string value;
                    return Load().TryGetValue(name, out value) ? value : null;
                }
            }

            public Dictionary<string, string> ReadAll()
            {
                lock (Locker)
                {
                    return Load();
                }
            }

            public void Write(string name, string value)
            {
                lock (Locker)
                {
                    Dictionary<string, string> values = Load();
                    values[name] = value;
                    Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(_fileName)));
                    File.WriteAllLines(_fileName, values.Select(v => v.Key + "=" + v.Value));
                }
            }

            private Dictionary<string, string> Load()
            {
                if (!File.Exists(_fileName))
                {
                    return new Dictionary<string, string>();
                }
                return File.ReadAllLines(_fileName)
                    .Select(l => l.Split(new[] { '=' }, 2))
                    .Where(p => p.Length == 2)
                    .ToDictionary(p => p[0], p => p[1]);
            }
        }

        private sealed class CollectStatus : ICollectStatus
        {
            private readonly StatusFile _file;
            private readonly IDataSetWriter<LogEventInfo> _eventWriter;
            private readonly IStateInTimeLogEventFactory _logEventFactory;
            private LogEventLevel _level;

            public CollectStatus(StatusFile file, IDataSetWriter<LogEventInfo> eventWriter, IStateInTimeLogEventFactory logEventFactory)
            {
                _file = file;
                _eventWriter = eventWriter;
                _logEventFactory = logEventFactory;
            }

            public void NotifyCollectionStarted()
            {
                _level = LogEventLevel.Info;
            }

            public void NotifyCollectFinished()
            {
                _eventWriter.Flush();
                _file.Write(LevelName, _level.ToString());
            }

            public void AddCollectWarning(string warning)
            {
                _eventWriter.AppendRecord(_logEventFactory.GetItemCollectWarning(warning));
                if (_level < LogEventLevel.Warning)
                {
                    _level = LogEventLevel.Warning;
                }
            }

            public void AddCollectFailed(string error)
            {
                _eventWriter.AppendRecord(_logEventFactory.GetItemCollectFailed(error));
                _level = LogEventLevel.Error;
            }
        }

        private sealed class PeriodHolder : IHolder<TimeSpan>
        {
            private readonly StatusFile _file;

            public PeriodHolder(StatusFile file)
            {
                _file = file;
            }

            public TimeSpan Get()
            {
                string value = _file.Read(PeriodName);
                return value == null ? TimeSpan.Zero : TimeSpan.Parse(value, CultureInfo.InvariantCulture);
            }

            public void Set(TimeSpan value)
            {
                _file.Write(PeriodName, value.ToString("c", CultureInfo.InvariantCulture));
            }
        }

        private sealed class LevelProvider : IProvider<LogEventLevel>
        {
            private readonly StatusFile _file;

            public LevelProvider(StatusFile file)
            {
                _file = file;
            }

            public LogEventLevel Get()
            {
                string value = _file.Read(LevelName);
                return value == null ? LogEventLevel.None : (LogEventLevel)Enum.Parse(typeof(LogEventLevel), value);
            }
        }
    }
}

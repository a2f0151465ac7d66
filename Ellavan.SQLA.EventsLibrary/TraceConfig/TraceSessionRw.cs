using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Ellavan.SQLA.Common.Helpers;
using Ellavan.SQLA.Helper.CS.ChangeProcessing.Interfaces;
using Ellavan.SQLA.Library.ServerSessions.Version2;

namespace Ellavan.SQLA.EventsLibrary.TraceConfig
{
    /// <summary>
    /// A trace source's registration: the server-side trace and how far its file has been read.
    /// </summary>
    public class TraceSessionEntry
    {
        public string Source { get; set; }

        public int TraceId { get; set; }

        public string Path { get; set; }

        public long Position { get; set; }
    }

    public interface ITraceConfigRw : IPositionSaver
    {
        string SessionName { get; }

        TraceSessionEntry GetEntry(string source);

        void SetEntry(TraceSessionEntry entry);
    }

    /// <summary>
    /// Keeps the task's trace registrations and read positions in "&lt;session&gt;.xml" of its local
    /// save folder.
    /// </summary>
    public sealed class TraceSessionRw : ITraceConfigRw
    {
        private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(List<TraceSessionEntry>));

        private readonly string path;
        private readonly object sync = new object();

        public TraceSessionRw(TaskInfo taskInfo, string sessionName)
        {
            SessionName = sessionName;
            path = Path.Combine(taskInfo.LocalSavePath, sessionName + ".xml");
        }

        public string SessionName { get; }

        public TraceSessionEntry GetEntry(string source)
        {
            lock (sync)
                return Load().FirstOrDefault(e => e.Source == source);
        }

        public void SetEntry(TraceSessionEntry entry)
        {
            lock (sync)
            {
                var entries = Load();
                entries.RemoveAll(e => e.Source == entry.Source);
                entries.Add(entry);
                FileHelper.Save(path, Serializer, entries);
            }
        }

        public void SavePosition(ISourceInfo sourceInfo, IPositionInfo positionInfo)
        {
            var position = positionInfo as TracePosition;
            if (position == null)
                throw new ArgumentException("Not a trace position.", nameof(positionInfo));
            lock (sync)
            {
                var entry = GetEntry(sourceInfo.GetSourceString()) ?? new TraceSessionEntry { Source = sourceInfo.GetSourceString() };
                entry.Path = position.Path;
                entry.Position = position.Row;
                SetEntry(entry);
            }
        }

        private List<TraceSessionEntry> Load()
        {
            return FileHelper.Load(path, Serializer, () => new List<TraceSessionEntry>());
        }
    }

    public sealed class TraceSource : ISourceInfo
    {
        public TraceSource(string server, string processor)
        {
            Server = server;
            Processor = processor;
        }

        public string Server { get; }

        public string Processor { get; }

        public string GetSourceString()
        {
            return Server + "/" + Processor;
        }
    }

    public sealed class TracePosition : IPositionInfo
    {
        public TracePosition(string path, long row)
        {
            Path = path;
            Row = row;
        }

        public string Path { get; }

        public long Row { get; }

        public string GetPositionString()
        {
            return Path + ":" + Row;
        }
    }
}

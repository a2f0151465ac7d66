using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Ellavan.Common.Logger.ObjectModel;
using TraceLevel = Ellavan.Common.Logger.ObjectModel.TraceLevel;

namespace Ellavan.Common.Logger.Client
{
    /// <summary>
    /// The process-wide logger of the product's tools: messages go to the .NET trace listeners,
    /// verbose and debug ones only when the level set by the last directory listener lets them.
    /// A directory listener adds a trace listener that writes "Name.log" (or the file its name masks)
    /// in its folder, starting over (keeping the previous file as "Name.1.log" and so on, up to FilesCount files) once
    /// the file reaches LogSize.
    /// </summary>
    public static class Logger
    {
        private static TraceLevel level = TraceLevel.Info;
        private static DirectoryListenerInfo lastListener;
        private static readonly System.Collections.Generic.Dictionary<string, TraceLevel> sourceLevels =
            new System.Collections.Generic.Dictionary<string, TraceLevel>();

        public static bool IsDebug()
        {
            return level >= TraceLevel.Debug;
        }

        public static void Debug(string message)
        {
            if (level >= TraceLevel.Debug)
                Trace.WriteLine(message, "Debug");
        }

        public static void TraceVerbose(string message)
        {
            if (level >= TraceLevel.Verbose)
                Trace.WriteLine(message, "Verbose");
        }

        private static readonly Dictionary<TraceSourceId, Guid> sources = new Dictionary<TraceSourceId, Guid>();

        /// <summary>
        /// Registers a trace source (bound to no directory listener).
        /// </summary>
        public static void AddOrUpdateSource(TraceSourceId source)
        {
            AddOrUpdateSource(Guid.Empty, source);
        }

        /// <summary>
        /// Registers a trace source, bound to the directory listener of that id.
        /// </summary>
        public static void AddOrUpdateSource(Guid listenerId, TraceSourceId source)
        {
            lock (sources)
                sources[source] = listenerId;
        }

        public static void RemoveSource(TraceSourceId source)
        {
            lock (sources)
                sources.Remove(source);
        }

        public static void TraceInformation(string message)
        {
            if (level >= TraceLevel.Info)
                Trace.WriteLine(message, "Information");
        }

        public static void TraceInformation(TraceSourceId source, string message)
        {
            TraceInformation(Prefix(source) + message);
        }

        public static void TraceWarning(string message)
        {
            if (level >= TraceLevel.Warning)
                Trace.WriteLine(message, "Warning");
        }

        public static void TraceWarning(TraceSourceId source, string message)
        {
            TraceWarning(Prefix(source) + message);
        }

        public static void TraceError(string message)
        {
            if (level >= TraceLevel.Error)
                Trace.WriteLine(message, "Error");
        }

        public static void TraceError(TraceSourceId source, string message)
        {
            TraceError(Prefix(source) + message);
        }

        private static string Prefix(TraceSourceId source)
        {
            return source == null ? string.Empty : "[" + source.Name + "] ";
        }

        /// <summary>
        /// A directory listener with the defaults, in the "Logs" folder beside the program, named
        /// after the program.
        /// </summary>
        public static void AddDirectoryListener()
        {
            var entry = System.Reflection.Assembly.GetEntryAssembly();
            var info = new DirectoryListenerInfo { Path = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logs") };
            if (entry != null)
                info.Name = entry.GetName().Name;
            AddDirectoryListener(info);
        }

        public static void AddDirectoryListener(DirectoryListenerInfo info)
        {
            level = info.Level;
            lastListener = info;
            if (string.IsNullOrEmpty(info.Path))
                return;
            Directory.CreateDirectory(info.Path);
            string file = Path.Combine(info.Path, FileName(info.Name, string.Empty));
            RollOver(info, file);
            Trace.Listeners.Add(info.HeaderOptions == null
                ? new TextWriterTraceListener(file, info.Name)
                : new HeaderTraceListener(file, info.Name, info.HeaderOptions));
            Trace.AutoFlush = true;
        }

        /// <summary>
        /// Sets how many files the last directory listener keeps and how large each grows; its
        /// file starts over at once when it is already past the new size.
        /// </summary>
        public static void UpdateDirectoryListener(int filesCount, int logSize)
        {
            if (lastListener == null)
                return;
            lastListener.FilesCount = filesCount;
            lastListener.LogSize = logSize;
            if (!string.IsNullOrEmpty(lastListener.Path))
                RollOver(lastListener, Path.Combine(lastListener.Path, FileName(lastListener.Name, string.Empty)));
        }

        public static void Update(TraceLevel traceLevel)
        {
            level = traceLevel;
        }

        /// <summary>
        /// Sets the level of one trace source apart from the logger's own.
        /// </summary>
        public static void AddOrUpdateSource(TraceSourceId sourceId, TraceLevel traceLevel)
        {
            lock (sourceLevels)
                sourceLevels[sourceId.Name] = traceLevel;
        }

        public static TraceLevel GetSourceLevel(TraceSourceId sourceId)
        {
            lock (sourceLevels)
                return sourceLevels.TryGetValue(sourceId.Name, out var sourceLevel) ? sourceLevel : level;
        }

        private static void RollOver(DirectoryListenerInfo info, string file)
        {
            if (File.Exists(file) && new FileInfo(file).Length >= info.LogSize)
            {
                for (int i = info.FilesCount - 1; i >= 1; i--)
                {
                    string older = Path.Combine(info.Path, FileName(info.Name, "." + i));
                    string newer = i == 1 ? file : Path.Combine(info.Path, FileName(info.Name, "." + (i - 1)));
                    if (File.Exists(older))
                        File.Delete(older);
                    if (File.Exists(newer))
                        File.Move(newer, older);
                }
            }
        }

        /// <summary>
        /// A name given as a mask ("Host.{0:yyyyMMdd}.log{1}") is filled with today's date and the
        /// file's number; a plain name gets the number and ".log".
        /// </summary>
        private static string FileName(string name, string number)
        {
            return name.Contains("{0")
                ? string.Format(name, DateTime.Now, number)
                : name + number + ".log";
        }
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using Ellavan.Spa.Common.Core.Logging;
using Ellavan.Spa.Common.Data;

namespace Ellavan.Spa.Common.Core.Reports
{
    /// <summary>
    /// A stored report: created, checked and deleted as a whole.
    /// </summary>
    public interface IReportDataHolder
    {
        void Create();

        bool Exists { get; }

        void Delete();
    }

    /// <summary>
    /// An event writer whose current file can be closed and handed to a report.
    /// </summary>
    public interface IFileEventWriter
    {
        /// <summary>
        /// Closes the current file and returns its name (null where nothing was written); the next
        /// event starts a new file.
        /// </summary>
        string Close();
    }

    public class FileEventWriter<T> : IFileEventWriter
    {
        private readonly IFileDataSetWriter<T> writer;

        public FileEventWriter(IFileDataSetWriter<T> writer)
        {
            if (writer == null) throw new ArgumentNullException("writer");
            this.writer = writer;
        }

        public string Close()
        {
            return writer.Close();
        }
    }

    public static class ReportUtils
    {
        private static readonly global::Common.Logging.ILog Log = global::Common.Logging.LogManager.GetLogger(typeof(ReportUtils));

        /// <summary>
        /// Moves into the report the event files earlier runs left unreported and the files the
        /// writers close now; returns the names of the files moved. A file that cannot be moved
        /// is traced and left for the next report.
        /// </summary>
        public static HashSet<string> AddUnreportedEventsFileNoThrow(Func<IEnumerable<string>> getUnreportedEventsFiles, IFileStorage storage, IEnumerable<IFileEventWriter> eventWriters, IDataSetWriter<LogEventInfo> logWriter, ILogEventFactory logEventFactory, CancellationToken cancellationToken)
        {
            var files = new List<string>();
            foreach (var writer in eventWriters ?? new IFileEventWriter[0])
            {
                ActionHelper.ExecuteNoThrowAction(() =>
                {
                    var file = writer.Close();
                    if (!string.IsNullOrEmpty(file))
                    {
                        files.Add(file);
                    }
                }, ex => Log.Error("Cannot close an event file.", ex));
            }
            if (getUnreportedEventsFiles != null)
            {
                files.AddRange(getUnreportedEventsFiles());
            }
            var result = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var file in files)
            {
                cancellationToken.ThrowIfCancellationRequested();
                if (result.Contains(file) || !File.Exists(file))
                {
                    continue;
                }
                if (ActionHelper.ExecuteNoThrowAction(() => storage.AddFile(file, true), ex => Log.Error("Cannot add the event file " + file + " to the report.", ex)))
                {
                    result.Add(file);
                }
            }
            return result;
        }

        public static void DeleteEventFile(string fileName, IDataSetWriter<LogEventInfo> logWriter, IDeleteRepoTempLogEventFactory logEventFactory)
        {
            DeleteReportNoThrow(() =>
            {
                if (File.Exists(fileName))
                {
                    File.Delete(fileName);
                }
            }, logWriter, logEventFactory);
        }

        public static void DeleteReportNoThrow(Action delete, IDataSetWriter<LogEventInfo> logWriter, IDeleteRepoTempLogEventFactory logEventFactory)
        {
            ActionHelper.ExecuteNoThrowAction(delete, ex => HandleDeleteRepositoryTemporaryDataError(ex, ex.Message, logWriter, logEventFactory));
        }

        public static void RemoveUnusedSnapshotChangesFiles(IEnumerable<string> files)
        {
            DeleteFiles(files);
        }

        public static void RemoveUnusedArchiveFiles(IEnumerable<string> files)
        {
            DeleteFiles(files);
        }

        public static void HandleDeleteRepositoryTemporaryDataError(Exception ex, string errorMessage, IDataSetWriter<LogEventInfo> logWriter, IDeleteRepoTempLogEventFactory logEventFactory)
        {
            Log.Error(errorMessage, ex);
            LogUtils.LogEvent(logWriter, logEventFactory.CannotDeleteTemporaryDataEvent(errorMessage));
        }

        private static void DeleteFiles(IEnumerable<string> files)
        {
            foreach (var file in files ?? new string[0])
            {
                ActionHelper.ExecuteNoThrowAction(() => File.Delete(file), ex => Log.Warn("Cannot delete " + file + ".", ex));
            }
        }
    }
}

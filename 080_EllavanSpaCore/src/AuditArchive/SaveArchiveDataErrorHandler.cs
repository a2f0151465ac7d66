/*
 * After a save to the audit archive fails, moves the unsaved activity records into a new temporary
 * file and adds that file to archive storage. It logs the failure and opens a temp writer named
 * for the current UTC time. Each data set reader is rewound to the first position in its position
 * log, and its remaining records are copied into the temp file. The file is then added to storage,
 * and each reader's end position is appended to its log. It returns the keys of the processed
 * readers; an IOException from storage empties that set and no positions are written. Any other
 * exception deletes the temp file and is rethrown.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Common.Core.Logging;
using Ellavan.Spa.Common.Core.Delegates;
using Ellavan.Spa.Common.Core.Reports;
using Ellavan.Spa.Common.Data;
using Ellavan.Spa.Common.Data.Audit;
using Ellavan.Spa.Core.Logging;

namespace Ellavan.Spa.Core.AuditArchive
{
    /// <summary>
    /// Instances keep no per-call state; everything OnSaveError needs beyond the three injected
    /// collaborators arrives through its arguments.
    /// </summary>
    internal class SaveArchiveDataErrorHandler : ISaveArchiveDataErrorHandler
    {
        /// <summary>
        /// Creates the temp file writer from a timestamp; OnSaveError passes DateTime.UtcNow.
        /// </summary>
        private readonly IContextCreationPolicy<IFileDataSetWriter<DatabaseChange>, DateTime> _databaseChangeWriterFactory;
        /// <summary>
        /// Fills a DatabaseChange through its ref argument and returns false when the current
        /// record could not be read, in which case nothing is appended.
        /// </summary>
        private readonly TryGetNextRecordStrategy<DatabaseChange> _tryGetNextRecordDelegate;
        private readonly IDataSetWriter<LogEventInfo> _logWriter;

        public SaveArchiveDataErrorHandler(
            IContextCreationPolicy<IFileDataSetWriter<DatabaseChange>, DateTime> databaseChangeWriterFactory,
            TryGetNextRecordStrategy<DatabaseChange> tryGetNextRecordDelegate,
            IDataSetWriter<LogEventInfo> logWriter)
        {
            this._databaseChangeWriterFactory = databaseChangeWriterFactory;
            this._tryGetNextRecordDelegate = tryGetNextRecordDelegate;
            this._logWriter = logWriter;
        }

        private static readonly global::Common.Logging.ILog Log = global::Common.Logging.LogManager.GetCurrentClassLogger();

        public HashSet<string> OnSaveError(
            IEnumerable<KeyValuePair<string, INavigableDataSetReader<DatabaseChange, long>>> dataSetReaders,
            ILogDataHolder<string, string> dataSetPositionLogProvider,
            Exception saveException,
            IFileStorage auditArchiveFileStorage)
        {
            this._logWriter.LogEvent(EventsHelper.CannotStoreEventsToAuditArchiveEvent(saveException.Message));

            Dictionary<string, long?> revertResult = new Dictionary<string, long?>();
            // Starts as null so the catch block can tell whether a temp file was named and may
            // need deleting.
            string tempArchiveDataFileName = null;
            try
            {
                IFileDataSetWriter<DatabaseChange> tempArchiveDataWriter =
                    this._databaseChangeWriterFactory.Create(DateTime.UtcNow);
                try
                {
                    tempArchiveDataFileName = tempArchiveDataWriter.GetFileName();

                    Log.InfoFormat(CultureInfo.InvariantCulture,
                        "Saving into temporary file '{0}'.", tempArchiveDataFileName);

                    foreach (KeyValuePair<string, INavigableDataSetReader<DatabaseChange, long>> dataSetReader in dataSetReaders)
                    {
                        try
                        {
                            // Rolling back to the logged position makes records read after the
                            // last recorded save get copied again instead of skipped.
                            long? revertPosition = GetDataSetReaderPositionFromLog(dataSetReader.Key, dataSetPositionLogProvider);

                            if (revertPosition.HasValue)
                            {
                                dataSetReader.Value.SetPosition(revertPosition.Value);
                                Log.TraceFormat(CultureInfo.InvariantCulture,
                                    "Roll back dataset reader for '{0}' to position '{1}'.", tempArchiveDataFileName,
                                    revertPosition.Value);
                            }
                            else
                            {
                                Log.TraceFormat(CultureInfo.InvariantCulture,
                                    "Position log for '{0}' does not exist.", tempArchiveDataFileName);
                            }

                            // Example: a reader rewound to 40 and read to its end at 100 stores
                            // 100; a reader already at its end stores null but its key is still
                            // returned.
                            bool hasRecords = CopyUnSavedItemsToDataSetWriter(dataSetReader.Value,
                                tempArchiveDataWriter);
                            
                            // A duplicate key throws ArgumentException here, which reaches the
                            // outer catch and deletes the temp file.
                            revertResult.Add(dataSetReader.Key,
                                hasRecords ? (long?) dataSetReader.Value.GetPosition() : null);
                        }
                        finally
                        {
                            dataSetReader.Value.Dispose();
                        }
                    }
                }
                finally
                {
                    // The writer is disposed before the file is handed to storage below, whether
                    // or not the loop threw.
                    tempArchiveDataWriter?.Dispose();
                }

                if (tempArchiveDataFileName != null)
                {
                    try
                    {
                        auditArchiveFileStorage.AddFile(tempArchiveDataFileName, true);
                    }
                    catch (IOException ex)
                    {
                        Log.Error("Failed to save data to Audit Archive. Files will be resaved again.", ex);
                        // Clearing the results makes the method return an empty set and write no
                        // positions, so the next attempt rolls back to the same logged positions.
                        revertResult.Clear();
                    }

                    // From here on, a failure in WritePositionLog no longer deletes the temp file.
                    tempArchiveDataFileName = null;

                    WritePositionLog(revertResult, dataSetPositionLogProvider);
                }

                return revertResult.Select(x => x.Key).ToHashSet();
            }
            catch (Exception ex)
            {
                Log.Error("Exception on handling save error.", ex);

                if (!string.IsNullOrEmpty(tempArchiveDataFileName))
                {
                    FileUtils.DeleteFile(tempArchiveDataFileName, true);
                }

                throw;
            }
        }

        /// <summary>
        /// Returns null when the log is missing or has no records; otherwise returns only its first
        /// record.
        /// </summary>
        private static long? GetDataSetReaderPositionFromLog(string activityRecordsFile,
            ILogDataHolder<string, string> dataSetPositionLogProvider)
        {
            INavigableDataSetAccessor<long, long> positionLog = dataSetPositionLogProvider.GetPositionLog(activityRecordsFile).DataSetAccessor;

            if (!positionLog.Exists)
            {
                return null;
            }

            if (positionLog.Exists)
            {
                using (INavigableDataSetReader<long, long> positionLogReader = positionLog.OpenNavigableReader())
                { 
                    if (!positionLogReader.IsEof())
                    {
                        return positionLogReader.GetNextRecord();
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Entries whose value is null are skipped; for each remaining entry the log is opened or
        /// created, one record is appended and the log is disposed.
        /// </summary>
        private static void WritePositionLog(
            IEnumerable<KeyValuePair<string, long?>> result,
            ILogDataHolder<string, string> dataSetPositionLogProvider)
        {
            foreach (KeyValuePair<string, long?> pair in result)
            {
                if (!pair.Value.HasValue)
                {
                    continue;
                }

                INavigableDataSet<long, long> dataSet = dataSetPositionLogProvider.GetPositionLog(pair.Key).DataSetAccessor.OpenOrCreateNavigable();

                using (dataSet)
                {
                    dataSet.AppendRecord(pair.Value.Value);
                }
            }
        }

        /// <summary>
        /// Returns true when the reader was not at its end on entry, even if none of its records
        /// could be read.
        /// </summary>
        private bool CopyUnSavedItemsToDataSetWriter(
            IDataSetReader<DatabaseChange> reader,
            IDataSetWriter<DatabaseChange> tempArchiveDataWriter)
        {
            bool hasRecords = false;
            while (!reader.IsEof())
            {

                DatabaseChange databaseChange = null;
                if (this._tryGetNextRecordDelegate(reader, ref databaseChange))
                {
                    tempArchiveDataWriter.AppendRecord(databaseChange);
                }

                // Avoid cases when we have record but can't read it.
                // We don't want to cancel the whole set of collected activity records.
                hasRecords = true;
            }

            return hasRecords;
        }
    }

}

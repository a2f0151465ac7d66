using System;
using System.Collections.Generic;
using Ellavan.Spa.Common.Core.Logging;
using Ellavan.Spa.Common.Data;

namespace Ellavan.Spa.Common.Core.AuditArchive
{
    /// <summary>
    /// Copies data sets into the archive from the position each one's position log last holds,
    /// appends the position reached to the log and names the data set in processedKeys. A data set
    /// that fails is logged and left for the next run.
    /// </summary>
    public class WriterWrapper<T>
    {
        private static readonly global::Common.Logging.ILog Log = global::Common.Logging.LogManager.GetLogger(typeof(WriterWrapper<T>));

        private readonly IAuditArchiveBulkDataCopier<T> copier;
        private readonly IDataSetWriter<LogEventInfo> logWriter;
        private readonly ILogEventFactory logEventFactory;
        private readonly CancellationToken cancellationToken;

        public WriterWrapper(IAuditArchiveBulkDataCopier<T> copier, IDataSetWriter<LogEventInfo> logWriter, ILogEventFactory logEventFactory, CancellationToken cancellationToken)
        {
            if (copier == null) throw new ArgumentNullException("copier");
            this.copier = copier;
            this.logWriter = logWriter;
            this.logEventFactory = logEventFactory;
            this.cancellationToken = cancellationToken;
        }

        public void Save(IEnumerable<KeyValuePair<string, INavigableDataSetReader<T, long>>> dataSets, ILogDataHolder<string, string> positionLogHolder, ICollection<string> processedKeys)
        {
            copier.StartOperations();
            try
            {
                foreach (var dataSet in dataSets)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    using (var reader = dataSet.Value)
                    {
                        var positionLog = positionLogHolder.GetPositionLog(dataSet.Key).DataSetAccessor;
                        try
                        {
                            long position;
                            if (TryGetLastPosition(positionLog, out position))
                            {
                                reader.SetPosition(position);
                            }
                            copier.Copy(reader, cancellationToken);
                            using (var writer = positionLog.Exists ? positionLog.OpenWriter() : positionLog.Create())
                            {
                                writer.AppendRecord(reader.GetPosition());
                                writer.Flush();
                            }
                            processedKeys.Add(dataSet.Key);
                        }
                        catch (OperationCanceledException)
                        {
                            throw;
                        }
                        catch (Exception ex)
                        {
                            Log.Error("Cannot copy data set " + dataSet.Key + " into the audit archive.", ex);
                            if (logEventFactory != null)
                            {
                                LogUtils.LogEvent(logWriter, logEventFactory.GetLoadRecordError(ex.Message));
                            }
                        }
                    }
                }
            }
            finally
            {
                copier.EndOperations();
            }
        }

        private static bool TryGetLastPosition(IDataSetAccessor<long> positionLog, out long position)
        {
            position = 0;
            if (!positionLog.Exists)
            {
                return false;
            }
            bool found = false;
            using (var reader = positionLog.OpenReader())
            {
                while (!reader.IsEof())
                {
                    position = reader.GetNextRecord();
                    found = true;
                }
            }
            return found;
        }
    }
}

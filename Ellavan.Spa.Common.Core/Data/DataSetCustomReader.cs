using System;
using System.Collections.Generic;
using Ellavan.Spa.Common.Core.Logging;
using Ellavan.Spa.Common.Data;
using Ellavan.Spa.Common.Core.Delegates;

namespace Ellavan.Spa.Common.Core.Delegates
{
    /// <summary>
    /// Reads the next record into <paramref name="record"/>; false where the record cannot be read
    /// (the reader has moved past it).
    /// </summary>
    public delegate bool TryGetNextRecordStrategy<T>(IDataSetReader<T> reader, ref T record);
}

namespace Ellavan.Spa.Common.Core
{
    /// <summary>
    /// How the records of several data sets are read.
    /// </summary>
    public interface IDataSetAccessorReadStrategy
    {
        IEnumerable<T> GetRecords<T>(IEnumerable<IDataSetAccessor<T>> dataSets, IDataSetWriter<LogEventInfo> logWriter);
    }

    /// <summary>
    /// Reads data sets skipping what cannot be read: a data set that does not open and a record
    /// that does not load are logged through the log writer and passed over.
    /// </summary>
    public class DataSetCustomReader : IDataSetAccessorReadStrategy
    {
        private static readonly global::Common.Logging.ILog Log = global::Common.Logging.LogManager.GetLogger(typeof(DataSetCustomReader));

        private readonly IDataSetReaderLogEventFactory logEventFactory;

        public DataSetCustomReader(IDataSetReaderLogEventFactory logEventFactory)
        {
            if (logEventFactory == null) throw new ArgumentNullException("logEventFactory");
            this.logEventFactory = logEventFactory;
        }

        public IEnumerable<T> GetRecords<T>(IEnumerable<IDataSetAccessor<T>> dataSets, IDataSetWriter<LogEventInfo> logWriter)
        {
            if (dataSets == null) throw new ArgumentNullException("dataSets");
            var tryGetNext = TryGetNextRecordDelegate<T>(logWriter);
            foreach (var dataSet in dataSets)
            {
                IDataSetReader<T> reader = TryOpen(() => dataSet.OpenReader(), logWriter);
                if (reader == null)
                {
                    continue;
                }
                using (reader)
                {
                    while (!reader.IsEof())
                    {
                        T record = default(T);
                        if (tryGetNext(reader, ref record))
                        {
                            yield return record;
                        }
                    }
                }
            }
        }

        public INavigableDataSetReader<T, TPosition> TryOpenNavigableReader<T, TPosition>(INavigableDataSetAccessor<T, TPosition> accessor, IDataSetWriter<LogEventInfo> logWriter)
        {
            if (accessor == null) throw new ArgumentNullException("accessor");
            return TryOpen(accessor.OpenNavigableReader, logWriter);
        }

        public TryGetNextRecordStrategy<T> TryGetNextRecordDelegate<T>(IDataSetWriter<LogEventInfo> logWriter)
        {
            return (IDataSetReader<T> reader, ref T record) =>
            {
                try
                {
                    record = reader.GetNextRecord();
                    return true;
                }
                catch (Exception ex)
                {
                    Log.Warn("Cannot load data set record.", ex);
                    LogUtils.LogEvent(logWriter, logEventFactory.GetLoadRecordError(ex.Message));
                    return false;
                }
            };
        }

        private TReader TryOpen<TReader>(Func<TReader> open, IDataSetWriter<LogEventInfo> logWriter) where TReader : class
        {
            try
            {
                return open();
            }
            catch (Exception ex)
            {
                Log.Warn("Cannot open data set reader.", ex);
                LogUtils.LogEvent(logWriter, logEventFactory.GetOpenReaderError(ex.Message));
                return null;
            }
        }
    }
}

using System;
using Ellavan.AuditCore;
using Ellavan.Spa.Common.Core.Delegates;
using Ellavan.Spa.Common.Data;

namespace Ellavan.Spa.Common.Core.AuditArchive
{
    /// <summary>
    /// Copies the records of a data set into the audit archive.
    /// </summary>
    public interface IAuditArchiveBulkDataCopier<T>
    {
        int BulkNodeCount { get; set; }

        void StartOperations();

        void EndOperations();

        void Copy(IDataSetReader<T> reader, CancellationToken cancellationToken);
    }

    /// <summary>
    /// Reads records and has a callback put each one into a bulk container node; a container is
    /// written to the archive whenever it holds BulkNodeCount records, and once more at the end.
    /// </summary>
    public class AuditArchiveBulkDataCopier<T>
    {
        /// <summary>
        /// Adds the record's nodes to the container and returns how many records it added.
        /// </summary>
        public delegate int CopyDelegate<TRecord>(IACNode targetNode, TRecord record, CancellationToken cancellationToken);

        private readonly IAuditArchiveGenericWriter writer;
        private readonly TryGetNextRecordStrategy<T> readStrategy;

        public AuditArchiveBulkDataCopier(IAuditArchiveGenericWriter writer, TryGetNextRecordStrategy<T> readStrategy)
        {
            if (writer == null) throw new ArgumentNullException("writer");
            if (readStrategy == null) throw new ArgumentNullException("readStrategy");
            this.writer = writer;
            this.readStrategy = readStrategy;
            BulkNodeCount = 100;
        }

        public int BulkNodeCount { get; set; }

        public void Copy(IDataSetReader<T> reader, CopyDelegate<T> copy, CancellationToken cancellationToken)
        {
            if (reader == null) throw new ArgumentNullException("reader");
            if (copy == null) throw new ArgumentNullException("copy");
            IACNode container = null;
            int count = 0;
            try
            {
                while (!reader.IsEof())
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    T record = default(T);
                    if (!readStrategy(reader, ref record))
                    {
                        continue;
                    }
                    if (container == null)
                    {
                        container = writer.MakeRecordsBulkContainer();
                    }
                    count += copy(container, record, cancellationToken);
                    if (count >= Math.Max(1, BulkNodeCount))
                    {
                        writer.PutRecordsBulk(container);
                        container.Dispose();
                        container = null;
                        count = 0;
                    }
                }
                if (container != null && count > 0)
                {
                    writer.PutRecordsBulk(container);
                }
            }
            finally
            {
                if (container != null)
                {
                    container.Dispose();
                }
            }
        }
    }
}

using System.Collections.Generic;
using System.Linq;
using Ellavan.AuditCore;
using Ellavan.Common.AuditCore.AuditArchive.Storages;
using Ellavan.SQLA.Helper.CS.ChangeProcessing.Interfaces;

namespace Ellavan.SQLA.Helper.CS.ChangeProcessing
{
    /// <summary>
    /// Keeps a notifier's activity records in node files of its temp folder, one file per batch, so
    /// that none is lost before the archive has them; processing patches each file's records and
    /// writes them to the audit archive, then deletes the file.
    /// </summary>
    public sealed class ChangeProcessor : IChangeProcessor
    {
        private readonly IStorageManager<IACNode> storages;
        private readonly int batchSize;
        private readonly INodePatcher patcher;
        private readonly Ellavan.Spa.Common.CancellationToken cancellation;
        private readonly List<IACNode> buffer = new List<IACNode>();

        public ChangeProcessor(string tempPath, string managedObjectGuid, IErrorHandler errorHandler, int batchSize, string processorId,
            INodePatcher patcher, Ellavan.Spa.Common.CancellationToken cancellation)
        {
            storages = new NodeFileStorageManager(tempPath, processorId + managedObjectGuid, errorHandler, ".nodes");
            this.batchSize = batchSize > 0 ? batchSize : 1;
            this.patcher = patcher;
            this.cancellation = cancellation;
        }

        public void AddActivityRecord(IACNode activityRecord)
        {
            buffer.Add(activityRecord.CloneNode(true));
            if (buffer.Count >= batchSize)
                FlushBuffers();
        }

        public void FlushBuffers()
        {
            if (buffer.Count == 0)
                return;
            using (var storage = storages.CreateStorage())
            {
                storage.AddItems(buffer);
                storage.UpdateFile();
            }
            foreach (var node in buffer)
                node.Dispose();
            buffer.Clear();
        }

        public void ProcessActivityRecords(IAuditArchiveGenericWriter auditArchiveWriter)
        {
            FlushBuffers();
            foreach (var storage in storages.GetOldStorage().Concat(storages.GetNewStorage()).ToList())
            {
                cancellation.ThrowIfCancellationRequested();
                var records = storage.GetItems().ToList();
                patcher?.Patch(records);
                foreach (var record in records)
                {
                    auditArchiveWriter.PutOneRecord(record);
                    record.Dispose();
                }
                storage.DeleteFile();
                storage.Dispose();
            }
        }
    }
}

/*
 * Writes each non-empty batch of changed nodes into a new buffer storage, through a
 * NodeBufferStorage obtained from MailProviderFactory.Create. Null or empty batches are skipped,
 * so no empty storage is created for them.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ellavan.AuditCore;
using Ellavan.Common.AuditCore.AuditArchive.Storages;


internal sealed class BufferingChangeHandler : IChangeBatchSink
{
    private readonly NodeBufferStorage _changeStorageManager;

    public BufferingChangeHandler(string bufferFolder, string bufferFileName, System.Threading.CancellationToken cancellationToken)
    {
        _changeStorageManager = MailProviderFactory.Create(bufferFolder, bufferFileName, cancellationToken);
    }

    public void SaveChanges(IEnumerable<IACNode> changes)
    {
        if (changes == null || !changes.Any())
        {
            return;
        }

        _changeStorageManager.StoreNodes(changes);
    }
}

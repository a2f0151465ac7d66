/*
 * Reads buffered changed nodes back through NodeBufferStorage. GetChanges returns the lazy
 * sequence, and Dispose deletes every old and new buffer, so Dispose belongs after the sequence
 * has been fully read.
 */
using System;
using System.Collections.Generic;
using Ellavan.AuditCore;
using Ellavan.Vma.ChangeProcessing;

internal sealed class NodeChangesProvider : IAcNodeChangesProvider, IDisposable
{
    private readonly NodeBufferStorage _changeStorageManager;

    public NodeChangesProvider(string bufferFolder, string bufferFileName, System.Threading.CancellationToken cancellationToken)
    {
        _changeStorageManager = MailProviderFactory.Create(bufferFolder, bufferFileName, cancellationToken);
    }

    public IEnumerable<IACNode> GetChanges()
    {
        var result = _changeStorageManager.EnumerateNodes();
        return result;
    }

    public void Dispose()
    {
        _changeStorageManager.DeleteBuffers();
    }
}

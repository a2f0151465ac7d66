/*
 * Manages the on-disk buffer of changed nodes for one folder and file name, opening a
 * NodeFileStorageManager for each operation and disposing it afterwards. StoreNodes writes a batch
 * into a newly created storage. EnumerateNodes lazily reads new storages and then old ones, and
 * DeleteBuffers removes the files of both kinds. Every call passes the same unused-storage name,
 * made of the prefix unused_ and the postfix, and every loop checks the shared cancellation token.
 */
using System;
using System.Collections.Generic;
using Ellavan.AuditCore;
using Ellavan.Common.AuditCore.AuditArchive;
using Ellavan.Common.AuditCore.AuditArchive.Storages;
using Ellavan.Vma.ChangeProcessing;

internal sealed class NodeBufferStorage
{
    private readonly string _bufferFolder;
    private readonly string _bufferFileName;
    private readonly string _storageNotUsedPostfix;
    private readonly System.Threading.CancellationToken _cancellationToken;

    /// <summary>
    /// All three strings must be non-empty; a null or empty value throws ArgumentException before
    /// any field is set.
    /// </summary>
    public NodeBufferStorage(string bufferFolder, string bufferFileName, string storageNotUsedPostfix, System.Threading.CancellationToken cancellationToken)
    {
        if (string.IsNullOrEmpty(bufferFolder))
        {
            throw new ArgumentException("BufferFolder cannot be null or empty");
        }

        if (string.IsNullOrEmpty(bufferFileName))
        {
            throw new ArgumentException("BufferFileName cannot be null or empty");
        }

        if (string.IsNullOrEmpty(storageNotUsedPostfix))
        {
            throw new ArgumentException("StorageNotUsedPostfix cannot be null or empty");
        }

        _bufferFolder = bufferFolder;
        _bufferFileName = bufferFileName;
        _storageNotUsedPostfix = storageNotUsedPostfix;
        _cancellationToken = cancellationToken;
    }

    /// <summary>
    /// Runs as an iterator, so no manager is opened until enumeration starts, and the manager stays
    /// open until the sequence ends or its enumerator is disposed. Each storage is disposed after
    /// its last item has been yielded.
    /// </summary>
    public IEnumerable<IACNode> EnumerateNodes()
    {
        using (var manager = new NodeFileStorageManager(_bufferFolder, _bufferFileName, new BufferErrorHandler(), "unused_" + _storageNotUsedPostfix, true))
        {
            foreach (var storage in manager.GetNewStorage())
            {
                foreach (var item in storage.GetItems())
                {
                    _cancellationToken.ThrowIfCancellationRequested();
                    yield return item;
                }

                storage.Dispose();
            }

            foreach (var storage in manager.GetOldStorage())
            {
                foreach (var item in storage.GetItems())
                {
                    _cancellationToken.ThrowIfCancellationRequested();
                    yield return item;
                }

                storage.Dispose();
            }
        }
    }

    /// <summary>
    /// Cancellation is checked before each item; if it fires, leaving the using blocks still
    /// disposes the new storage and the manager.
    /// </summary>
    public void StoreNodes(IEnumerable<IACNode> changes)
    {
        using (var manager = new NodeFileStorageManager(_bufferFolder, _bufferFileName, new BufferErrorHandler(), "unused_" + _storageNotUsedPostfix))
        {
            var newStorage = manager.CreateStorage();

            using (newStorage)
            {
                foreach (var item in changes)
                {
                    _cancellationToken.ThrowIfCancellationRequested();
                    newStorage.AddItem(item);
                }
            }
        }
    }

    public void DeleteBuffers()
    {
        var storages = new List<IDataStorage<IACNode>>();

        using (var manager = new NodeFileStorageManager(_bufferFolder, _bufferFileName, new BufferErrorHandler(), "unused_" + _storageNotUsedPostfix))
        {
            foreach (var storage in manager.GetOldStorage())
            {
                _cancellationToken.ThrowIfCancellationRequested();
                storages.Add(storage);
            }

            foreach (var storage in manager.GetNewStorage())
            {
                _cancellationToken.ThrowIfCancellationRequested();
                storages.Add(storage);
            }
        }

        // Deletion runs only after the manager block has closed; a cancellation partway through
        // leaves the remaining buffer files in place.
        foreach (var storage in storages)
        {
            _cancellationToken.ThrowIfCancellationRequested();
            storage.DeleteFile();
            storage.Dispose();
        }
    }
}

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Ellavan.AuditCore;
using Ellavan.Common.AuditCore.AuditArchive.Storages;
using Ellavan.SQLA.Common.ErrorReporting;
using Ellavan.SQLA.Library.Properties;
using Ellavan.SQLA.Library.ServerSessions.Version2;

/// <summary>
/// Auxiliary class for managing a temporary storages of the audit data collected from an agentless managed object.
/// </summary>
internal sealed class AuditNodeBuffer : IDisposable
{
    /// <summary>
    /// Initializes a new instance of the <see cref="AuditNodeBuffer" /> class.
    /// </summary>
    /// <param name="taskInfo">
    /// Current task information.
    /// </param>
    /// <param name="eventWriter">
    /// The event writer.
    /// </param>
    public AuditNodeBuffer(TaskInfo taskInfo, EventWriter eventWriter)
    {
        this._taskDataInfo = taskInfo;
        this._errorReporter = eventWriter;
    }

    /// <summary>
    /// <see cref="EventWriter" /> instance to report service errors.
    /// </summary>
    private readonly EventWriter _errorReporter;

    /// <summary>
    /// Current task information.
    /// </summary>
    private readonly TaskInfo _taskDataInfo;

    #region Queued events data

    /// <summary>
    /// Identifiers of processed log images.
    /// </summary>
    private readonly HashSet<string> _processedLogImages = new HashSet<string>();

    /// <summary>
    /// Synchronizes access to <see cref="_processedLogImages" />.
    /// </summary>
    private readonly object _processedLogImagesSynchObj = new object();

    /// <summary>
    /// Indicates whether the instance of this class is disposed or not.
    /// </summary>
    private bool _disposed = false;

    #endregion

    #region Storage

    /// <summary>
    /// A node storage manager.
    /// </summary>
    private IStorageManager<IACNode> _nodesStorageManager;

    /// <summary>
    /// A node storage being filled.
    /// </summary>
    private IDataStorage<IACNode> _curNodesStorage;

    /// <summary>
    /// Enumerates data storages.
    /// </summary>
    private List<IDataStorage<IACNode>> _dataStorages;

    #endregion

    #region Processed log images

    /// <summary>
    /// Adds new log image names that are being processed.
    /// </summary>
    /// <param name="processedLogImageNames">
    ///     A collection of the log image names that are being processed.
    /// </param>
    public void AddAllKeys(IEnumerable<string> processedLogImageNames)
    {
        try
        {
            // The manager is recreated on each call, so keys are only tracked after a storage
            // manager exists; EnumerateNodes later reads storages through this same field.
            _nodesStorageManager = CreateNodesStorageManager();
            foreach (var uProcessedLogImageName in processedLogImageNames)
            {
                AddKey(uProcessedLogImageName);
            }
        }
        catch (Exception ex)
        {
            // Any failure, including a null or empty name rejected by AddKey, turns off further
            // buffering through _allowRead instead of propagating to the caller.
            ProcessStorageError(ex);
        }
    }

    #endregion

    #region IDispose implementation

    /// <summary>
    /// Releases all resources used by this object.
    /// </summary>
    public void Dispose()
    {
        if (this._disposed)
        {
            return;
        }

        // _disposed is never set here, so a second call disposes the storage and manager again and
        // the later ObjectDisposedException checks never fire.
        this._curNodesStorage?.Dispose();
        this._nodesStorageManager?.Dispose();
    }

    #endregion

    #region Auxiliary methods

    /// <summary>
    /// Removes a log image from the list of the images being processed and flushes queued nodes when no image remains.
    /// </summary>
    /// <param name="processedLogImageName">The name of a log image that has been processed.</param>
    public void ReleaseKey(string processedLogImageName)
    {
        if (string.IsNullOrEmpty(processedLogImageName))
        {
            throw new ArgumentNullException(nameof(processedLogImageName));
        }

        if (this._disposed)
        {
            throw new ObjectDisposedException(nameof(AuditNodeBuffer));
        }

        // Releasing an unknown name is not an error; the flush below still runs if no image
        // remains.
        var needTerminateReadingBuffers = false;
        lock (_processedLogImagesSynchObj)
        {
            needTerminateReadingBuffers = this._processedLogImages.Contains(processedLogImageName);
            if (needTerminateReadingBuffers)
            {
                _processedLogImages.Remove(processedLogImageName);
                Trace.TraceInformation(@"Node for log image has been sent: " + processedLogImageName);
            }
        }

        // The image set is checked outside _synchRR, so another thread may add a key before the
        // flush; nodes queued for that key are then written early, which only splits them across
        // files.
        if (this.AreAllNodesRead())
        {
            lock (_synchRR)
            {
                // After a storage error queued nodes are left in memory and nothing is written.
                if (!_allowRead)
                {
                    return;
                }

                // Flushes the partial batch (fewer than MaxLogImagesCountInBuffer nodes) once the
                // last image is released, so no tail nodes stay in memory.
                if (CollectionHelper.HasListItems(_listNodes))
                {
                    WriteNodesToFile();
                }
            }

            Trace.TraceInformation(@"Queued nodes have been written to buffer");
        }
    }

    /// <summary>
    /// Adds specified nodes to the list of queued nodes.
    /// </summary>
    /// <param name="nodes">
    /// Nodes to add.
    /// </param>
    public void AddNodes(IEnumerable<IACNode> nodes)
    {
        foreach (var node in nodes)
        {
            AddNode(node);
        }
    }

    /// <summary>
    /// Process a node image.
    /// </summary>
    /// <param name="node">
    /// A node.
    /// </param>
    /// <exception cref="ObjectDisposedException">
    /// If object is disposed.
    /// </exception>
    /// <exception cref="InvalidOperationException">
    /// If no log image is being processed.
    /// </exception>
    public void AddNode(IACNode node)
    {
        if (this._disposed)
        {
            throw new ObjectDisposedException(nameof(AuditNodeBuffer));
        }

        // Nodes are accepted only between AddAllKeys and the last ReleaseKey; afterwards the
        // caller gets an exception rather than a silent drop.
        if (this.AreAllNodesRead())
        {
            throw new InvalidOperationException(@"Node adding is not possible. No log image is being processed.");
        }

        lock (_synchRR)
        {
            // Silently drops the node once a storage error has occurred, so callers keep working
            // while data is lost for this task.
            if (!_allowRead)
            {
                // node writing is forbidden...
                return;
            }

            _listNodes.Add(node);

            // With 10000 as the limit, the 10000th added node triggers a file write and clears the
            // list, so memory holds at most 10000 nodes.
            if (_listNodes.Count >= MaxLogImagesCountInBuffer)
            {
                // saving nodes to a file
                WriteNodesToFile();
            }
        }
    }

    #region Queued nodes

    /// <summary>
    /// An overall queued nodes.
    /// </summary>
    private readonly List<IACNode> _listNodes = new List<IACNode>(MaxLogImagesCountInBuffer);

    #endregion

    #region Standalone File storage

    /// <summary>
    /// Synchronizes access to data saved in file storage.
    /// </summary>
    private readonly object _synchRR = new object();

    /// <summary>
    /// Maximum number of the nodes being saved in the buffer file. To avoid uncontrolled memory consumption. 
    /// </summary>
    private const int MaxLogImagesCountInBuffer = 10000;

    /// <summary>
    /// Indicates whether node writing to buffer is allowed.
    /// </summary>
    private volatile bool _allowRead = true;

    #endregion

    #region Storage

    /// <summary>
    /// Enumerates nodes of the audit events collected from agentless managed object.
    /// </summary>
    /// <exception cref="ObjectDisposedException">
    /// If object is disposed.
    /// </exception>
    /// <exception cref="InvalidOperationException">
    /// If reporting is in progress.
    /// </exception>
    public IEnumerable<IACNode> EnumerateNodes()
    {
        if (this._disposed)
        {
            throw new ObjectDisposedException(nameof(AuditNodeBuffer));
        }
        // Enumeration is allowed only when no image is being processed, so it never reads a file
        // that is still being filled.
        if (!this.AreAllNodesRead())
        {
            throw new InvalidOperationException(@"Node enumeration is already in progress");
        }

        if (!this._allowRead)
        {
            throw new InvalidOperationException(@"Node enumeration is not possible. Object is in incorrect state.");
        }

        // The storage list is cached on first use, so files created after the first enumeration
        // are not seen by later ones.
        foreach (var nodesStorage in this.BuildDataStorageList())
        {
            foreach (var node in nodesStorage.GetItems())
            {
                yield return node;
            }

            // A file is deleted only after all of its nodes were yielded; if the caller stops
            // early, the current file and the rest remain and are replayed next time.
            nodesStorage.DeleteFile();
        }
    }

    /// <summary>
    /// Removes all existing data storages.
    /// </summary>
    public void PurgeStorages()
    {
        try
        {
            // Failures here are only traced; unlike AddAllKeys they do not disable buffering.
            _nodesStorageManager = CreateNodesStorageManager();

            foreach (var file in _nodesStorageManager.GetOldStorage())
            {
                _nodesStorageManager.RemoveOldStorage(file);
            }

            foreach (var uDataStorage in _nodesStorageManager.GetNewStorage())
            {
                _nodesStorageManager.RemoveNewStorage(uDataStorage);
            }
        }
        catch (Exception ex)
        {
            Trace.TraceWarning(string.Format(@"Internal error while purging storages. {0}", ex));
        }
    }

    #endregion

    #endregion

    /// <summary>
    /// Adds a log image name to the list of the images being processed.
    /// </summary>
    /// <param name="processedLogImageName">The name of a log image being processed.</param>
    private void AddKey(string processedLogImageName)
    {
        if (string.IsNullOrEmpty(processedLogImageName))
        {
            throw new ArgumentNullException(nameof(processedLogImageName));
        }

        lock (_processedLogImagesSynchObj)
        {
            if (!this._processedLogImages.Contains(processedLogImageName))
            {
                this._processedLogImages.Add(processedLogImageName);
                Trace.TraceInformation(@"Log image has been added for processing: " + processedLogImageName);
            }
        }
    }

    /// <summary>
    /// Build nodes storage manager for the specified task. 
    /// </summary>
    /// <returns>Storage manager built.</returns>
    private IStorageManager<IACNode> CreateNodesStorageManager()
    {
        // Files live under a fixed "ACLE" subfolder and are named per managed object, so tasks for
        // different objects do not share buffer files.
        var worklogPath = Path.Combine(this._taskDataInfo.GetBuffersPath(), "ACLE");
        var signature = @"Task_" + this._taskDataInfo.ManagedObjectGuid;
        var fileExt = @".buf";
        var storageManager = new NodeFileStorageManager(worklogPath, signature, new StorageErrorReporter(this._errorReporter), fileExt);
        return storageManager;
    }

    /// <summary>
    /// Builds a list of data storages in proper order. 
    /// </summary>
    /// <returns>Prepared list of the storages to enumerate.</returns>
    private IEnumerable<IDataStorage<IACNode>> BuildDataStorageList()
    {
        if (this._dataStorages == null)
        {
            this._dataStorages = new List<IDataStorage<IACNode>>();
            // New storages are listed before old ones; this order decides the replay order of
            // nodes.
            this._dataStorages.AddRange(this._nodesStorageManager.GetNewStorage().ToList());
            this._dataStorages.AddRange(this._nodesStorageManager.GetOldStorage().ToList());
        }

        return this._dataStorages;
    }

    /// <summary>
    /// Checks whether no log image is being processed.
    /// </summary>
    /// <returns>
    /// True, if no log image is being processed.
    /// False, if there is any.
    /// </returns>
    private bool AreAllNodesRead()
    {
        lock (_processedLogImagesSynchObj)
        {
            return !this._processedLogImages.Any();
        }
    }

    /// <summary>
    /// Process a specified error.
    /// </summary>
    /// <param name="ex">
    /// A specified exception to process.
    /// </param>
    private void ProcessStorageError(Exception ex)
    {
        Trace.TraceWarning(string.Format(@"Internal storage error. {0}", ex));
        this._errorReporter.WriteWarningEvent(EventLogResources.ACCESS_MAIL_STORAGE_ERROR, ex);
        // Once false, this flag is never reset in this class, so buffering stays off for the life
        // of the instance.
        this._allowRead = false;
    }

    #region Enumeration

    /// <summary>
    /// Writes queued nodes data to buffer file.
    /// </summary>
    private void WriteNodesToFile()
    {
        try
        {
            // Each flush creates a new storage file; only the last one is kept in _curNodesStorage
            // for Dispose.
            this._curNodesStorage = this._nodesStorageManager.CreateStorage();
            this._curNodesStorage.AddItems(this._listNodes);
        }
        catch (Exception ex)
        {
            this.ProcessStorageError(ex);

            // A partly written file is removed so a later enumeration does not replay an
            // incomplete batch.
            this._curNodesStorage?.DeleteFile();
        }
        finally
        {
            // Nodes are disposed and cleared whether or not the write succeeded, so a failed batch
            // is lost rather than retried.
            foreach (var uNode in this._listNodes)
            {
                uNode.Dispose();
            }

            this._listNodes.Clear();
        }
    }

    #endregion
}

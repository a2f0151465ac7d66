/*
 * Turns activity records raised by event collectors into audit nodes, buffers them in memory,
 * spills them to file storages, and later reads those storages back and writes them in bulk to the
 * audit archive. Init subscribes to each notifier's collector and creates the file storage
 * manager. StartProcessing then queues storages left from earlier runs and blocks in a one-second
 * polling loop. Event handlers fill the node buffer and push finished storages onto a stack
 * guarded by _sync. The loop pops and processes those storages until no collector remains and the
 * stack is empty, or until cancellation is signalled.
 */
using CancellationToken = Ellavan.Spa.Common.CancellationToken;
using System;
using System.IO;
using System.Linq;
using System.Diagnostics;
using System.Collections.Generic;
using Ellavan.Common;
using Ellavan.AuditCore;
using Ellavan.Common.AuditCore.AuditArchive;
using Ellavan.Common.AuditCore.AuditArchive.Interfaces;
using Ellavan.Common.AuditCore.AuditArchive.Storages;

using Ellavan.SQLA.Library.Monitoring;
using Ellavan.SQLA.Library.ServerSessions;
using Ellavan.SQLA.Library.ServerSessions.Version2;

using Ellavan.SQLA.Common;
using Ellavan.SQLA.Common.ErrorReporting;
using Ellavan.SQLA.Helper.CS.ChangeProcessing;
using Ellavan.SQLA.Helper.CS.ChangeProcessing.Common;
using Ellavan.SQLA.Helper.CS.ChangeProcessing.Interfaces;
using Ellavan.SQLA.Helper.CS.Helpers;
using Ellavan.SQLA.Common.Helpers;

using Ellavan.SQLA.EventsLibrary.Common;

internal sealed class EventChangeProcessor : IEventChangeProcessor
{
    private readonly EventWriter _eventWriter;
    private readonly TaskInfo _task;
    private readonly object _sync = new object();
    /// <summary>
    /// Storages waiting to be read back into the archive, guarded by _sync; popping is last-in
    /// first-out, so the newest storage is processed first.
    /// </summary>
    private readonly Stack<StorageEntry> _workList = new Stack<StorageEntry>();
    private IStorageManager<IACNode> _nodeStorage;
    /// <summary>
    /// Storage that receives flushed buffers; it is created lazily on the first flush and replaced
    /// each time the event count reaches a multiple of _storageTreshold.
    /// </summary>
    private IDataStorage<IACNode> _defaultNodeDataStorage;
    private readonly int _storageTreshold;
    private IAuditArchiveGenericWriter _auditArchiveWriter;
    private readonly AuditNodeBuffer _auditNodeBuffer;

    /// <summary>
    /// Collectors still collecting, keyed by notifier id and guarded by _eventLock; an empty map
    /// tells the processing loop that collection has ended.
    /// </summary>
    private readonly Dictionary<string, IEventCollector> _eventList = new Dictionary<string, IEventCollector>();
    /// <summary>
    /// Position savers by notifier id; entries are never removed, so positions can still be saved
    /// after a collector completes.
    /// </summary>
    private readonly Dictionary<string, IPositionSaver> _positionSavers = new Dictionary<string, IPositionSaver>();
    private readonly Object _eventLock = new object();
    /// <summary>
    /// Patchers applied to every batch before it is written to the archive; only the constructor
    /// registers one, so this holds at most one.
    /// </summary>
    private readonly List<INodePatcher> _patchers = new List<INodePatcher>();

    /// <summary>
    /// Counts accepted events and drives both the buffer flush and the storage switch by modulus; a
    /// zero buffer length or threshold makes the modulus throw, which the event handler catches and
    /// logs.
    /// </summary>
    private int _totalEventCounter = 0;

    private readonly List<KeyValuePair<string, IACNode>> _nodeBuffer;
    private readonly int _nodeBufferLength;
    readonly IMeter _registerActivityRecordsMeter;
    readonly CancellationToken _cancellation;

    /// <summary>
    /// Reads the flush size and storage threshold from the task config; a null patcher is simply
    /// not registered, so batches then go unpatched.
    /// </summary>
    public EventChangeProcessor(TaskInfo task, EventWriter eventWriter, AuditNodeBuffer auditNodeBuffer, INodePatcher patcher, CancellationToken cancellation)
    {
        _eventWriter = eventWriter;
        _task = task;
        _nodeBufferLength = task.EventProcessingConfig.NodesBufferLength;
        _nodeBuffer = new List<KeyValuePair<string, IACNode>>(_nodeBufferLength);
        _storageTreshold = task.EventProcessingConfig.StorageThreshold;
        _auditNodeBuffer = auditNodeBuffer;
        _cancellation = cancellation;
        _registerActivityRecordsMeter = new RuntimeMeter(EventProcessorSrings.RegisterActivityRecordsCounterCategoryName);

        RegisterPatcher(task.ManagedObjectGuid, patcher);
    }
    void RegisterPatcher(string key, INodePatcher value)
    {
        bool registerPatcher = value != null;
        if (registerPatcher)
            _patchers.Add(value);
    }

    /// <summary>
    /// Must run before StartProcessing because it creates _nodeStorage. A repeated notifier id
    /// makes Dictionary.Add throw; the error is traced, reported and rethrown, with the earlier
    /// notifiers already subscribed.
    /// </summary>
    public void Init(IEnumerable<IEventNotifier> eventNotifieres)
    {
        try
        {
            Trace.TraceInformation(EventProcessorSrings.InitStarted);
            lock (_eventLock)
            {
                foreach (IEventNotifier notifier in eventNotifieres)
                {
                    IEventCollector collector = notifier.GetEventCollector();
                    IPositionSaver positionSaver = notifier.GetPositionSaver();

                    _eventList.Add(notifier.NotifierId, collector);
                    _positionSavers.Add(notifier.NotifierId, positionSaver);

                    collector.CompleteEvent += EventCollector_Complete;
                    collector.CompleteCollect += new EventHandler<CompleteCollectEventArgs>(EventCollector_CompleteCollect);
                    Trace.TraceInformation(EventProcessorSrings.InitAddingNotifierFormat + notifier.NotifierId);
                }
            }
            {
                //init storages

                string localStorageFullPath = Path.Combine(_task.LocalSavePath, EventProcessorSrings.tempFilePath + _task.ManagedObjectGuid + EventProcessorSrings.tempFileExtension);
                { 
                    string dataStorageNodesDirectory = EventProcessorSrings.dataStoragePath + _task.ManagedObjectGuid;
                    {
                        string nodesFileNameSuffix = EventProcessorSrings.tempFileExtension;
                        // The manager gets a local file path built from the task's save folder and
                        // managed object id plus a per-object directory; storage errors are
                        // reported through the event writer.
                        _nodeStorage = new NodeFileStorageManager(localStorageFullPath, dataStorageNodesDirectory, new StorageErrorReporter(_eventWriter), nodesFileNameSuffix, false);

                        InitializeAuditArchiveGenericWriter();
                        Trace.TraceInformation(EventProcessorSrings.InitFinished);
                    }
                }
            }
            
        }
        catch (Exception ex)
        {
            Trace.TraceError(string.Format(EventProcessorSrings.InitErrorFormat, ex));
            TraceEventErrors.WriteErrorEvent(ErrorId.ProcessEvent, ex, _eventWriter);
            throw;
        }
    }

    /// <summary>
    /// Queues old storages, then blocks inside the processing loop until that loop exits, so the
    /// calling thread stays here while collection runs.
    /// </summary>
    public void StartProcessing()
    {
        Trace.TraceInformation(EventProcessorSrings.StartProcessingStarted);

        ProcessOfflineStorages();
        ProcessEvents();

        Trace.TraceInformation(EventProcessorSrings.StartProcessingFinished);
    }

    #region Dispose
    /// <summary>
    /// Unsubscribing with a new delegate instance works because delegates compare equal by target
    /// and method; handlers are detached before the node storage is disposed.
    /// </summary>
    public void Dispose()
    {
        lock (_eventLock)
        {
            foreach (IEventCollector collector in _eventList.Values)
            {
                collector.CompleteEvent -= EventCollector_Complete;
                collector.CompleteCollect -= new EventHandler<CompleteCollectEventArgs>(EventCollector_CompleteCollect);
            }
        }
        if (null != _nodeStorage)
            _nodeStorage.Dispose();

        if (null != _registerActivityRecordsMeter)
            _registerActivityRecordsMeter.Dispose();
    }
    #endregion


    void InitializeAuditArchiveGenericWriter()
    {
        _auditArchiveWriter = AuditArchiveWriterFactory.GetInstance();
    }

    #region EventHandlers
    /// <summary>
    /// Handles one collected event and drops events from a notifier without a position saver. Every
    /// _nodeBufferLength events the buffer is sent to recipients, written to the current storage,
    /// the position saved and the nodes disposed; every _storageTreshold events the storage is
    /// queued and a new one opened. Errors are traced and reported, not rethrown.
    /// </summary>
    void EventCollector_Complete(object sender, ProcessEventArgs e)
    {
        try
        {
            if (!_positionSavers.ContainsKey(e.HotifierId))
                return;

            _nodeBuffer.Add(new KeyValuePair<string, IACNode>(e.SourceInfo.GetSourceString(), ConvertToNode(e.Change)));
            _totalEventCounter = _totalEventCounter + 1;

            // Example with length 100 and threshold 1000: events 100, 200 and so on flush the
            // buffer, and event 1000 first flushes and then queues the storage, so the queued
            // storage holds all 1000 nodes.
            bool registerPatchedNodes = (_totalEventCounter % _nodeBufferLength == 0);
            if (registerPatchedNodes)
            {
                RegisterPatchedNodes(_nodeBuffer);

                if (null == _defaultNodeDataStorage) 
                    _defaultNodeDataStorage = _nodeStorage.CreateStorage();

                _defaultNodeDataStorage.AddItems(_nodeBuffer.Select(pair => pair.Value));
                // The position is saved only after the nodes have been added to storage.
                _positionSavers[e.HotifierId].SavePosition(e.SourceInfo, e.PositionInfo);

                // Originals are disposed once stored; recipients were given deep clones, not these
                // instances.
                foreach (KeyValuePair<string, IACNode> pair in _nodeBuffer) pair.Value.Dispose();

                _nodeBuffer.Clear();
                Trace.TraceInformation(string.Format(EventProcessorSrings.EventAddedToStorageFormat, _totalEventCounter));
            }
            
            if (_totalEventCounter % _storageTreshold == 0)
            {
                lock (_sync)
                {
                    _workList.Push(new StorageEntry(_defaultNodeDataStorage, true));
                }
                _defaultNodeDataStorage = _nodeStorage.CreateStorage();
                Trace.TraceInformation(string.Format(EventProcessorSrings.SwitchingToNewNoodeStorageFormat, _totalEventCounter));
            }
        }
        catch (Exception ex)
        {
            Trace.TraceError(string.Format(EventProcessorSrings.EventProcessingErrorFormat, e.SourceInfo.GetSourceString(), e.PositionInfo.GetPositionString(), ex));
            TraceEventErrors.WriteErrorEvent(ErrorId.CollectEvent, ex, _eventWriter);
        }
    }
    /// <summary>
    /// Builds a new factory and builder for every record; the node time comes from the record's own
    /// time.
    /// </summary>
    IACNode ConvertToNode(IReadOnlyActivityRecord record)
    {
        NodeFactory nodeFactory = new NodeFactory();

        ActivityRecordNodeExcludeAttributesBuilder builder = new ActivityRecordNodeExcludeAttributesBuilder();
        ActivityRecordNodeBuilder creator = new ActivityRecordNodeBuilder(nodeFactory);
        creator.ProductId = 5;
        creator.AttributesBuilder = builder;

        creator.ActivityRecord = record;
        creator.NodeTime = record.Time;
        return creator.Create();
    }

    /// <summary>
    /// Overload for buffered pairs: it hands deep clones to the audit node buffer only when the
    /// task has recipients, and a failure there is logged as a warning without stopping storage of
    /// the originals.
    /// </summary>
    void RegisterPatchedNodes(List<KeyValuePair<string, IACNode>> nodes)
    {
        if (_task.HasRecipients)
        {
            try
            {
                _auditNodeBuffer.AddNodes(nodes.Select(pair => pair.Value.CloneNode(true)).ToList());
            }
            catch (Exception ex)
            {
                Trace.TraceWarning(string.Format(EventProcessorSrings.EventPostingErrorFormat, _totalEventCounter, ex));
            } 
        }
    }
    #endregion
    

    /// <summary>
    /// Queues storages left by earlier runs as not-closed entries and stops early on cancellation;
    /// without Init the null manager throws, which is traced and reported here rather than
    /// propagated.
    /// </summary>
    void ProcessOfflineStorages()
    {
        try
        {
            if (null == _nodeStorage)
                throw new InvalidOperationException();

            var storages = _nodeStorage.GetOldStorage().ToList();
            Trace.TraceInformation(string.Format(EventProcessorSrings.ProcessOfflineStoragesFormat, storages.Count));
            lock (_sync)
            {
                foreach (IDataStorage<IACNode> nodeStorage in storages)
                {
                    if (_cancellation.IsCancellationRequested)
                        break;

                    _workList.Push(new StorageEntry(nodeStorage, false));
                }
            }
        }
        catch (Exception ex)
        {
            Trace.TraceError(string.Format(EventProcessorSrings.ProcessOfflineStoragesErrorFormat, ex));
            TraceEventErrors.WriteErrorEvent(ErrorId.ProcessOfflineStorage, ex, _eventWriter);
        }
    }

    /// <summary>
    /// Any exception that escapes the loop is traced and reported, and StartProcessing then returns
    /// normally.
    /// </summary>
    void ProcessEvents()
    {
        try
        {
            ProcessGivenEvents();
        }
        catch (Exception ex)
        {
            string error = string.Format(EventProcessorSrings.ProcessEventsErrorFormat, ex);
            Trace.TraceError(error);
            TraceEventErrors.WriteErrorEvent(ErrorId.ProcessEvent, ex, _eventWriter);
        }
    }
    private void ProcessGivenEvents()
    {
        Trace.TraceInformation(EventProcessorSrings.StartProcessingLoop);

        bool processResult = true;
        // Each pass waits up to one second and ends the loop as soon as cancellation is signalled.
        while (!_cancellation.WaitHandle.WaitOne(1000))
        {
            StorageEntry storage;
            bool allStopped;
            lock (_eventLock)
            {
                allStopped = !_eventList.Any();
            }
            bool newFile;
            lock (_sync)
            {
                newFile = _workList.Any();
                // Exits only when every collector has completed and nothing is queued, so a
                // storage pushed by the final completion is still drained.
                bool canExit = allStopped && !newFile;

                if (canExit) break;

                storage = newFile
                          ? _workList.Pop()
                          : null;
            }

            // Once processResult is false, entries are still popped on each pass but are no longer
            // processed.
            if (newFile && processResult && storage != null)
            {
                try
                {
                    _registerActivityRecordsMeter.Execute(() =>
                    {
                        ProcessNodeStorage(storage);
                    }, 1);
                }
                catch (Exception exc)
                {
                    Trace.TraceError(string.Format(EventProcessorSrings.ProcessStorageErrorFormat, exc));

                    // Only a core-service-unavailable error turns processing off and is reported;
                    // other errors are traced, the failed storage is not requeued, and the loop
                    // moves on.
                    bool canceled = CoreHelper.IsCoreServiceUnavailableError(exc);
                    if (canceled)
                    {
                        processResult = false;
                        TraceEventErrors.WriteErrorEvent(ErrorId.ProcessEvent, exc, _eventWriter);
                    }
                }
            }
        }

        Trace.TraceInformation(EventProcessorSrings.StopLoopFinished);
    }

    /// <summary>
    /// Deletes the storage file after its nodes were sent; a delete failure is only traced, and the
    /// flag appears only in the message.
    /// </summary>
    private void ProcessStoragesAfterCollectionCompleted(IDataStorage<IACNode> storage, bool emptyCloseStorage)
    {
        try
        {
            storage.DeleteFile();

            string msg = string.Format(EventProcessorSrings.NodeStorageProcessDeletedFormat, emptyCloseStorage);
            Trace.TraceInformation(msg);
        }
        catch (Exception ex)
        {
            string msg = string.Format(EventProcessorSrings.NodeStorageProcessingErrorFormat, ex);
            Trace.TraceError(msg);
        }
    }

    /// <summary>
    /// Reads the storage in batches of MaxBatchSize. Each full batch goes to the archive and the
    /// storage file is then updated; the remainder is sent without an update, and the file is
    /// deleted. For example, 1200 nodes with batch size 500 give batches of 500, 500 and 200. A
    /// failed write propagates and leaves the file in place.
    /// </summary>
    private void ProcessNodeStorage(StorageEntry storage)
    {
        Trace.TraceInformation(EventProcessorSrings.ProcessNodeStorageStarted);

        List<IACNode> nodeBuffer = new List<IACNode>();

        foreach (IACNode node in storage.GetStorage().GetItems())
        { 
            nodeBuffer.Add(node);
            if (nodeBuffer.Count >= _task.MaxBatchSize)
            {
                // Resolves to the IEnumerable<IACNode> overload, which writes to the archive
                // rather than to recipients.
                RegisterPatchedNodes(nodeBuffer);
                storage.GetStorage().UpdateFile();

                nodeBuffer.Clear();
            }
        }
        if (nodeBuffer.Count > 0)
        {
            RegisterPatchedNodes(nodeBuffer);
        }
        

        ProcessStoragesAfterCollectionCompleted(storage.GetStorage(), storage.IsClosed());

        Trace.TraceInformation(EventProcessorSrings.ProcessNodeStorageCompleted);
    }

    /// <summary>
    /// Runs all patchers over the whole batch first, so the clones carry their changes. It then
    /// adds a deep clone of each node to one bulk container, disposing each original, and writes
    /// the container in a single call before disposing it.
    /// </summary>
    void RegisterPatchedNodes(IEnumerable<IACNode> nodes)
    {
        using(IACNode container = _auditArchiveWriter.MakeRecordsBulkContainer())
        { 
            foreach(INodePatcher patcher in _patchers)
            {
                patcher.Patch(nodes);
            }

            foreach (IACNode node in nodes)
            {
                using (IACNode toDispose = node)
                    container.AddChild(node.CloneNode(true));
            }

            _auditArchiveWriter.PutRecordsBulk(container);
        }
    }


    /// <summary>
    /// Triggers when nortifier complete collect.
    /// </summary>
    /// <param name="sender">Sender.</param>
    /// <param name="e">E.</param>
    void EventCollector_CompleteCollect(object sender, CompleteCollectEventArgs e)
    {
        // remove notifier
        bool collectorStoped;
        // An id that was never registered or was already removed makes the call return at once;
        // collectorStoped ends up true while other collectors remain.
        lock (_eventLock)
        {
            if (!_eventList.ContainsKey(e.NotifierId))
                return;

            _eventList.Remove(e.NotifierId);
            collectorStoped = _eventList.Any();
        }

        // Flushes the remaining buffer only when this was the last collector and no cancellation
        // was requested, then queues that storage for the loop.
        bool needSafeLastBuffer = !collectorStoped && _cancellation.IsCancellationRequested == false;
        if(needSafeLastBuffer)
        {
            lock (_sync)
            { 
                bool hasBufferData = CollectionHelper.HasListItems(_nodeBuffer);
                if(hasBufferData)
                {
                    RegisterPatchedNodes(_nodeBuffer);

                    if (null == _defaultNodeDataStorage)
                        _defaultNodeDataStorage = _nodeStorage.CreateStorage();

                    _defaultNodeDataStorage.AddItems(_nodeBuffer.Select(pair => pair.Value));

                    foreach (KeyValuePair<string, IACNode> pair in _nodeBuffer) pair.Value.Dispose();

                    _workList.Push(new StorageEntry(_defaultNodeDataStorage, true));
                }

            }
        }
        // Errors are reported against each source's server and that result is skipped; otherwise
        // the reported position is saved. A notifier without a position saver returns here,
        // skipping later results and the final trace.
        foreach (SourceCollectResult result in e.CollectResults)
        {
            if (result.HasError)
            {
                Trace.TraceError(string.Format(EventProcessorSrings.DataCollecterErrorFormat, result.SourceInfo.GetSourceString(), result.Error));
                TraceEventErrors.WriteTargetErrorEvent(ErrorId.SourceAdapterFailed, result.Server, result.Error, _eventWriter, result.Server.Name);
                continue;
            }
            else
            {
                try
                {
                    if (result.HasWarning)
                        Trace.TraceWarning(EventProcessorSrings.DataCollectorHasWarningsPrefix + result.SourceInfo.GetSourceString() + EventProcessorSrings.DataCollectorHasWarningsSuffix + result.Warning);

                    if (!_positionSavers.ContainsKey(e.NotifierId))
                        return;

                    _positionSavers[e.NotifierId].SavePosition(result.SourceInfo, result.PositionInfo);

                    Trace.TraceInformation(EventProcessorSrings.DataCollectorHasCollectedPrefix + result.SourceInfo.GetSourceString() + EventProcessorSrings.DataCollectorHasCollectedSpliter + result.PositionInfo.GetPositionString());
                }
                catch (Exception ex)
                {
                    Trace.TraceError(string.Format(EventProcessorSrings.UnableToSavePositionForSourceFormat, result.SourceInfo.GetSourceString(), result.PositionInfo.GetPositionString(), ex));
                    TraceEventErrors.WriteErrorEvent(ErrorId.SavePosition, ex, _eventWriter);
                }
            }
        }

        Trace.TraceInformation(EventProcessorSrings.CompleteCollectFormat + e.NotifierId);
    }

    /// <summary>
    /// Pairs a storage with a flag that is true for storages filled by live events and false for
    /// ones found at startup; the flag only reaches the deletion trace message.
    /// </summary>
    private sealed class StorageEntry
    {
        private readonly IDataStorage<IACNode> _storage;
        private readonly bool _isClosed;

        public StorageEntry(IDataStorage<IACNode> storage, bool isClosed)
        {
            _storage = storage;
            _isClosed = isClosed;
        }

        public IDataStorage<IACNode> GetStorage()
        {
            return _storage;
        }

        public bool IsClosed()
        {
            return _isClosed;
        }
    }
}

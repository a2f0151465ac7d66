using SCMLib.ServerSessions.Listeners;
using SCMLib.Streams.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Ellavan.WSA.Common;
using SCMLib.ServerSessions;

namespace SCMLib.HostImpl.AuditArchive
{
    /// <summary> Receives objects from provided input queue and writes them to configured output slots.
    /// Multiple such instances are meant to be used to duplicate output.</summary>
    /// <remarks> Uploader instances are identified per output slot to be able to monitor the state of individual
    /// output. However, same input queue (IResilientStorageInput) can be shared among multiple Uploader instances,
    /// which ensures output to several slots is performed simultaneously.</remarks>
    public class Uploader<T> : ThreadWrapper, IDisposable
    {
        #region Implementation classes

        /// <summary> Transport object for Uploader configuration of duplication to single output.</summary>
        private sealed class Pipe
        {
            public IErrorListener ErrorListener;
            /// <summary> Input queue of duplication to single output.</summary>
            private IResilientStorageInput<T> mInput;
            /// <summary> Output to write from input queue.</summary>
            private IBulkOutputConveyer<T> mOutput;
            /// <summary> Output options.</summary>
            private UploadOutputOptions mOptions;
            /// <summary> Number of items successfully taken from input queue since last form successfull flush.</summary>
            private long mItemsTaken;
            /// <summary> Number of items successfully flushed to the output.</summary>
            private long mItemsWritten;
            /// <summary> Last time 'flush to output' was performed.</summary>
            private DateTime mLastFlush;

            public Pipe()
            {
                // Starting at DateTime.MinValue makes the first flush-delay check see the output
                // as overdue, so the first batch with taken items is flushed on the first timed
                // check.
                Flushed(DateTime.MinValue);
            }

            public IResilientStorageInput<T> Input { get { return mInput; } }
            public void SetInput(IResilientStorageInput<T> ipInput) { mInput = ipInput; }

            public IBulkOutputConveyer<T> Output { get { return mOutput; } }
            public void SetOutput(IBulkOutputConveyer<T> ipOutput) { mOutput = ipOutput; }

            public UploadOutputOptions Options { get { return mOptions; } }
            public void SetOptions(UploadOutputOptions ipOptions) { mOptions = ipOptions; }

            public long ItemTaken { get { return mItemsTaken; } }
            public void SetItemTaken(long ipItemsTaken) { mItemsTaken = ipItemsTaken; }

            public long ItemWritten { get { return mItemsWritten; } }
            public void SetItemWritten(long ipItemsTaken) { mItemsWritten = ipItemsTaken; }

            public DateTime LastFlush { get { return mLastFlush; } }
            public void Flushed(DateTime ipTime) { mLastFlush = ipTime; }

            /// <summary> Tries whole output bulk based on configured options.</summary>
            /// <returns> Number of items written.</returns>
            public long WriteBulkFromQueue(ref bool opAllFlushed)
            {
                // Items are pulled one at a time until the input queue returns an empty
                // collection, so this drains everything currently queued for this output.
                long lWritten = 0L;
                while (true)
                {
                    // Use one-by-one to properly handle option limits during writing
                    ICollection<T> lItems = Input.GetItems(1);
                    if (lItems.Count == 0)
                        break;
                    foreach (T lItem in lItems)
                    {
                        Output.Write(lItem);
                        SetItemTaken(ItemTaken + 1L);
                        lWritten++;

                        // Once the output holds at least the configured bulk size, it is flushed
                        // and the input is updated. For example, with BulkSize 100 the flush
                        // happens right after the 100th write.
                        if (Output.BulkSize >= Options.BulkSize)
                        {
                            // A successful flush sets the caller's error flag to false. Through
                            // WriteBulk that flag is the uploader's write-error state, so a good
                            // bulk clears it.
                            if (TryFlush())
                                opAllFlushed = false;
                            // The input is updated only after the flush has finished. If the flush
                            // throws, this line is skipped.
                            Input.Update();
                        }
                    }
                }
                // This counts items written to the output, not items flushed. Any remainder below
                // the bulk size stays unflushed until the delay check in CheckFlush.
                return lWritten;
            }

            /// <summary> Flushes the output if at least something was written there.</summary>
            /// <returns> True if something was written and then flushed (and reset) successully. False if nothing
            /// was written. Throws <see cref="OutputWriteException"/> if flushing failed.</returns>
            public bool TryFlush()
            {
                bool lFlushed = false;
                try
                {
                    // Flush only runs when the output holds something. LastFlush is still
                    // refreshed below, so an empty check also restarts the delay timer.
                    if (Output.BulkSize > 0L)
                    {
                        ((IOutputConveyer<T>)Output).Flush();
                        // Items taken since the last flush are moved into the written total only
                        // after Flush returns. A failed flush leaves ItemTaken unchanged, so the
                        // next check tries again.
                        SetItemWritten(ItemWritten + ItemTaken);
                        SetItemTaken(0L);
                        lFlushed = true;
                    }
                    Flushed(DateTime.UtcNow);
                }
                catch (Exception ex)
                {
                    // Every flush failure is rethrown as OutputWriteException. SaveThread catches
                    // that type to set the error state and throttle logging.
                    throw new OutputWriteException(ex.Message, ex);
                }
                return lFlushed;
            }
        }

        #endregion

        #region Member data

        private readonly object mSyncRoot = new object();
        /// <summary>
        /// Ordinal comparison, so pause and resume must use exactly the same storage id string.
        /// </summary>
        private readonly ICollection<string> mPausedIds = new HashSet<string>(StringComparer.Ordinal);
        private readonly IDictionary<string, Pipe> mIdToPipe = new Dictionary<string, Pipe>();
        private readonly string mThreadLogSource;

        /// <summary>Starts this uploader's trace lines.</summary>
        private string TracePrefix => "[" + mThreadLogSource + "] ";
        private readonly ICancellationToken mCancellationToken;
        /// <summary> Event indicating new items pushed to input queue.</summary>
        private readonly AutoResetEvent mkItemsPushedEvent = new AutoResetEvent(true);
        private readonly AutoResetEvent mkWriteErrorEvent = new AutoResetEvent(false);
        private bool mhadWriteError;

        /// <summary> Timeout after which attempt to flush output will be repeated when there is 'output write' error.</summary>
        readonly TimeSpan mkFlushErrorTimeout = TimeSpan.FromSeconds(30);
        readonly TimeSpan mkReportErrorInterval = TimeSpan.FromMinutes(10);
        readonly TimeSpan mkWriteErrorLogInterval = TimeSpan.FromMinutes(1);
        /// <summary>
        /// MaxValue makes the first difference huge, so the first error is always logged and
        /// reported.
        /// </summary>
        DateTime _lastWriteErrorTime = DateTime.MaxValue;
        DateTime _lastErrorReportTime = DateTime.MaxValue;
        private TimeSpan mFlushDelay = TimeSpan.FromSeconds(30);

        #endregion

        #region Public API

        internal Uploader(string ipSourceId, ICancellationToken ipCancellationToken)
        {
            mCancellationToken = ipCancellationToken;
            mThreadLogSource = ipSourceId;
        }

        /// <summary> When there are items but no output operations performed for period of at least this time, output
        /// will be flushed. Internally, this parameter is controlled by sleep time in the thread.</summary>
        public TimeSpan FlushDelay { get { return mFlushDelay; } set { mFlushDelay = value; } }

        /// <summary> Gets event which is set if it is possible that error writing output occured. To check if some
        /// duplicate output got problems, servers need to check their property <see cref="HasOutputWriteError"/>
        /// (for this, they need to iterate over all running Uploader instances of duplicate scope). If one
        /// uploader is 'failed', then whole duplicate output is faulty and probably something should be done
        /// (information logged, configuration double-checked etc.)</summary>
        public WaitHandle OutputWriteError { get { return mkWriteErrorEvent; } }

        /// <summary> Returns true if error occured while flushing output. False if there is no error. The error state
        /// is cleared after successfull output written again.</summary>
        public bool HasOutputWriteError { get { return mhadWriteError; } }

        /// <summary> Number of individual item queues connected as input to uploader.</summary>
        internal int StorageCount
        {
            get
            {
                lock (mSyncRoot)
                    return mIdToPipe.Count;
            }
        }

        /// <summary> Adds output by identifier mapping it to particular input queue provider.</summary>
        internal void AddStorageUploader(string ipStorageId, IResilientStorageInput<T> ipQueueInput, UploadOutputOptions ipOptions, IBulkOutputConveyer<T> ipOutput, IErrorListener ipErrListener)
        {
            lock (mSyncRoot)
            {
                var pipe = new Pipe();
                pipe.SetOutput(ipOutput);
                pipe.SetOptions(ipOptions);
                pipe.SetInput(ipQueueInput);
                pipe.ErrorListener = new ErrorsWoTargetListener(ipErrListener);
                // Dictionary.Add throws on a duplicate id. That happens before the event
                // subscription, so a duplicate id does not subscribe twice.
                mIdToPipe.Add(ipStorageId, pipe);
                ipQueueInput.ItemsQueuedEvent += PresentInputEventHandler;
                // Wakes the worker so any items already queued in the new input are written
                // without waiting for a push.
                mkItemsPushedEvent.Set();
            }
        }

        /// <summary> Changes configuration of output, identified by identifier.</summary>
        /// <remarks> If output is not present, <see cref="KeyNotFoundException"/> occurs when accessing the output.</remarks>
        internal void UpdateStorageUploader(string ipStorageId, UploadOutputOptions ipOutputOptions, IErrorListener ipErrListener, bool opPause = false)
        {
            lock (mSyncRoot)
            {
                var pipe = mIdToPipe[ipStorageId];
                pipe.SetOptions(ipOutputOptions);
                pipe.ErrorListener = new ErrorsWoTargetListener(ipErrListener);
                if (opPause)
                {
                    // Pausing returns without setting the pushed event, so the worker is not woken
                    // for a paused output.
                    PauseStorageUploader(ipStorageId);
                    return;
                }

                ResumeStorageUploader(ipStorageId);
                mkItemsPushedEvent.Set();
            }
        }

        /// <summary> Removes output by identifier. After this operation the <see cref="Uploader{T}"/> is
        /// no longer accessing corresponding input queue.</summary>
        /// <returns>True if the output was present; false if not.</returns>
        internal bool RemoveStorageUploader(string ipStorageId)
        {
            lock (mSyncRoot)
                return mIdToPipe.Remove(ipStorageId);
        }

        #endregion

        #region operational methods

        protected override void ThreadImpl()
        {
            Exception caughtException = null;
            try
            {
                string lSourceId = mThreadLogSource;

                // ReSharper disable once RedundantCheckBeforeAssignment
                if (Tracer.ThreadLocalSourceId != lSourceId)
                    Tracer.ThreadLocalSourceId = lSourceId;
                // A stop requested before the thread body starts skips the write loop entirely.
                if (IsStopRequested)
                    return;
                SaveThread();
            }
            catch (Exception ex)
            {
                caughtException = ex;
                Tracer.TraceFormatInfo("Array upload aborted due to exception: {0}", caughtException);
            }
        }

        private void SaveThread()
        {
            // Flush timeout will be kept going down after first write error
            bool lIsFlushError = default(bool);

            TimeSpan lFlushDelay = FlushDelay;
            while (!IsStopRequested)
            {
                try
                {
                    // Only after a pass that wrote nothing (or after a write error) does the loop
                    // wait. Otherwise it goes straight into another write pass.
                    if (lIsFlushError)
                    {
                        // since flush timeout is applied in the case of error we need to powerfully stop working thread
                        int lEventId = WaitHandle.WaitAny(new WaitHandle[] { mCancellationToken.WaitHandle, mkItemsPushedEvent },
                            lFlushDelay == TimeSpan.MaxValue ? System.Threading.Timeout.Infinite : (int)lFlushDelay.TotalMilliseconds);
                        if (lEventId == 0)
                            break;

                        // On timeout, pending partial batches are flushed, and the next wait uses
                        // the shortest remaining delay.
                        if (lEventId == WaitHandle.WaitTimeout)
                        {
                            lFlushDelay = CheckFlush();
                            continue;
                        }
                    }

                    // A pass that writes nothing flips the loop into waiting mode. This name is
                    // used as the "idle" flag, not only for errors.
                    lIsFlushError = WriteBulk() == 0;
                    lFlushDelay = FlushDelay;
                }
                catch (OutputWriteException ex)
                {
                    // After a failure, the retry wait is never shorter than 30 seconds.
                    // lIsFlushError keeps its previous value here.
                    lFlushDelay = FlushDelay > mkFlushErrorTimeout ? FlushDelay : mkFlushErrorTimeout;
                    mhadWriteError = true;
                    mkWriteErrorEvent.Set();

                    // awful implementation of throttling
                    DateTime lNow = DateTime.UtcNow;
                    // Duration() makes this work in both directions, including the initial
                    // MaxValue. Logging is limited to about once a minute, and reporting (below)
                    // to about once every ten minutes.
                    if ((_lastWriteErrorTime - lNow).Duration() > mkWriteErrorLogInterval)
                    {
                        Tracer.TraceFormatInfo("Could not flush uploader output: {0}", ex);
                        _lastWriteErrorTime = lNow;
                    }

                    if ((_lastErrorReportTime - lNow).Duration() > mkReportErrorInterval)
                    {
                        BroadcastError(new Error(SeverityLevel.Error, String.Empty, ex.Message));
                        _lastErrorReportTime = lNow;
                    }
                }
                catch (Exception ex)
                {
                    Tracer.TraceFormatInfo("Unexpected error during array upload: {0}", ex);
                    // Waits on the cancellation handle so a stop ends the 5-second back-off early.
                    mCancellationToken.WaitHandle.WaitOne(5000);
                }
            }
        }

        /// <summary> Takes input items and groups them into bulks as configured and tries to write them.</summary>
        /// <returns> Total number items written. Zero return means new and/or leftover items exist, so 'check flush
        /// timeout' needs to be run after specified period to flush each output in it's own time.
        /// Not zero return means no more items present, so all available items were written and
        /// <see cref="OutputWriteException"/> thrown if it is not possible to write anything at all.</returns>
        private long WriteBulk()
        {
            var lToOutputs = GetAvailableItemPipes();

            long lWritten = 0L;
            foreach (var lPipe in lToOutputs)
                lWritten += lPipe.WriteBulkFromQueue(ref mhadWriteError); // any writing error automatically raises exception here
            return lWritten;
        }

        /// <summary> Iterates over configured outputs and flushes if required based on configured parameters.</summary>
        /// <remarks> Updates gets/updates active input queue at each empty read pass.</remarks>
        /// <returns>Smallest delay from configured options scanned over. If no outputs enabled - returned infinite delay (<see cref="TimeSpan.MaxValue"/>).</returns>
        private TimeSpan CheckFlush()
        {
            // by default, 'wait' is as long as possible
            TimeSpan lShortestDelay = TimeSpan.MaxValue;

            var lToOutputs = GetEnabledPipes();

            foreach (var lPipe in lToOutputs)
            {
                // An output with no taken items has nothing to flush. Updating its input lets the
                // queue move forward on empty passes.
                if (lPipe.ItemTaken == 0L) // nothing in batch queue
                {
                    lPipe.Input.Update();
                    continue;
                }

                DateTime lTime = DateTime.UtcNow;
                // Remaining time until this output is due. For example, with a 30 s delay and the
                // last flush 12 s ago, 18 s remain.
                TimeSpan lFlushDelay = FlushDelay - (lTime - lPipe.LastFlush);
                if (lFlushDelay <= TimeSpan.Zero)
                {
                    if (lPipe.TryFlush())
                        mhadWriteError = false;
                    lPipe.Input.Update();
                }
                else
                    if (lFlushDelay < lShortestDelay)
                    lShortestDelay = lFlushDelay;
            }

            return lShortestDelay;
        }

        private List<Pipe> GetAvailableItemPipes()
        {
            lock (mSyncRoot)
                return mIdToPipe.Where(IsStorageEnabled).Select(pair => pair.Value).ToList();
        }

        private List<Pipe> GetEnabledPipes()
        {
            lock (mSyncRoot)
                return mIdToPipe.Where(IsStorageGeneral).Select(pair => pair.Value).ToList();
        }

        private void PauseStorageUploader(string ipStorageId)
        {
            lock (mSyncRoot)
            {
                if (mPausedIds.Contains(ipStorageId))
                    return;
                mPausedIds.Add(ipStorageId);
                Tracer.TraceInfo(TracePrefix + ipStorageId + " general output marked.");
            }
        }

        private void ResumeStorageUploader(string ipStorageId)
        {
            lock (mSyncRoot)
            {
                if (!mPausedIds.Contains(ipStorageId))
                    return;
                mPausedIds.Remove(ipStorageId);
                Tracer.TraceInfo(TracePrefix + ipStorageId + " general output removed.");
            }
        }

        #endregion

        #region Event handlers

        /// <summary> Sets <see cref="mkItemsPushedEvent"/> event to indicate that new items are present.</summary>
        /// <param name="ipSender">Input queue which fired event.</param>
        /// <param name="ipArgs">Arguments with new data fetching state.</param>
        private void PresentInputEventHandler(object ipSender, EventArgs ipArgs)
        {
            mkItemsPushedEvent.Set();
        }

        private void BroadcastError(Error error)
        {
            lock (mSyncRoot)
            {
                foreach (var pipe in mIdToPipe.Values)
                {
                    // Errors go to every output's listener, paused ones included.
                    pipe.ErrorListener.Add(error);
                }
            }
        }
        #endregion

        #region IDisposable support

        public void Dispose()
        {
            // Iterated without the lock, so Dispose must not run at the same time as adding or
            // removing outputs.
            foreach (var input in mIdToPipe.Values)
                input.Input.ItemsQueuedEvent -= PresentInputEventHandler;

            mPausedIds.Clear();
            mkItemsPushedEvent.Close();
            mkWriteErrorEvent.Close();
        }

        #endregion

        #region Private methods

        private bool IsStorageEnabled(KeyValuePair<string, Pipe> keyValuePair)
        {
            return !mPausedIds.Contains(keyValuePair.Key);
        }

        private bool IsStorageGeneral(KeyValuePair<string, Pipe> keyValuePair)
        {
            return !mPausedIds.Contains(keyValuePair.Key);
        }

        #endregion
    }

    /// <summary>
    /// An uploader output could not be flushed.
    /// </summary>
    public class OutputWriteException : Exception
    {
        public OutputWriteException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}

/*
 * Holds a plan's on-disk queues: an activity queue and an optional per-session activity summary.
 * Each is a TwinStorageManager wrapped by a TwinStorageIo that uses an IACNode binary serializer.
 * Both are created lazily on first access, from options that must be assigned beforehand through
 * the internal option properties. With the summary disabled, its output properties return shared
 * no-op outputs, while ActivitySummaryStorage throws. Dispose closes the summary, then the
 * activity queue, then the audit upload writer.
 */
namespace SCMLib.HostImpl
{
    using System;

    using Ellavan.AuditCore;

    using SCMLib.HostImpl.AuditArchive;
    using SCMLib.Storage;
    using SCMLib.Streams.Util;
    using SCMLib.Streams.Util.Writers;

    internal class PlanStorageInfo : IPlanStorageInfo
    {
        /// <summary>
        /// Reused no-op sinks returned while the activity summary is disabled, so callers can write
        /// without checking the flag.
        /// </summary>
        private readonly NullOutput<IACNode> nullOutput = new NullOutput<IACNode>();
        private readonly NullOutput<byte[]> nullBinaryOutput = new NullOutput<byte[]>();

        public PlanStorageInfo(string planId, bool enableActivitySummary)
        {
            PlanId = planId;
            EnableActivitySummary = enableActivitySummary;
        }

        public string PlanId { get; protected set; }

        public AuditArchiveBulkWriter AuditUploadOutput { get; set; }

        /// <summary>
        /// If a property setter in the initializer throws after construction, the partly configured
        /// manager is disposed before rethrowing. If the constructor itself throws, storage is
        /// still null and nothing is disposed.
        /// </summary>
        internal static TwinStorageManager CreateStorage(TwinStorageManagerOptions storageOpts)
        {
            TwinStorageManager storage = null;
            try
            {
                storage = new TwinStorageManager(storageOpts.Path, storageOpts.ReverseRead,
                    storageOpts.ErrorHandler)
                {
                    ReaderChunkSize = storageOpts.ReaderChunkSize,
                    MoveChunkSize = storageOpts.MoveChunkSize,
                    WriterChunkSize = storageOpts.WriterChunkSize,
                    AutoMoveItems = storageOpts.AutoMoveItems
                };
                return storage;
            }
            catch (Exception)
            {
                storage?.Dispose();
                throw;
            }
        }

        #region IDispose

        private bool isDisposed;

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Repeated calls are ignored once the flag is set.
            if (this.isDisposed) return;
            if (disposing)
            {
                // The summary is closed before the activity queue, and each closes its Io wrapper
                // before the manager it writes to.
                this.CloseActivitySummary();
                this.CloseQueue();

                ((IDisposable)AuditUploadOutput)?.Dispose();
            }

            this.isDisposed = true;
        }

        #endregion IDispose

        #region IPlanStorageInfo

        /// <summary>
        /// These counters read the Io field directly and do not create it, so an activity queue
        /// accessor below must have run first.
        /// </summary>
        public long UploadCounter => this.activityStorageIo.UploadCounter;

        public long EnqueCounter => this.activityStorageIo.EnqueCounter;

        #endregion IPlanStorageInfo

        #region AC collector activity manipulation

        /// <summary>
        /// The manager is built on first access from ActivityQueueStorageOption; later calls return
        /// the same instance.
        /// </summary>
        public TwinStorageManager ActivityQueueStorage
        {
            get
            {
                this.EnsureActivityStorageAvailable();
                return this.activityStorage;
            }
        }

        /// <summary>
        /// This accessor and the two output properties below create the manager if needed, then a
        /// single shared Io over it.
        /// </summary>
        public TwinStorageIo<IACNode> ActivityQueueIo
        {
            get
            {
                this.EnsureActivityStorageIoAvailable();
                return this.activityStorageIo;
            }
        }

        public IOutputConveyer<IACNode> ActivityQueueOutput
        {
            get
            {
                this.EnsureActivityStorageIoAvailable();
                return this.activityStorageIo.GetOutput;
            }
        }
        public IOutputConveyer<byte[]> ActivityQueueBinaryOutput
        {
            get
            {
                this.EnsureActivityStorageIoAvailable();
                return this.activityStorageIo.GetBinaryOutput;
            }
        }

        private TwinStorageManager activityStorage;
        private TwinStorageManagerOptions activityStorageOpts;
        private TwinStorageIo<IACNode> activityStorageIo;

        internal TwinStorageManagerOptions ActivityQueueStorageOption
        {
            get => this.activityStorageOpts;
            // Null is rejected. The options must be set before the first queue access, because the
            // storage is built only once and later changes do not reach it.
            set => this.activityStorageOpts = value ?? throw new ArgumentNullException();
        }

        private void CloseQueue()
        {
            // The Io wrapper is disposed before the manager it uses.
            this.activityStorageIo?.Dispose();
            this.activityStorage?.Dispose();
        }

        private void EnsureActivityStorageAvailable()
        {
            if (this.activityStorage != null) return;
            this.activityStorage = CreateStorage(this.activityStorageOpts);
        }

        private void EnsureActivityStorageIoAvailable()
        {
            if (this.activityStorageIo != null) return;
            this.EnsureActivityStorageAvailable();
            // The Io is built over the manager ensured just above, so calling this method alone is
            // enough to create both.
            this.activityStorageIo = new TwinStorageIo<IACNode>(this.activityStorage, new AcNodeBinarySerializer(), 100);
        }

        #endregion AC collector activity manipulation

        #region activity summary

        private TwinStorageManager currentSessionactivitySummaryPersistentSet;

        private TwinStorageManagerOptions activitySummaryStorageOpts;
        private TwinStorageIo<IACNode> currentSessionactivitySummaryPersistentSetIo;

        private bool enableActivitySummary;

        /// <summary>
        /// Read on every summary access. Turning it off does not release summary storage that
        /// already exists; CloseActivitySummary does that.
        /// </summary>
        public bool EnableActivitySummary
        {
            get => this.enableActivitySummary;
            set => this.enableActivitySummary = value;
        }

        public TwinStorageManager ActivitySummaryStorage
        {
            get
            {
                // Unlike the output properties, which fall back to no-op sinks, direct storage
                // access while the summary is disabled throws.
                if (!EnableActivitySummary)
                {
                    throw new InvalidOperationException();
                }
                this.EnsureActivitySummaryStorageAvailable();
                return this.currentSessionactivitySummaryPersistentSet;
            }
        }
        public IOutputConveyer<IACNode> ActivitySummaryOutput
        {
            get
            {
                if (EnableActivitySummary)
                {
                    this.EnsureActivitySummaryStorageIoAvailable();
                    
                    return this.currentSessionactivitySummaryPersistentSetIo.GetOutput;
                }

                return this.nullOutput;
            }
        }
        public IOutputConveyer<byte[]> ActivitySummaryBinaryOutput
        {
            get
            {
                if (EnableActivitySummary)
                {
                    this.EnsureActivitySummaryStorageIoAvailable();

                    return this.currentSessionactivitySummaryPersistentSetIo.GetBinaryOutput;
                }

                return this.nullBinaryOutput;
            }
        }

        internal TwinStorageManagerOptions ActivitySummaryStorageOption
        {
            get => this.activitySummaryStorageOpts;
            set => this.activitySummaryStorageOpts = value ?? throw new ArgumentNullException();
        }

        /// <summary>
        /// Disposes and nulls the current session's summary Io and storage, so the next access
        /// creates fresh ones. Returns true if either existed.
        /// </summary>
        internal bool CloseActivitySummary()
        {
            bool wasAtLeastOneDispose = false;
            if (this.currentSessionactivitySummaryPersistentSetIo != null)
            {
                this.currentSessionactivitySummaryPersistentSetIo.Dispose();
                this.currentSessionactivitySummaryPersistentSetIo = null;
                wasAtLeastOneDispose = true;
            }

            // dispose queue.
            if (this.currentSessionactivitySummaryPersistentSet != null)
            {
                this.currentSessionactivitySummaryPersistentSet.Dispose();
                this.currentSessionactivitySummaryPersistentSet = null;
                wasAtLeastOneDispose = true;
            }

            return wasAtLeastOneDispose;
        }

        private void EnsureActivitySummaryStorageAvailable()
        {
            // This repeated flag check means the ensure methods never build summary storage while
            // the feature is off.
            if (!this.enableActivitySummary) return;

            if (this.currentSessionactivitySummaryPersistentSet != null) return;
            this.currentSessionactivitySummaryPersistentSet =
                CreateStorage(this.activitySummaryStorageOpts);
        }

        private void EnsureActivitySummaryStorageIoAvailable()
        {
            if (!this.enableActivitySummary) return;

            if (this.currentSessionactivitySummaryPersistentSetIo != null) return;

            this.EnsureActivitySummaryStorageAvailable();
            // Built the same way as the activity queue Io: the same serializer type and the same
            // argument 100, over the summary manager ensured just above.
            this.currentSessionactivitySummaryPersistentSetIo = new TwinStorageIo<IACNode>(this.currentSessionactivitySummaryPersistentSet, new AcNodeBinarySerializer(), 100);
        }
        #endregion activity summary
    }
}

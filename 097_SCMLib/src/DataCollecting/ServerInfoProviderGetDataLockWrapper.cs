/*
 * Wraps another ServerInfoProvider so that its GetData enumeration runs under a supplied lock,
 * while the other overridden members pass straight through to the wrapped provider without
 * locking. The wrapper holds no data of its own: every override shown reads or calls _mTarget.
 */
using System;
using System.Collections.Generic;
using SCMLib.StateInTime.Library.Common.Lock;

namespace SCMLib.DataCollecting {
    public class ServerInfoProviderGetDataLockWrapper : ServerInfoProvider {
        private readonly ILock _mLock;
        private readonly ServerInfoProvider _mTarget;

        /// <summary>
        /// Creates new ServerInfoProvider to protect access to it's GetData method.
        /// Does not dispose target.
        /// </summary>
        /// <param name="target">Real server info provider</param>
        /// <param name="lockObject">SyncObject lock</param>
        public ServerInfoProviderGetDataLockWrapper(ServerInfoProvider target, ILock lockObject) : base(null, null, null, null) {
            if(target == null) {
                throw new ArgumentNullException("target");
            }

            if(lockObject == null) {
                throw new ArgumentNullException("lockObject");
            }

            _mLock = lockObject;
            _mTarget = target;
        }

        public override string NameSpace {
            get { return _mTarget.NameSpace; }
        }

        public override string[] WMIClassList {
            get { return _mTarget.WMIClassList; }
        }

        public override void Init() {
            _mTarget.Init();
        }

        public override void SetupAuditConfiguration() {
            _mTarget.SetupAuditConfiguration();
        }

        public override string ToString() {
            return _mTarget.ToString();
        }

        public override IEnumerable<RecordBuilder> GetData() {
            // The iterator body is deferred, so the lock is taken on the first MoveNext, not when
            // GetData is called. It is held across every yielded record and released only when
            // enumeration finishes or the enumerator is disposed, so callers should consume it
            // with foreach.
            using(new AutoLock(_mLock)) {
                foreach(RecordBuilder record in _mTarget.GetData()) {
                    yield return record;
                }
            }
        }
    }
}

using System;
using System.Threading;
using Ellavan.WSA.Common;

namespace SCMLib.ThreadManagement
{
    /// <summary>
    /// Signals cancellation to the tokens it hands out; Cancel sets the flag and the wait handle.
    /// </summary>
    public class CancellationTokenSource : ICancellationTokenSource
    {
        private readonly ManualResetEvent cancelled = new ManualResetEvent(false);
        private volatile bool isCancellationRequested;

        public bool IsCancellationRequested
        {
            get { return isCancellationRequested; }
        }

        public virtual ICancellationToken Token
        {
            get { return new CancellationToken(this); }
        }

        protected WaitHandle WaitHandle
        {
            get { return cancelled; }
        }

        public void Cancel()
        {
            isCancellationRequested = true;
            cancelled.Set();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
                cancelled.Close();
        }

        protected class CancellationToken : ICancellationToken
        {
            private readonly CancellationTokenSource source;

            public CancellationToken(CancellationTokenSource source)
            {
                this.source = source;
            }

            public virtual bool IsCancellationRequested
            {
                get { return source.IsCancellationRequested; }
            }

            public void ThrowIfCancellationRequested()
            {
                if (IsCancellationRequested)
                    throw new OperationCanceledException();
            }

            public virtual WaitHandle WaitHandle
            {
                get { return source.WaitHandle; }
            }
        }
    }

    /// <summary>
    /// A source whose tokens are also cancelled when the token it was made from is.
    /// </summary>
    public class NestedCancellationTokenSource : CancellationTokenSource
    {
        private readonly ICancellationToken parent;

        public NestedCancellationTokenSource(ICancellationToken parent)
        {
            this.parent = parent;
        }

        public new INestedCancellationToken Token
        {
            get { return new NestedCancellationToken(this); }
        }

        private sealed class NestedCancellationToken : CancellationToken, INestedCancellationToken
        {
            private readonly NestedCancellationTokenSource nested;

            public NestedCancellationToken(NestedCancellationTokenSource source) : base(source)
            {
                nested = source;
            }

            public ICancellationToken Parent
            {
                get { return nested.parent; }
            }

            public override bool IsCancellationRequested
            {
                get { return base.IsCancellationRequested || nested.parent.IsCancellationRequested; }
            }

            /// <summary>
            /// Set when either this source or the parent token is cancelled.
            /// </summary>
            public override WaitHandle WaitHandle
            {
                get
                {
                    var either = new ManualResetEvent(false);
                    ThreadPool.RegisterWaitForSingleObject(base.WaitHandle, (s, t) => either.Set(), null, -1, true);
                    ThreadPool.RegisterWaitForSingleObject(nested.parent.WaitHandle, (s, t) => either.Set(), null, -1, true);
                    return either;
                }
            }
        }
    }
}

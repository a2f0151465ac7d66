/*
 * Wraps an IAsyncWorker<T> so that callers can set wait-progress options, attach success and
 * failure handlers, and start work through one object. The inner worker comes from CreateWorker on
 * first use and is then kept. ShowWaitProgress only records a title, status text, owner window and
 * a show flag in private fields. DoWork first copies the handlers currently attached here onto the
 * inner worker, then passes it the callback and state.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;

namespace PrivaLio.BackgroundWork
{
    public partial class LongOperationWorker<T> : IBackgroundWorker<T>, IAsyncWorker<T>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string m_Title = string.Empty;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string m_StatusText = string.Empty;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool m_ShowProgress;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private IAsyncWorker<T> m_Worker;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private IWin32Window m_Owner;

        public LongOperationWorker()
        {
        }

        /// <summary>
        /// Nothing is displayed here; the four values are only stored and the flag is set to true.
        /// </summary>
        public void ShowWaitProgress(string title, string statusText, IWin32Window owner)
        {
            this.Title = title;
            this.StatusText = statusText;
            this.Owner = owner;
            this.ShowProgress = true;
        }

        /// <summary>
        /// Handlers are copied onto the inner worker at this moment, so a handler added to
        /// SuccessEvent or FailedEvent after DoWork is never seen by it.
        /// </summary>
        public void DoWork(Action<T> waitCallback, T state)
        {
            this.SubscribeAsyncWorkerEvents();
            this.Worker.DoWork(waitCallback, state);
        }

        public void SubscribeAsyncWorkerEvents()
        {
            // A null event means no handler is attached, so it is skipped. Otherwise the whole
            // multicast delegate is added to the inner worker as one handler.
            if (this.SuccessEvent != null)
                this.Worker.SuccessEvent += this.SuccessEvent;
            if (this.FailedEvent == null)
                return;
            this.Worker.FailedEvent += this.FailedEvent;
        }

        public event WorkHandler<T> SuccessEvent;

        public event WorkHandler<T> FailedEvent;

        private IAsyncWorker<T> Worker
        {
            get
            {
                // Built on first access and then cached, so every later DoWork call uses the same
                // inner worker.
                if (this.m_Worker == null)
                    this.m_Worker = this.CreateWorker();
                return this.m_Worker;
            }
        }

        private string Title
        {
            get
            {
                return this.m_Title;
            }
            set
            {
                this.m_Title = value;
            }
        }

        private string StatusText
        {
            get
            {
                return this.m_StatusText;
            }
            set
            {
                this.m_StatusText = value;
            }
        }

        private IWin32Window Owner
        {
            get
            {
                return this.m_Owner;
            }
            set
            {
                this.m_Owner = value;
            }
        }

        private bool ShowProgress
        {
            set
            {
                this.m_ShowProgress = value;
            }
            get
            {
                return this.m_ShowProgress;
            }
        }
    }
}

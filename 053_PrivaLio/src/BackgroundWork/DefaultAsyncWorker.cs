using System;
using System.Diagnostics;

namespace PrivaLio.BackgroundWork
{
    /// <summary>
    /// Runs the callback on the calling thread and raises SuccessEvent or FailedEvent when it ends.
    /// </summary>
    public class DefaultAsyncWorker<T> : IAsyncWorker<T>
    {
        public event WorkHandler<T> SuccessEvent;

        public event WorkHandler<T> FailedEvent;

        public virtual void DoWork(Action<T> waitCallback, T state)
        {
            Exception error = this.Run(waitCallback, state);
            this.RaiseResult(state, error);
        }

        protected Exception Run(Action<T> waitCallback, T state)
        {
            try
            {
                waitCallback(state);
                return null;
            }
            catch (Exception e)
            {
                Trace.TraceError("Exception: " + e.Message + " stack: " + e.StackTrace);
                return e;
            }
        }

        protected void RaiseResult(T state, Exception error)
        {
            if (error == null)
            {
                if (this.SuccessEvent != null)
                    this.SuccessEvent(this, new BackgroundWorkerEventArg<T>(state));
            }
            else if (this.FailedEvent != null)
            {
                this.FailedEvent(this, new BackgroundWorkerEventArg<T>(state, error));
            }
        }
    }

    /// <summary>
    /// Runs the callback on a worker thread while a modal wait dialog is shown; DoWork returns when
    /// the work has ended and the dialog is closed.
    /// </summary>
    public class DialogAsyncWorker<T> : DefaultAsyncWorker<T>
    {
        private readonly IWaitProgress m_Progress;

        public DialogAsyncWorker(string caption, string description, System.Windows.Forms.IWin32Window owner)
        {
            this.m_Progress = new WaitProgressDialog();
            this.m_Progress.Title = caption;
            this.m_Progress.StatusText = description;
            this.m_Progress.Owner = owner;
        }

        public override void DoWork(Action<T> waitCallback, T state)
        {
            Exception error = null;
            System.Threading.Thread worker = new System.Threading.Thread(() => error = this.Run(waitCallback, state));
            worker.IsBackground = true;
            // The timer ticks on this thread inside the dialog's message loop and closes the dialog
            // once the worker has ended.
            using (System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer())
            {
                timer.Interval = 100;
                timer.Tick += (sender, e) =>
                {
                    if (!worker.IsAlive && this.m_Progress.IsVisible)
                    {
                        timer.Stop();
                        this.m_Progress.Hide();
                    }
                };
                worker.Start();
                timer.Start();
                this.m_Progress.Show();
                timer.Stop();
            }
            worker.Join();
            this.RaiseResult(state, error);
        }
    }
}

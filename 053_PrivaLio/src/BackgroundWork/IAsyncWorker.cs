using System;

namespace PrivaLio.BackgroundWork
{
    /// <summary>
    /// Handles the end of a piece of background work.
    /// </summary>
    public delegate void WorkHandler<T>(object sender, BackgroundWorkerEventArg<T> e);

    /// <summary>
    /// Runs a callback on a state and reports its success or failure.
    /// </summary>
    public interface IAsyncWorker<T>
    {
        void DoWork(Action<T> waitCallback, T state);

        event WorkHandler<T> SuccessEvent;

        event WorkHandler<T> FailedEvent;
    }

    /// <summary>
    /// A background worker that can show a wait dialog while it works.
    /// </summary>
    public interface IBackgroundWorker<T>
    {
        void ShowWaitProgress(string title, string statusText, System.Windows.Forms.IWin32Window owner);

        void DoWork(Action<T> waitCallback, T state);
    }

    /// <summary>
    /// A wait dialog shown while work runs.
    /// </summary>
    public interface IWaitProgress
    {
        string Title { get; set; }

        string StatusText { get; set; }

        System.Windows.Forms.IWin32Window Owner { get; set; }

        void Show();

        void Hide();

        bool IsVisible { get; }
    }
}

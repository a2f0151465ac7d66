using System;
using System.Windows.Forms;

/// <summary>A background task's subscribers: told when it completes and when it fails.</summary>
internal interface IEventSource<T>
{
    void Dispatch(Action<T> action, T state);

    void AddHandler(SubscriptionChangedHandler<T> handler);

    void RemoveHandler(SubscriptionChangedHandler<T> handler);

    void AddListener(SubscriptionChangedHandler<T> handler);

    void RemoveListener(SubscriptionChangedHandler<T> handler);
}

internal delegate void SubscriptionChangedHandler<T>(object sender, ResultEventArgs<T> e);

/// <summary>
/// A background task behind a modal wait dialog (the title and message given) over its owner: the
/// dialog opens when the work is queued and closes before the subscribers are told it ended.
/// </summary>
internal sealed class AsyncOperation<T> : BackgroundTask<T>
{
    private readonly DialogHost dialog = new DialogHost();

    public AsyncOperation(string title, string message, IWin32Window owner)
    {
        dialog.SetFileName(title);
        dialog.SetInitialDirectory(message);
        dialog.SetOwner(owner);
    }

    protected override void QueueWork(Action<T> action, T state)
    {
        base.QueueWork(action, state);
        dialog.Reset();
    }

    protected override void OnBeforeNotify()
    {
        dialog.Close();
    }
}

/// <summary>Shows a message while an action runs on its owner.</summary>
public interface IMessagePresenter<T>
{
    void ShowMessage(string title, string message, IWin32Window owner);

    void Dispatch(Action<T> action, T owner);
}

/// <summary>
/// Keeps the message to show and runs each action behind a wait dialog with it
/// (DialogFactory.CreateDialog).
/// </summary>
internal sealed class CallbackRegistry<T> : IMessagePresenter<T>
{
    private string title = string.Empty;
    private string message = string.Empty;
    private IWin32Window owner;

    public void ShowMessage(string title, string message, IWin32Window owner)
    {
        this.title = title;
        this.message = message;
        this.owner = owner;
    }

    public void Dispatch(Action<T> action, T state)
    {
        DialogFactory.CreateDialog<T>(title, message, owner).Dispatch(action, state);
    }
}

/// <summary>A dialog shown over an owner until it is closed.</summary>
public interface IFileDialog
{
    void Reset();

    void Close();

    bool Validate();
}

//---------------
// Namespace(s)
//---------------

using System;
using System.Diagnostics;
using System.Threading;

//----------
// Class(s)
//----------

internal partial class BackgroundTask<T0> : IEventSource<T0>
{
    #region Fields

    /// <summary>
    /// Completion subscribers. The list changes only through ChangeSubscription, so concurrent Add
    /// and Remove calls cannot lose an update. RaiseCompleted raises it on the context captured at
    /// Dispatch.
    /// </summary>
    private SubscriptionChangedHandler<T0> completedHandlers;
    /// <summary>
    /// Failure subscribers, managed the same way by AddListener and RemoveListener and raised by
    /// RaiseFailed.
    /// </summary>
    private SubscriptionChangedHandler<T0> failedHandlers;
    /// <summary>
    /// Cleared by each Dispatch and set by FailureNotifier before the failure handlers run, so
    /// handlers and OnBeforeNotify can read it.
    /// </summary>
    private Exception lastError = null;
    /// <summary>
    /// Written on the pool thread when the action ends and read from other threads through
    /// IsRunning; volatile makes that write visible without a lock.
    /// </summary>
    private volatile bool isRunning = false;

    #endregion Fields

    #region Constructors

    public BackgroundTask()
    {
    }

    #endregion Constructors

    #region Methods

    public void Dispatch(Action<T0> action, T0 state)
    {
        // The flag is set before the work is queued. In the other order, a fast pool thread could
        // clear it first and leave it stuck at true.
        ResetState();
        QueueWork(action, state);
    }

    public void AddHandler(SubscriptionChangedHandler<T0> handler)
    {
        ChangeSubscription(ref completedHandlers, handler, true);
    }

    public void RemoveHandler(SubscriptionChangedHandler<T0> handler)
    {
        ChangeSubscription(ref completedHandlers, handler, false);
    }

    public void AddListener(SubscriptionChangedHandler<T0> handler)
    {
        ChangeSubscription(ref failedHandlers, handler, true);
    }

    public void RemoveListener(SubscriptionChangedHandler<T0> handler)
    {
        ChangeSubscription(ref failedHandlers, handler, false);
    }

    protected virtual void QueueWork(Action<T0> action, T0 state)
    {
        // Captures SynchronizationContext.Current of the calling thread, and the notifications are
        // posted there later. If it is null, Post throws inside PostToContext's try and is only
        // traced, so no handler is raised.
        WorkItemRunner runner = new WorkItemRunner();
        runner.Context = new OperationContext<BackgroundTask<T0>, T0>(this, action, state, SynchronizationContext.Current);
        ThreadPool.QueueUserWorkItem(runner.Run, runner.Context);
    }

    protected virtual void PostCompleted(OperationContext<BackgroundTask<T0>, T0> context)
    {
        CompletionNotifier notifier = new CompletionNotifier();
        notifier.Owner = this;
        notifier.Context = context;
        PostToContext(notifier.Context, notifier.NotifyCompleted);
    }

    /// <summary>
    /// Post queues the callback and returns. Only a failure of Post itself is caught and traced
    /// here; a handler's exception surfaces later on the context's thread.
    /// </summary>
    protected static void PostToContext(OperationContext<BackgroundTask<T0>, T0> context, SendOrPostCallback callback)
    {
        try
        {
            context.GetSyncContext().Post(callback, context.GetState());
        }
        catch (Exception e)
        {
            Trace.TraceError(StringLookup.fi(2068698540), e.ToString());
        }
    }

    protected virtual void PostFailed(OperationContext<BackgroundTask<T0>, T0> context, Exception error)
    {
        FailureNotifier notifier = new FailureNotifier();
        notifier.Owner = this;
        notifier.Error = error;
        notifier.Context = context;
        PostToContext(notifier.Context, notifier.NotifyFailed);
    }

    /// <summary>
    /// Hook that runs on the context thread just before either event is raised; on failure, the
    /// error is already stored when it runs.
    /// </summary>
    protected virtual void OnBeforeNotify()
    {
    }

    protected void SetError(Exception error)
    {
        SetLastError(error);
    }

    protected bool HasError()
    {
        return lastError != null;
    }

    protected void RethrowError(Exception error)
    {
        throw error;
    }

    protected void ResetState()
    {
        SetRunning(true);
        SetLastError(null);
    }

    protected Exception GetLastError()
    {
        return lastError;
    }

    protected void SetLastError(Exception error)
    {
        lastError = error;
    }

    protected bool IsRunning()
    {
        return isRunning;
    }

    private void SetRunning(bool running)
    {
        isRunning = running;
    }

    private static void ValidateContext(OperationContext<BackgroundTask<T0>, T0> context)
    {
        if (context == null)
        {
            throw new ArgumentException();
        }
    }

    private static void Execute(OperationContext<BackgroundTask<T0>, T0> context)
    {
        ValidateContext(context);
        // An exception from the action, or one thrown while OnOperationCompleted runs, is caught
        // here and sent down the failure path instead.
        try
        {
            context.GetAction()(context.GetState());
            context.GetOwner().OnOperationCompleted(context);
        }
        catch (Exception e)
        {
            context.GetOwner().OnOperationFailed(context, e);
        }
    }

    private void RaiseCompleted(T0 result)
    {
        // The event value is the state passed to Dispatch, not something the action produced.
        if (completedHandlers != null)
        {
            completedHandlers(this, new ResultEventArgs<T0>(result));
        }
    }

    private void RaiseFailed(T0 result, Exception error)
    {
        if (failedHandlers != null)
        {
            failedHandlers(this, new ResultEventArgs<T0>(result, error));
        }
    }

    private void FinishOperation(OperationContext<BackgroundTask<T0>, T0> context)
    {
        // Runs before the notification is posted, so IsRunning already reads false when handlers
        // execute.
        SetRunning(false);
    }

    private void OnOperationCompleted(OperationContext<BackgroundTask<T0>, T0> context)
    {
        FinishOperation(context);
        PostCompleted(context);
    }

    private void OnOperationFailed(OperationContext<BackgroundTask<T0>, T0> context, Exception error)
    {
        FinishOperation(context);
        PostFailed(context, error);
    }

    private static void ChangeSubscription(ref SubscriptionChangedHandler<T0> field, SubscriptionChangedHandler<T0> handler, bool add)
    {
        // Lock-free update: build the new list from a snapshot, then publish it with
        // CompareExchange only if the field still holds that snapshot; otherwise retry with the
        // value another thread stored. Removing an absent handler changes nothing, and removing
        // the last handler stores null.
        SubscriptionChangedHandler<T0> current = field;
        SubscriptionChangedHandler<T0> previous;
        do
        {
            previous = current;
            SubscriptionChangedHandler<T0> changed = add
                ? (SubscriptionChangedHandler<T0>)Delegate.Combine(previous, handler)
                : (SubscriptionChangedHandler<T0>)Delegate.Remove(previous, handler);
            current = Interlocked.CompareExchange(ref field, changed, previous);
        } while ((object)current != (object)previous);
    }

    #endregion Methods
}

/*
 * Three small holder classes carry what the callbacks need, because ThreadPool and
 * SynchronizationContext accept only a single-argument callback. WorkItemRunner runs Execute on a
 * pool thread. CompletionNotifier and FailureNotifier run on the captured context: they call
 * OnBeforeNotify and then raise the matching event with the operation's state.
 */
using System;
using System.Diagnostics;

internal partial class BackgroundTask<T0>
{
    private sealed class CompletionNotifier
    {
        public BackgroundTask<T0> Owner;
        public OperationContext<BackgroundTask<T0>, T0> Context;

        internal void NotifyCompleted(object state)
        {
            Trace.TraceInformation("Sending start event for process");
            Owner.OnBeforeNotify();
            Owner.RaiseCompleted(Context.GetState());
        }
    }

    private sealed class WorkItemRunner
    {
        public OperationContext<BackgroundTask<T0>, T0> Context;

        internal void Run(object state)
        {
            BackgroundTask<T0>.Execute(Context);
        }
    }

    private sealed class FailureNotifier
    {
        public BackgroundTask<T0> Owner;
        public Exception Error;
        public OperationContext<BackgroundTask<T0>, T0> Context;

        internal void NotifyFailed(object state)
        {
            Owner.SetError(Error);
            Owner.OnBeforeNotify();
            Owner.RaiseFailed(Context.GetState(), Error);
        }
    }
}

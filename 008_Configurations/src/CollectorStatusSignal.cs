/*
 * Pairs a named, manual-reset system event with an asynchronous status context for one host item:
 * Signal sets the event so any waiter using the same name is released, and Dispose releases the
 * context and the event.
 */
using System;
using System.Threading;

using Ellavan.Spa.Common.Core.Configurations.Nodes;
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Common.Threading;

internal sealed class CollectorStatusSignal : IDisposable
{
    private readonly AsyncContext<CollectorStatus> _result;
    private readonly string _serializedHostItemKey;
    private readonly EventWaitHandle _exitEventHandle;

    public CollectorStatusSignal(string serializedHostItemKey)
    {
        _serializedHostItemKey = serializedHostItemKey;
        _exitEventHandle = CreateExitEventHandle(serializedHostItemKey);
        _result = new AsyncContext<CollectorStatus>();
    }

    public AsyncContext<CollectorStatus> GetStatusContext()
    {
        return _result;
    }

    public string GetHandleName()
    {
        return _serializedHostItemKey;
    }

    public void Signal()
    {
        _exitEventHandle.Set();
    }

    private static EventWaitHandle CreateExitEventHandle(string serializedHostItemKey)
    {
        // Starts unsignaled, and manual reset keeps it set after Signal so every waiter sees it;
        // if an event with this name already exists, it is opened instead.
        return new EventWaitHandle(false, EventResetMode.ManualReset, serializedHostItemKey);
    }

    public void Dispose()
    {
        GetStatusContext().Dispose();
        CloseExitEventHandle();
    }

    private void CloseExitEventHandle()
    {
        _exitEventHandle.Close();
    }
}

/*
 * Runs a receiver in an endless loop, starting it under a lock on each pass, until cancellation or
 * an error ends the loop. ThrottleSnapshot is a read-only pair of an enabled flag and a timestamp.
 */
using System;
using Common.Logging;
using Ellavan.Common.DcLib;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core.Logging;

internal sealed class ReceiverRunner
{
    private readonly IDcReceiver _receiver;
    private readonly ILockPolicy _lockPolicy;

    public ReceiverRunner(IDcReceiver receiver, ILockPolicy lockPolicy)
    {
        _receiver = Throw.IfNullElseReturn(receiver, "receiver");
        _lockPolicy = Throw.IfNullElseReturn(lockPolicy, "lockPolicy");
    }

    private static readonly ILog _log = LogManager.GetCurrentClassLogger();

    public void Run()
    {
        try
        {
            // The loop ends only by an exception. OperationCanceledException suspends the receiver
            // and returns normally; any other exception is logged and rethrown.
            for (;;)
            {
                OpenAndRun();
            }
        }
        catch (OperationCanceledException)
        {
            _receiver.SuspendAsync(() => _log.Debug("_receiver.Wait() end"));
            LogUtils.LogOperationCanceled(_log);
        }
        catch (Exception exception)
        {
            _log.Error(exception);
            throw;
        }
    }

    private void OpenAndRun()
    {
        _log.Debug("OpenAndRun() start");
            
        // The receiver is started inside the AutoLock scope built from the lock policy, and the
        // using block ends that scope before the next pass.
        using (new AutoLock(_lockPolicy))
        {
            _receiver.Start();
        }
    }
}

public sealed class ThrottleSnapshot
{
    private readonly bool _isRunning;
    private readonly DateTime _lastStatus;

    public ThrottleSnapshot(bool isRunning, DateTime lastStatus)
    {
        _isRunning = isRunning;
        _lastStatus = lastStatus;
    }

    public bool IsEnabled()
    {
        return _isRunning;
    }

    public DateTime GetTimestamp()
    {
        return _lastStatus;
    }
}

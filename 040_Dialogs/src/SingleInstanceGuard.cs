/*
 * Wraps a mutex with a fixed name that other processes can open. TryAcquire takes it without
 * waiting. Dispose releases it and swallows any exception.
 */
using System;
using System.Threading;
using System.Runtime.CompilerServices;

public sealed class SingleInstanceGuard : IDisposable
{
    private readonly Mutex mutex;

    public SingleInstanceGuard()
    {
        mutex = new Mutex(false, b.au(964785234));
    }

    public void Dispose()
    {
        try
        {
            mutex.ReleaseMutex();
        }
        catch
        {
            return;
        }
    }

    public bool TryAcquire()
    {
        // With a zero timeout, the call returns false at once while another holder owns the mutex.
        return mutex.WaitOne(0, false);
    }
}

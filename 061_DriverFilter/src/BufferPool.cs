/*
 * Holds a mutex-guarded list of copied native buffers. AddBuffer copies caller memory into a new
 * unmanaged block and appends it, unless the list already holds
 * DriverConfigurator.GetReplyBufferSize() entries; in that case it only counts the drop.
 * TakeBuffer removes the newest entry, and a thread that finds the list empty sleeps longer on
 * each empty take.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;
using System.Threading;
using System.ServiceProcess;

internal static class BufferPool
{
    private static LinkedList<PoolEntry> mEvents = new LinkedList<PoolEntry>();
    private static Mutex mMutex = new Mutex();

    static internal void AddBuffer(IntPtr pBuffer, int Size)
    {
        mMutex.WaitOne();
        if (mEvents.Count < DriverConfigurator.GetReplyBufferSize())
        {
            // Add event
            var evnt = new PoolEntry();
            try
            {
                evnt.Buffer = Marshal.AllocHGlobal(Size);
            }
            catch (Exception HR)
            {
                PortStatistics.IncrementCounter18();
                Logger.Write(StringDecoder.ResolveString(-1547228821), StringDecoder.ResolveString(-1547225083) + HR.ToString());
                // The mutex is released on this early return too, or other threads' pool calls
                // would block.
                mMutex.ReleaseMutex();
                return;
            }
            evnt.Size = Size;
            NativeMethods.CopyMemory(evnt.Buffer, pBuffer, new IntPtr(Size));
            mEvents.AddLast(evnt);
        }
        else
        {
            PortStatistics.IncrementCounter10();
        }
        mMutex.ReleaseMutex();
    }

    [ThreadStatic]
    static private int mnCurrentDelay = 1;

    static internal PoolEntry TakeBuffer()
    {
        // A ThreadStatic initializer runs on only one thread, so other threads start at 0, and
        // doubling would never raise 0.
        if (mnCurrentDelay == 0) mnCurrentDelay = 1;
        PoolEntry evnt = null;
        mMutex.WaitOne();
        if (mEvents.Count != 0)
        {
            if (mEvents.Last != null) evnt = mEvents.Last.Value;
            mEvents.RemoveLast();
            mnCurrentDelay = 1;
        }
        else
        {
            // Consecutive misses sleep 1, 3, 7, 15, then 24 ms once capped at 25; a hit resets the
            // delay so there is no sleep.
            mnCurrentDelay *= 2;
            if (mnCurrentDelay > 25) mnCurrentDelay = 25;
        }

        mMutex.ReleaseMutex();
        if (mnCurrentDelay > 1) Thread.Sleep(mnCurrentDelay - 1);
        return evnt;
    }

    static internal void ClearBuffers()
    {
        mMutex.WaitOne();
        mEvents.Clear();
        mMutex.ReleaseMutex();
    }

    internal sealed class PoolEntry
    {
        internal IntPtr Buffer;
        internal int Size;
    }
}

/*
 * Waits for, or forcibly stops, a list of worker threads. The JoinAll overloads poll instead of
 * blocking: each pass checks cancellation and tests whether the first thread in the list has
 * ended, removing it if so. Otherwise the pass waits up to 500 ms on the token's wait handle, so a
 * cancel wakes it early. They empty the caller's list as threads end, and a cancel surfaces as the
 * exception from ThrowIfCancellationRequested. AbortAll works in three passes: it finds live
 * threads, aborts them, then joins each with a timeout, logging rather than throwing on failure.
 */
namespace SCMLib.Impl
{
    using Ellavan.WSA.Common;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;

    internal static class ThreadHelper
    {
        public static void JoinAll(List<Thread> list, ICancellationToken cacheCancellation)
        {
            while (list.Any<Thread>())
            {
                cacheCancellation.ThrowIfCancellationRequested();
                Thread thread = list.First<Thread>();
                // Only the head of the list is checked, so a later thread that has already ended
                // is removed only once every thread before it has ended too.
                if (thread.Join(0))
                {
                    list.Remove(thread);
                }
                else
                {
                    cacheCancellation.WaitHandle.WaitOne(0x1f4);
                }
            }
        }

        public static bool JoinAll(List<Thread> list, ICancellationToken cancelationToken, TimeSpan timeLimit)
        {
            DateTime now = DateTime.Now;
            while (list.Any<Thread>())
            {
                // The time check comes before the cancellation check, so once the limit has passed
                // the method returns false even if cancellation was also requested; threads not
                // yet joined stay in the list.
                if ((DateTime.Now - now) > timeLimit)
                {
                    return false;
                }
                cancelationToken.ThrowIfCancellationRequested();
                Thread thread = list.First<Thread>();
                if (thread.Join(0))
                {
                    list.Remove(thread);
                }
                else
                {
                    cancelationToken.WaitHandle.WaitOne(0x1f4);
                }
            }
            return true;
        }

        public static void AbortAll(List<Thread> list, string reason, TimeSpan joinTimeout)
        {
            List<Thread> source = new List<Thread>();
            foreach (Thread thread2 in list)
            {
                // Threads that have already ended are left out, so Abort and the timed join run
                // only on threads still running.
                if (!thread2.Join(0))
                {
                    source.Add(thread2);
                }
            }
            foreach (Thread thread3 in source)
            {
                try
                {
                    thread3.Abort(reason);
                }
                catch (Exception exception)
                {
                    Tracer.TraceInfo($"Exception in thread.Abort, thread id: {thread3.ManagedThreadId}; exception = {exception}");
                }
            }
            foreach (Thread thread5 in source)
            {
                try
                {
                    // A false result is only logged; the method does not report which threads
                    // outlived the abort.
                    if (!thread5.Join(joinTimeout))
                    {
                        Tracer.TraceInfo(Tracer.Level.Level50, $"thread.Join = false after Thread.Abort within {joinTimeout} time limit, thread id: {thread5.ManagedThreadId}; ");
                    }
                }
                catch (Exception exception2)
                {
                    Tracer.TraceInfo(Tracer.Level.Level50, $"Exception in thread.Join after Thread.Abort, thread id: {thread5.ManagedThreadId}; exception = {exception2}");
                }
            }
        }
    }
}

using System;
using System.Threading;

namespace Ellavan.SQLA.Common.Helpers
{
    public static class SyncHelper
    {
        /// <summary>
        /// As ExecuteWithMutex, but the wait for the mutex ends (OperationCanceledException) when the
        /// token is cancelled.
        /// </summary>
        public static void ExecuteWithMutex(Action action, string mutexName, Ellavan.Spa.Common.CancellationToken cancelToken)
        {
            using (var mutex = new Mutex(false, mutexName))
            {
                try
                {
                    if (WaitHandle.WaitAny(new[] { mutex, cancelToken.WaitHandle }) == 1)
                        throw new OperationCanceledException();
                }
                catch (AbandonedMutexException)
                {
                }
                try
                {
                    action();
                }
                finally
                {
                    mutex.ReleaseMutex();
                }
            }
        }

        /// <summary>
        /// Runs the action while holding the named mutex, so processes sharing a file take turns.
        /// </summary>
        public static void ExecuteWithMutex(Action action, string mutexName)
        {
            using (var mutex = new Mutex(false, mutexName))
            {
                try
                {
                    mutex.WaitOne();
                }
                catch (AbandonedMutexException)
                {
                }
                try
                {
                    action();
                }
                finally
                {
                    mutex.ReleaseMutex();
                }
            }
        }
    }
}

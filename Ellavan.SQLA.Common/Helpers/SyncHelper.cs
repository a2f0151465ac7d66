using System;
using System.Threading;

namespace Ellavan.SQLA.Common.Helpers
{
    public static class SyncHelper
    {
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

using System;
using System.Threading;

namespace Ellavan.Common.SitLib.Management.Utils
{
    /// <summary>
    /// A named system mutex held until Dispose; Lock waits for it until the token is cancelled.
    /// </summary>
    public sealed class SitMutex : IDisposable
    {
        private readonly Mutex mutex;

        private SitMutex(Mutex mutex)
        {
            this.mutex = mutex;
        }

        public static SitMutex Lock(string name, CancellationToken cancellationToken)
        {
            var mutex = new Mutex(false, name);
            try
            {
                while (true)
                {
                    try
                    {
                        if (mutex.WaitOne(TimeSpan.FromSeconds(1)))
                            return new SitMutex(mutex);
                    }
                    catch (AbandonedMutexException)
                    {
                        return new SitMutex(mutex);
                    }
                    cancellationToken.ThrowIfCancellationRequested();
                }
            }
            catch
            {
                mutex.Dispose();
                throw;
            }
        }

        public void Dispose()
        {
            mutex.ReleaseMutex();
            mutex.Dispose();
        }
    }
}

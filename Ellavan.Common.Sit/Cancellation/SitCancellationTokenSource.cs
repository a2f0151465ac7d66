using System.Threading;

namespace Ellavan.Common.Sit.Cancellation
{
    /// <summary>
    /// Cancels once; the wait handle lets workers sleep until cancelled.
    /// </summary>
    public sealed class SitCancellationTokenSource : ICancellationTokenSource
    {
        private readonly ManualResetEvent cancelled = new ManualResetEvent(false);

        public bool IsCancellationRequested => cancelled.WaitOne(0);

        public WaitHandle WaitHandle => cancelled;

        public void Cancel()
        {
            cancelled.Set();
        }
    }
}

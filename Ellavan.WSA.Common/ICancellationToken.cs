using System.Threading;

namespace Ellavan.WSA.Common
{
    /// <summary>
    /// Cancellation abstraction. Callers can poll the flag, throw, or wait on WaitHandle.
    /// </summary>
    public interface ICancellationToken
    {
        bool IsCancellationRequested { get; }
        void ThrowIfCancellationRequested();
        WaitHandle WaitHandle { get; }
    }
}

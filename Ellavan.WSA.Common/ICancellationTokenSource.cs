using System;

namespace Ellavan.WSA.Common
{
    /// <summary>
    /// Creates a token and signals it. Dispose releases the wait handle.
    /// </summary>
    public interface ICancellationTokenSource : IDisposable
    {
        void Cancel();
        bool IsCancellationRequested { get; }
        ICancellationToken Token { get; }
    }
}

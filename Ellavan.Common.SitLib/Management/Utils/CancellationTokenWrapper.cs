using System.Threading;

namespace Ellavan.Common.SitLib.Management.Utils
{
    /// <summary>
    /// A cancellation token with its wait handle (none for a token that never cancels).
    /// </summary>
    public sealed class CancellationTokenWrapper
    {
        public CancellationTokenWrapper(CancellationToken cancellationToken)
        {
            CancellationToken = cancellationToken;
        }

        public CancellationToken CancellationToken { get; }

        public WaitHandle WaitHandle => CancellationToken.CanBeCanceled ? CancellationToken.WaitHandle : null;
    }
}

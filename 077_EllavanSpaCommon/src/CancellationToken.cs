/*
 * Wraps a cancellation source so callers can poll it, throw on it or wait on it, and compares
 * tokens by the identity of that source. A default token has a null source, so its members fall
 * back to one shared static source.
 */
namespace Ellavan.Spa.Common
{
    using System;
    using System.Threading;

    public struct CancellationToken : IEquatable<CancellationToken>
    {
        /// <summary>
        /// Shared by every default token, including None, so they all report its state and hash
        /// code.
        /// </summary>
        private static readonly CancellationTokenSource notCancelable = new CancellationTokenSource(false);
        private readonly CancellationTokenSource source;

        /// <summary>
        /// Rejecting null leaves a null source to mean only the default token.
        /// </summary>
        internal CancellationToken(CancellationTokenSource source)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }
            this.source = source;
        }

        public bool IsCancellationRequested => this.source == null ? notCancelable.IsCancellationRequested : this.source.IsCancellationRequested;

        public void ThrowIfCancellationRequested()
        {
            if (this.IsCancellationRequested)
            {
                throw new OperationCanceledException();
            }
        }

        public WaitHandle WaitHandle => this.source == null ? notCancelable.WaitHandle : this.source.WaitHandle;

        public static CancellationToken None => new CancellationToken();

        public override int GetHashCode() => this.source?.GetHashCode() ?? notCancelable.GetHashCode();

        public override bool Equals(object obj) => obj is CancellationToken && this.Equals((CancellationToken) obj);

        /// <summary>
        /// Casting to object forces a reference comparison, so two default tokens are equal and
        /// other tokens are equal only when they hold the same source object.
        /// </summary>
        public bool Equals(CancellationToken other) => (object) this.source == (object) other.source;

        public static bool operator ==(CancellationToken left, CancellationToken right) => left.Equals(right);

        public static bool operator !=(CancellationToken left, CancellationToken right) => !left.Equals(right);
    }
}

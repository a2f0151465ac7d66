using Ellavan.WSA.Common;

namespace SCMLib.ThreadManagement
{
    /// <summary>
    /// Tokens for calls that are never cancelled.
    /// </summary>
    public static class CancellationToken
    {
        /// <summary>A token whose source is never cancelled.</summary>
        public static ICancellationToken None { get; } = new CancellationTokenSource().Token;
    }
}
